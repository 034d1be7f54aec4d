using System;

namespace ZenteTo.Services
{
    /// <summary>
    /// Saves a file from a web address into a folder on the phone and reports when it is done.
    /// </summary>
    public interface IDownloader
    {
        event EventHandler<Helper.DownloadEventArgs> OnFileDownloaded;

        void DownloadFile(string url, string folder, string fileName);
    }
}
