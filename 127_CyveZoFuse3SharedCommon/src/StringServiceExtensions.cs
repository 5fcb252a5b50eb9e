/*
 * Turns status and option enum values into text objects: each value is mapped to a string id, and
 * the string service is asked for that id. The four overloads are extensions on
 * IStringServiceManager, and each has its own switch. With a null service every overload returns
 * null instead of throwing. The overloads differ in what an unlisted value gets: the first two
 * fall back to a fixed id, and the last two use the value's own name as the id.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Retrieves string objects from the string service based on enums
    /// </summary>
    public static class StringServiceExtensions
    {
        /// <summary>
        /// Retrieves result description string object based on CommunicationStatusMessage.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static ObjectName GetString(this IStringServiceManager stringSevice, CommunicationStatusMessage result)
        {
            string stringId;
            // Any value not listed here, including one added to the enum later, gets the generic
            // id in the default branch.
            switch (result)
            {
                case CommunicationStatusMessage.BatteryLow: stringId = "4024"; break;
                case CommunicationStatusMessage.BootChannelFailed: stringId = "4025"; break;
                case CommunicationStatusMessage.ChannelNotCreated: stringId = "4026"; break;
                case CommunicationStatusMessage.CommandFailed: stringId = "4027"; break;
                case CommunicationStatusMessage.DeviceNotConnected: stringId = "4157"; break;
                case CommunicationStatusMessage.DoNotBootFlagSetFinalProgramming: stringId = "4028"; break; // "Hearing Aid(s) may need hard reset - suggest retiming the Hearing aid(s) or performing a Hearing Aid Soft Reset.
                case CommunicationStatusMessage.DoNotBootFlagSetDfsCalibration: stringId = "5682"; break;
                case CommunicationStatusMessage.InvalidPinCode: stringId = "4127"; break;
                case CommunicationStatusMessage.InvalidPlatformConfiguration: stringId = "4029"; break;
                case CommunicationStatusMessage.NoCommunicationDeviceAttached: stringId = "4031"; break;
                case CommunicationStatusMessage.NoCommunicationDeviceSelected: stringId = "4032"; break;
                // Success shares id 4030 with DeviceStates.Success in the next overload, so both
                // show the same text.
                case CommunicationStatusMessage.Success: stringId = "4030"; break;
                case CommunicationStatusMessage.UnknownInstrument: stringId = "4034"; break;
                case CommunicationStatusMessage.UnsupportedDeviceVersion: stringId = "3962"; break;
                case CommunicationStatusMessage.Canceled: stringId = "2175"; break;
                case CommunicationStatusMessage.ProductsCannotBeFitBinaurally: stringId = "3512"; break; // Operation not supported for binaural hearing aids fitting
                default: stringId = "3862"; break; // Communication failed - Endpoint error
            }
            // Because the call is null-conditional, a null service gives a null result, which
            // callers must check before use.
            return stringSevice?.GetString(objectStringId: stringId);
        }

        /// <summary>
        /// Retrieves result description string object based on DeviceState.
        /// </summary>
        /// <param name="state">Device states</param>
        /// <returns></returns>
        public static ObjectName GetString(this IStringServiceManager stringSevice, DeviceStates state)
        {
            string stringId;
            // Each state maps to one fixed id, and more than one state may share an id.
            switch (state)
            {
                case DeviceStates.FailedConnect: stringId = "4128"; break;
                // FailedDetect and FailedRead both map to 4130, so the two states show identical
                // text.
                case DeviceStates.FailedDetect: stringId = "4130"; break;
                case DeviceStates.FailedRead: stringId = "4130"; break;
                case DeviceStates.FailedReconfigure: stringId = "4131"; break;
                case DeviceStates.FailedReplace: stringId = "4132"; break;
                case DeviceStates.FailedSave: stringId = "3689"; break;
                case DeviceStates.Inquiry: stringId = "4133"; break;
                case DeviceStates.Success: stringId = "4030"; break;
                case DeviceStates.Information: stringId = "5038"; break;
                // Any unlisted state falls back to 4134.
                default: stringId = "4134"; break;
            }
            return stringSevice?.GetString(objectStringId: stringId);
        }

        /// <summary>
        /// Retrieves result description string object based on MessageBoxButtonOptions.
        /// </summary>
        /// <param name="action">MessageBoxButtonOptions</param>
        /// <returns></returns>
        public static ObjectName GetString(this IStringServiceManager stringSevice, MessageBoxButtonOptions action)
        {
            string stringId;
            // Unlike the two overloads above, this one has no numeric fallback id.
            switch (action)
            {
                case MessageBoxButtonOptions.Cancel: stringId = "2190"; break;
                case MessageBoxButtonOptions.Connect: stringId = "2182"; break;
                case MessageBoxButtonOptions.Continue: stringId = "4135"; break;
                case MessageBoxButtonOptions.Fitted: stringId = "4136"; break;
                case MessageBoxButtonOptions.No: stringId = "841"; break;
                case MessageBoxButtonOptions.OK: stringId = "2197"; break;
                case MessageBoxButtonOptions.Retry: stringId = "2199"; break;
                case MessageBoxButtonOptions.Selected: stringId = "4137"; break;
                case MessageBoxButtonOptions.Yes: stringId = "843"; break;
                case MessageBoxButtonOptions.Detected: stringId = "4164"; break;
                case MessageBoxButtonOptions.Replace: stringId = "5349"; break;
                case MessageBoxButtonOptions.TryAgain: stringId = "5346"; break;
                case MessageBoxButtonOptions.SkipCalibration: stringId = "5347"; break;
                case MessageBoxButtonOptions.Instrument: stringId = "5422"; break;
                // Unlisted buttons pass the value's name as the id. An undefined value cast from a
                // number, such as 99, gives ToString() "99", so the lookup uses "99".
                default: stringId = action.ToString(); break;
            }
            return stringSevice?.GetString(objectStringId: stringId);
        }

        /// <summary>
        /// Retrieves result description string object based on ActiveProductState.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static ObjectName GetString(this IStringServiceManager stringSevice, ActiveProductState state)
        {
            string stringId;
            // This switch uses the same name fallback as the button overload, not a fixed id.
            switch (state)
            {
                case ActiveProductState.Editing: stringId = "4978"; break;
                case ActiveProductState.Edited: stringId = "2181"; break;
                case ActiveProductState.NotActive: stringId = "4976"; break;
                case ActiveProductState.ReadWithoutModel: stringId = "2243"; break;
                // An unlisted state is looked up by its enum name, so the service must have an
                // entry keyed by that name to return text.
                default: stringId = state.ToString(); break;
            }
            return stringSevice?.GetString(objectStringId: stringId);
        }
    }
}
