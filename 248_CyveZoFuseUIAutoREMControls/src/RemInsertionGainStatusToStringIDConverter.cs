/*
 * Maps the result of an insertion gain operation to the string ID of its status message, choosing
 * a separate completion message when the run was automatic.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    public static class RemInsertionGainStatusToStringIDConverter
    {
        /// <summary>
        /// Success returns one of two IDs depending on isAutoRem. Three device failures have their
        /// own IDs, and every other result maps to the unknown-error ID.
        /// </summary>
        public static string ConvertStatusToStringID(RemOperationResult result, bool isAutoRem)
        {
            if (result == RemOperationResult.SuccessOrReady)
            {
                if (isAutoRem)
                {
                    return LocalStringIDs.REIRCompletedMatch;
                }

                return LocalStringIDs.REIRCompleted;
            }

            if (result == RemOperationResult.ObtainingDeviceInfoFailed)
            {
                return LocalStringIDs.ObtainingDeviceInfoFailed;
            }

            if (result == RemOperationResult.LoginFailed)
            {
                return LocalStringIDs.DeviceLoginFailed;
            }

            if (result == RemOperationResult.LogoutFailed)
            {
                return LocalStringIDs.DeviceLogoutFailed;
            }

            return LocalStringIDs.RemUnknownErrorMsg;
        }

        /// <summary>
        /// The failure IDs here have the same values as in the tube calibration converter, so both
        /// report device failures with the same strings.
        /// </summary>
        private static class LocalStringIDs
        {
            public const string REIRCompletedMatch = "6111";
            public const string REIRCompleted = "7839";
            public const string ObtainingDeviceInfoFailed = "6121";
            public const string DeviceLoginFailed = "6120";
            public const string DeviceLogoutFailed = "7783";
            public const string RemUnknownErrorMsg = "6123";
        }
    }
}
