/*
 * Collects the string keys under which the express fit states store and read entries in the
 * context's parameter collection. The states in this document write keys as literals rather than
 * through these constants: "Reconnect" is tested with Has, "ShouldMute" is added, and
 * "IsAutoFitFromInsitu" is read and converted to bool. A key's value here and the literal a state
 * uses must stay identical, or one side writes an entry the other never finds. Being const, the
 * values are copied into every referencing assembly at compile time.
 */
namespace CyveZo.Fuse2.ExpressFit.Common
{
    public static class ExpressFitParameter
    {
        public const string IsExpressFit = "IsExpressFit";
        public const string DetectionFailed = "DetectionFailed";
        public const string CommunicationDeviceNotAvailable = "CommunicationDeviceNotAvailable";
        public const string DiscoveredItemErrorSide = "DiscoveredItemErrorSide";
        public const string LeftDiscoveredItemError = "LeftDiscoveredItemError";
        public const string RightDiscoveredItemError = "RightDiscoveredItemError";
        public const string RetryRequested = "RetryRequested";
        public const string BinauralMismatchType = "BinauralMismatchType";
        public const string UseConnectedSide = "UseConnectedSide";
        public const string InitialFitSide = "InitialFitSide";
        public const string ReadSide = "ReadSide";
        public const string UseSessionSide = "UseSessionSide";
        public const string SimulateSide = "SimulateSide";
        public const string VerifyDevicesFailed = "VerifyDevicesFailed";
        public const string ConnectSide = "ConnectSide";
        public const string ConnectionResult = "ConnectionResult";
        public const string CompressionSelectionSide = "CompressionSelectionSide";
        public const string ValidatePinCodeSide = "ValidatePinCodeSide";
        public const string IsPermanentPinInValid = "IsPermanentPinInValid";
        public const string ReconfigureSelectionSide = "ReconfigureSelectionSide";
        public const string PhysicalPropertiesChangedSide = "PhysicalPropertiesChangedSide";
        public const string PhysicalPropertiesSide = "PhysicalPropertiesSide";

        public const string DetectedSide = "DetectedSide";
        public const string LeftProduct = "LeftProduct";
        public const string LeftDeviceInformation = "LeftDeviceInformation";
        public const string RightDeviceInformation = "RightDeviceInformation";
        public const string RightProduct = "RightProduct";
        public const string ExternalArg = "ExternalArg";
        /// <summary>
        /// ConnectionLostSuperState checks this key with Has and never reads the value stored under
        /// it.
        /// </summary>
        public const string Reconnect = "Reconnect";
        /// <summary>
        /// InsituAudiometrySuperState reads this as a bool. When it is true, IsInsituSupported
        /// returns false without querying the in-situ preparation handler, leaving only the
        /// transition to SaveSuperState.
        /// </summary>
        public const string IsAutoFitFromInsitu = "IsAutoFitFromInsitu";
        public const string InsituRequested = "InsituRequested";
        public const string InvalidAudiogramSide = "InvalidAudiogramSide";
        public const string ReceiverReconnect = "ReceiverReconnect";
        public const string ReceiverConnectedRight = "ReceiverConnectedRight";
        public const string ReceiverConnectedLeft = "ReceiverConnectedLeft";
        public const string ReceiverChanged = "ReceiverChanged";
        public const string DifferentReceiverSide = "DifferentReceiverSide";
        public const string ReceiversConnected = "ReceiversConnected";
        public const string ReplaceRequestedSide = "ReplaceRequestedSide";
        public const string ReceiverMismatch = "ReceiverMismatch";
        public const string ReceiverReconnectedReturnState = "ReceiverReconnectedReturnState";
        public const string NotCompatibleReceiver = "NotCompatibleReceiver";
        public const string DeviceInDFUModeSide = "DeviceInDFUModeSide";
        public const string DetectedDeviceMajorVersionNotSupportedSide = "DetectedDeviceMajorVersionNotSupportedSide";
        public const string NoReceiverError = "NoReceiverError";
        /// <summary>
        /// DFSCalibrationSuperState adds this with the value true each time its calibration
        /// condition runs.
        /// </summary>
        public const string ShouldMute = "ShouldMute";
        public const string IsInSituFromPatient = "IsInSituFromPatient";

        public const string CrosTxSide = "CrosTxSide";


    }
}
