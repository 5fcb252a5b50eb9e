namespace CyveZo.Fuse2.HITest
{
    /// <summary>
    /// The test flow's parameter keys, each its own name, and the name of its main view.
    /// </summary>
    public static class Constants
    {
        public const string HITestMainViewName = "HITestMainView";
        public const string Back = nameof(Back);
        public const string WarningRequired = nameof(WarningRequired);
        public const string ReceiversConnected = nameof(ReceiversConnected);
        public const string TroubleshootRequested = nameof(TroubleshootRequested);
        public const string CalibrationRequested = nameof(CalibrationRequested);
    }
}
