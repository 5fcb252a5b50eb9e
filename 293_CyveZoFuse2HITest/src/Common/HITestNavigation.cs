/*
 * Shared string keys and one enum for the HI test flow: view names, navigation ids, parameter
 * keys, region names and the test-device status. States pass the constants in HITestParameters as
 * keys into the context's parameter collection. StartSuperState stores ConnectedSide and
 * SimulatedSide this way. TestSuperState reads the "OrderOfCurrentState" entry through a literal
 * string with the same text, so renaming that constant would not change what it reads.
 */
namespace CyveZo.Fuse2.HITest.Common
{
    public static class ViewNames
    {
        public const string StartView = "StartView";
        public const string ReceiverConnectionLostView = "ReceiverConnectionLostView";
        public const string TroubleshootRequestedView = "TroubleshootRequestedView";
        public const string DFSCalibrationView = "DFSCalibrationView";
        public const string ReceiverSideMismatchView = "ReceiverSideMismatchView";
        public const string ReceiverNonCompatibleView = "ReceiverNonCompatibleView";
        public const string ReceiverMismatchView = "ReceiverMismatchView";
        public const string TestDeviceView = "TestDeviceView";
    }

    public static class HITestNavigationIds
    {
        public const string HITestNavigation = "HITestNavigation";
        public const string HITestConnection = "HITestConnection";
        public const string HITestStart = "HITestStart";
        public const string HITestTestDevice = "HITestTestDevice";
    }

    /// <summary>
    /// Keys into the context's parameter collection; the values stay unchanged because the shown
    /// states look entries up by this exact text.
    /// </summary>
    public static class HITestParameters
    {
        public const string DetectedSide = "DetectedSide";
        public const string ConnectedSide = "ConnectedSide";
        public const string SimulatedSide = "SimulatedSide";
        public const string OrderOfCurrentState = "OrderOfCurrentState";
        public const string TestDeviceInitiated = "TestDeviceInitiated";
        public const string WarningRequired = "WarningRequired";
        public const string AcceptAndExit = "AcceptAndExit";
        public const string CalibrationRequested = "CalibrationRequested";
        public const string ReceiversConnected = "ReceiversConnected";
        public const string SwapSidesRequested = "SwapSidesRequested";
        public const string TroubleshootRequested = "TroubleshootRequested";
        public const string ShutdownRequested = "ShutdownRequested";
    }

    /// <summary>
    /// Names of UI regions where content views are placed.
    /// </summary>
    public static class HITestRegionNames
    {
        public const string HITestMainContent = "HITestMainContent";
        public const string ReceiverConnectionLostMainContent = "ReceiverConnectionLostMainContent";
    }

    /// <summary>
    /// None is the default value of this enum, so a status that was never set reads as None.
    /// </summary>
    public enum TestDeviceStatus
    {
        None,
        NotConnected,
        Loading,
        Testing,
        Error
    }
}
