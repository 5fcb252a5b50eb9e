/*
 * Declares the string keys that the connection-lost states look up in the context's parameter
 * collection. Each value is spelled exactly like its constant, so the string is what has to match
 * where an entry is stored. The states in this program test only whether a key is present, not
 * what value it holds. Several keys come in Left and Right pairs, so code that works per ear must
 * pick the key by side.
 */
namespace CyveZo.Fuse2.ReceiverConnectionLost.Common
{
    public class ReceiverConnectionLostParameter
    {

        #region Public Fields

        public const string ReceiverConnectedRight = "ReceiverConnectedRight";
        public const string ReceiverConnectedLeft = "ReceiverConnectedLeft";
        public const string ReceiverSessionRight = "ReceiverSessionRight";
        public const string ReceiverSessionLeft = "ReceiverSessionLeft";
        /// <summary>
        /// Presence of this key makes the calibration condition in
        /// ReceiverMismatchEvaluationSuperState true, which targets
        /// ReceiverChangedCalibrationState.
        /// </summary>
        public const string CalibrationRequested = "CalibrationRequested";
        public const string ProceedSide = "ProceedSide";
        public const string ReceiverFailedSimulateRequested = "ReceiverFailedSimulateRequested";
        public const string ReceiverFailedDeviceRemoveRequested = "ReceiverFailedDeviceRemoveRequested";
        public const string ReceiverFailedDeviceReplaceRequested = "ReceiverFailedDeviceReplaceRequested";
        public const string ReceiversConnected = "ReceiversConnected";
        /// <summary>
        /// Presence of this key routes ReceiverReconnectSuperState to TroubleshootRequestedState.
        /// It also blocks that state's connection-lost condition, even when a receiver is
        /// disconnected.
        /// </summary>
        public const string TroubleshootRequested = "TroubleshootRequested";
        public const string ReDetectReceiver = "ReDetectReceiver";
        public const string ReceiverChanged = "ReceiverChanged";
        public const string DifferentReceiverSide = "DifferentReceiverSide";
        public const string ReplaceRequestedSide = "ReplaceRequestedSide";
        public const string NoReceiverError = "NoReceiverError";
        /// <summary>
        /// Presence of this key alone makes the evaluation state's incompatibility check true. It
        /// also blocks the connection-lost condition in ReceiverReconnectSuperState.
        /// </summary>
        public const string NotCompatibleReceiver = "NotCompatibleReceiver";
        public const string LeftInitialReceiverData = "LeftInitialReceiverData";
        public const string RightInitialReceiverData = "RightInitialReceiverData";
        public const string SwapSidesRequested = "SwapSidesRequested";
        public const string IsSideSwappingAllowed = "IsSideSwappingAllowed";
        public const string SimulateSide = "SimulateSide";
        public const string RemoveFromFittingRequested = "RemoveFromFittingRequested";
        public const string LeftDiscoveredItemError = "LeftDiscoveredItemError";
        public const string RightDiscoveredItemError = "RightDiscoveredItemError";
        public const string TestDeviceInitiated = "TestDeviceInitiated";

        #endregion Public Fields
    }
}
