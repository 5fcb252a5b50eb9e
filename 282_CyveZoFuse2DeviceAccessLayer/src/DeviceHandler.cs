/*
 * Abstract base for device handlers: it holds the DeviceManager and exposes the fitting session,
 * the configuration and each sibling handler through it. The handler properties are resolved with
 * Get<T> on every access, and all of them give null when DeviceManager is null. The platform
 * checks decide by the configured product's algorithm package when detection information exists,
 * and otherwise fall back to the session instrument's device name.
 */
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Base class for the fitting session class
    /// </summary>
    internal abstract class DeviceHandler : IDisposable
    {
        protected bool AuthenticationExceptionOccured { get; private set; }

        protected DeviceManager DeviceManager { get; set; }

        protected Ratatosk.Fitting.FittingSession FittingSession => DeviceManager?.FittingSession;

        protected Fuse3.Configuration.Interfaces.IConfigMan ConfigMan => DeviceManager?.ConfigMan;

        /// <summary>
        /// Looked up on each access rather than stored, so a handler always gets whatever the
        /// manager currently returns.
        /// </summary>
        protected DeviceAccessories DeviceAccessories => DeviceManager?.Get<DeviceAccessories>();
        protected DeviceCommunication DeviceCommunication => DeviceManager?.Get<DeviceCommunication>();
        protected DeviceConnect DeviceConnect => DeviceManager?.Get<DeviceConnect>();
        protected DeviceDetect DeviceDetect => DeviceManager?.Get<DeviceDetect>();
        protected DeviceDfs DeviceDfs => DeviceManager?.Get<DeviceDfs>();
        protected DeviceGains DeviceGains => DeviceManager?.Get<DeviceGains>();
        protected DeviceInfoSpace DeviceInfoSpace => DeviceManager?.Get<DeviceInfoSpace>();
        protected DeviceMonitor DeviceMonitor => DeviceManager?.Get<DeviceMonitor>();
        protected DevicePrograms DevicePrograms => DeviceManager?.Get<DevicePrograms>();
        protected DeviceReconfigure DeviceReconfigure => DeviceManager?.Get<DeviceReconfigure>();
        protected DeviceSession DeviceSession => DeviceManager?.Get<DeviceSession>();
        protected DeviceUpdate DeviceUpdate => DeviceManager?.Get<DeviceUpdate>();
        protected DevicePatientConsent DevicePatientConsent => DeviceManager?.Get<DevicePatientConsent>();

        internal DeviceHandler(DeviceManager deviceManager)
        {
            DeviceManager = deviceManager;
        }

        /// <summary>
        /// Reset only calls Dispose, so each derived class decides what resetting means through its
        /// own Dispose.
        /// </summary>
        internal virtual void Reset()
        {
            Dispose();
        }

        public virtual void Initialize()
        { }

        public abstract void Dispose();

        protected bool IsPlatformEqualTo(EarSide side, AlgoPackage algoPackage)
        {
            bool isplatform = false;

            // Detection information is preferred; without it, the check falls back to the session
            // instrument's name below.
            var deviceInfo = DeviceDetect?.GetDeviceInformation(side);
            if (deviceInfo != null)
            {
                var product = ConfigMan.GetProduct(deviceInfo.DeviceName.Name, deviceInfo.PrivateLabel, false);
                // A product that is not found in the configuration counts as a different platform.
                isplatform = product != null ? product.AlgoPackage == algoPackage : false;
            }
            else
            {
                // A side that is neither Right nor Left gives a null name, which never equals any
                // of the codes below; for Dooku2, for example, the result is true only when the
                // name is exactly "D2".
                string deviceName = side == EarSide.Right ? DeviceSession.RightHearingInstrument.DeviceName :
                                    side == EarSide.Left ? DeviceSession.LeftHearingInstrument.DeviceName : null;
                string platformName = string.Empty;
                
                switch (algoPackage)
                {
                    case AlgoPackage.Dooku1:
                        platformName = "D1";
                        break;
                    case AlgoPackage.Dooku2:
                        platformName = "D2";
                        break;
                    case AlgoPackage.Dooku3:
                        platformName = "D3";
                        break;
                    case AlgoPackage.Palpatine6:
                        platformName = "P6";
                        break;
                }
                isplatform = deviceName == platformName;
            }
            return isplatform;
        }

        protected bool IsDooku1PlatformOrLater(EarSide side)
        {
            bool isPlatform = false;
            
            var deviceInfo = DeviceDetect?.GetDeviceInformation(side);
            if (deviceInfo != null)
            {
                var product = ConfigMan.GetProduct(deviceInfo.DeviceName.Name, deviceInfo.PrivateLabel, false);
                // Dooku1 and every later package compare greater than Palpatine6.
                isPlatform = product != null ? product.AlgoPackage > AlgoPackage.Palpatine6 : false;
            }
            else
            {
                string deviceName = side == EarSide.Right ? DeviceSession.RightHearingInstrument.DeviceName :
                                    side == EarSide.Left ? DeviceSession.LeftHearingInstrument.DeviceName : null;
                // Without detection information the answer comes from DeviceUpdate.IsDookuDevice
                // applied to the session device name.
                isPlatform = DeviceUpdate.IsDookuDevice(deviceName);
            }
            return isPlatform;
        }

        /// <summary>
        /// Uses only the supplied information, with no session fallback: null information or an
        /// unknown product gives false.
        /// </summary>
        protected bool IsDooku1PlatformOrLater(Fuse3.Shared.Common.IDeviceInformation deviceInfo)
        {
            bool isPlatform = false;

            if (deviceInfo != null)
            {
                var product = ConfigMan.GetProduct(deviceInfo.DeviceName.Name, deviceInfo.PrivateLabel, false);
                isPlatform = product != null ? product.AlgoPackage > AlgoPackage.Palpatine6 : false;
            }

            return isPlatform;
        }
    }
}
