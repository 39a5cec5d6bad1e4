namespace RevitAccelerator.UiInterop
{
    /// <summary>
    /// The names of the events on the channels between the tray and the core.
    /// </summary>
    public static class PacEvents
    {
        public const string HelpRequested = "HelpRequested";
        public const string HelpLink = "HelpLink";
        public const string CacheStatus = "CacheStatus";
    }
}
