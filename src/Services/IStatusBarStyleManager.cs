using Xamarin.Forms;

namespace ZenteTo.Services
{
    /// <summary>
    /// Colours the phone's status bar; each phone head registers its own with DependencyService.
    /// </summary>
    public interface IStatusBarStyleManager
    {
        void SetStatusBarColor(Color color);
    }
}
