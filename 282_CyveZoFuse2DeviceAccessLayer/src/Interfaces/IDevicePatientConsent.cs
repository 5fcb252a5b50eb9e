/*
 * Defines a device handler for per-ear patient consent data; reading returns storage keyed by ear
 * side, and writing takes either a side with its storage or no arguments.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    public interface IDevicePatientConsent : IDeviceHandler
    {
        IDictionary<EarSide, IPatientConsentDataStorage> ReadConsentData(EarSide side);
        void SetConsentData(EarSide side, IPatientConsentDataStorage consentData);
        void WriteConsentData(EarSide side, IPatientConsentDataStorage data);
        void WriteConsentData();
        IPatientConsentDataStorage GetPatientConsentDataStorage(EarSide side);
    }
}
