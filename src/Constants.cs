namespace ZenteTo
{
    public static class Constants
    {
        /// <summary>
        /// Title of the app's own alerts.
        /// </summary>
        public const string AppName = "Welrenex";
    }
}
