/*
 * Shared base for the connect strategies. It asks the protocol for the PIC firmware info and the
 * nRF version, decides compatibility from them and caches each result. Subclasses reboot or skip
 * the reboot first and then call DetermineAirLinkVersion. On an incompatible result they call
 * ResetAirlinkCachedValues before trying again, so the connect info is worked out anew rather than
 * the stored answer being returned.
 */
using System;
using NLog;

namespace CyveZo.Nibelung.NoahLink.Strategies
{
    internal interface IConnectToAirLinkStrategy
    {
        AirLinkConnectInfo ConnectToAirLink(bool bypassStandardSetup, bool tryBypassReboot);
    }

    internal abstract class AirlinkConnectionStrategyBase : IConnectToAirLinkStrategy
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Version Version00 = new Version(0, 0);

        protected readonly IAirLinkProtocol AirLinkProtocol;

        private AirLinkConnectInfo _airLinkConnectInfo;

        private PicVersionInfo _picVersionInfo;
        private Version _nrfVersion;

        protected AirlinkConnectionStrategyBase(IAirLinkProtocol airLinkProtocol)
        {
            AirLinkProtocol = airLinkProtocol ?? throw new ArgumentNullException(nameof(airLinkProtocol));
        }

        /// <summary>
        /// Memoised: the first result, compatible or not, is returned on every later call until
        /// ResetAirlinkCachedValues runs.
        /// </summary>
        protected AirLinkConnectInfo DetermineAirLinkVersion()
        {
            return _airLinkConnectInfo ?? (_airLinkConnectInfo = InternalDetermineAirLinkVersion());
        }

        protected void ResetAirlinkCachedValues()
        {
            _airLinkConnectInfo = null;
            _picVersionInfo = null;
            _airLinkConnectInfo = null;
        }

        /// <summary>
        /// Reports compatible only when the PIC name starts with AirLink2, its major version is
        /// above 1, and the nRF version is known with a major of 2 or more; PIC 2.18 with nRF 1.9
        /// fails the last test. Each failed check still reports the versions that were read, or 0.0
        /// when none is known.
        /// </summary>
        private AirLinkConnectInfo InternalDetermineAirLinkVersion()
        {
            var picVersionInfo = GetFirmwareVersion();
            if (picVersionInfo == null)
            {
                Logger.Warn("GetFirmwareVersion() did not succeed. HCI is not supported");
                return new AirLinkConnectInfo(false, null, Version00);
            }

            // Queried before the type checks so the result carries the nRF version even for
            // incompatible devices; the flag selects the AirLink 1 form of the query.
            var nrfVersion = GetNrfVersion(picVersionInfo.IsAirlink1);

            if (!picVersionInfo.IsAirlink2)
            {
                if (picVersionInfo.IsAirlink1)
                {
                    Logger.Debug("AirLink-1 detected. HCI not supported (PIC: '{0}')", picVersionInfo);
                }
                else
                {
                    Logger.Warn("Firmware-Name not 'AirLink2*'. HCI not supported (PIC: '{0}')", picVersionInfo);
                }
                return new AirLinkConnectInfo(false, picVersionInfo, nrfVersion);
            }

            if (!_picVersionInfo.IsAirlink2Ble)
            {
                Logger.Warn("GetFirmwareVersion() Airlink-2 non-BLE. HCI not supported (PIC: '{0}'). Need to be updated to NoahLINK Wireless", _picVersionInfo);
                return new AirLinkConnectInfo(false, picVersionInfo, nrfVersion);
            }

            if (nrfVersion == null)
            {
                Logger.Warn("GetNrfVersion() did not succeed");
                return new AirLinkConnectInfo(false, picVersionInfo, Version00);
            }

            if (nrfVersion.Major < 2)
            {
                Logger.Warn("GetNrfVersion() returned NRF version < 2. HCI is not supported");
                return new AirLinkConnectInfo(false, picVersionInfo, nrfVersion);
            }

            return new AirLinkConnectInfo(true, picVersionInfo, nrfVersion);
        }

        private PicVersionInfo GetFirmwareVersion()
        {
            if (_picVersionInfo == null)
            {
                try
                {
                    // An exception is logged and leaves the field null, so the next call tries the
                    // device again instead of caching the failure.
                    _picVersionInfo = AirLinkProtocol.GetPicFirmwareInfo();
                }
                catch (Exception e)
                {
                    Logger.Error(e, "GetFirmwareVersion() exception: {0}", e.Message);
                    _picVersionInfo = null;
                }
            }
            return _picVersionInfo;
        }

        private Version GetNrfVersion(bool airLink1)
        {
            if (_nrfVersion == null)
            {
                try
                {
                    _nrfVersion = AirLinkProtocol.GetNrfVersion(airLink1);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "GetNrfVersion() exception: {0}", e.Message);
                    _nrfVersion = null;
                }
            }
            return _nrfVersion;
        }

        public abstract AirLinkConnectInfo ConnectToAirLink(bool bypassStandardSetup, bool tryBypassReboot);
    }
}
