/*
 * Maps a tube calibration result to the string ID of its status message. It handles failures the
 * same way as the insertion gain converter but has a single completion message.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    public class RemTubeCalibrationStatusToStringIDConverter
    {
        /// <summary>
        /// The class is not static, yet this is its only method and it is static, so callers use
        /// the type name. Results other than success and the three device failures map to the
        /// unknown-error ID.
        /// </summary>
        public static string ConvertStatusToStringID(RemOperationResult result)
        {
            if (result == RemOperationResult.SuccessOrReady)
            {
                return LocalStringIDs.TCCompleted;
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

        private static class LocalStringIDs
        {
            public const string TCCompleted = "6108";
            public const string ObtainingDeviceInfoFailed = "6121";
            public const string DeviceLoginFailed = "6120";
            public const string DeviceLogoutFailed = "7783";
            public const string RemUnknownErrorMsg = "6123";
        }
    }
}
