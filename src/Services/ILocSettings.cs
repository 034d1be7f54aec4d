namespace ZenteTo.Services
{
    /// <summary>
    /// Tells whether location is switched on and opens the phone's location settings.
    /// </summary>
    public interface ILocSettings
    {
        bool isGpsAvailable();

        void OpenSettings();
    }
}
