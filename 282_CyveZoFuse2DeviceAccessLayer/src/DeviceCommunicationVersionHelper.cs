using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication.FittingDongleDriver.Exceptions;
using CyveZo.Ratatosk.Communication.FittingDongleDriver.Helpers;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    public sealed class DeviceCommunicationVersionHelper
    {
        public const string PRODUCT_NAME = "NoahLink Wireless";
        /// <summary>
        /// Runs the synchronous query on the thread pool so the caller does not block while the
        /// dongle is read.
        /// </summary>
        public static Task<FittingDongleVersionInfo> GetFittingDongleVersionWithoutInitialization()
        {
            return Task.Run(() => { return GetFittingDongleVersion(); });

        }

        /// <summary>
        /// Never throws FittingDongleException; a missing dongle or a failure is returned as an
        /// error inside the result. Only the device under the key "FittingDongle:0" is queried.
        /// </summary>
        public static FittingDongleVersionInfo GetFittingDongleVersion()
        {
            Version version = null;
            var fittingDongleVersionResponse = new FittingDongleVersionInfo();
            try
            {
                if (Channel.AvailableDevices.ContainsKey("FittingDongle:0"))
                {
                    CommunicationDeviceId selectedDeviceId = Channel.AvailableDevices["FittingDongle:0"];
                    version = FittingDongleDataHelper.GetFittingDongleVersion(selectedDeviceId);
                    fittingDongleVersionResponse.SetVersion(version);
                }
                else
                {
                    fittingDongleVersionResponse.SetError("Fitting dongle not found");
                }
            }
            catch (FittingDongleException fittingDongleException)
            {
                fittingDongleVersionResponse.SetError(fittingDongleException.Message);
            }
            return fittingDongleVersionResponse;
        }
    }
}
