/*
 * Event arguments carrying a single FileSaved flag, set by the constructor.
 */
using System;
namespace ZenteTo.Helper
{
    public class DownloadEventArgs : EventArgs
    {
        public bool FileSaved;

        public DownloadEventArgs(bool fileSaved)
        {
            FileSaved = fileSaved;
        }
    }
}
