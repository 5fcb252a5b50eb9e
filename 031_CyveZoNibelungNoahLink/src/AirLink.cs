/*
 * Wraps an IAirLinkProtocol behind the IAirLink surface. Connecting is handed to a swappable
 * connect strategy whose result is kept, and the version getters answer from that stored result or
 * from per-instance caches unless asked to reload. Commands, buffer reads, flash reads, LED
 * settings and reboots pass straight through to the protocol, most of them with an API-call log
 * entry. ConnectToAirLink must run before IsCompatibleAirLink can be read.
 */
using System;
using System.Runtime.CompilerServices;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.NoahLink.Strategies;
using Nibelung.CPD;
using NLog;

namespace CyveZo.Nibelung.NoahLink
{
    internal class AirLink : IAirLink
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static readonly string AirLinkName = "NoahLINK Wireless";

        private readonly IAirLinkProtocol _airLinkProtocol;
        private AirLinkConnectInfo _airLinkConnectInfo;
        private int? _hardwareVersion;
        private string _picVersionNumber;

        /// <summary>
        /// The constructor sets this to OptimisedConnectStrategy; because it is settable, another
        /// strategy can be put in before ConnectToAirLink is called.
        /// </summary>
        internal IConnectToAirLinkStrategy AirlinkConnectStrategy { get; set; }

        public bool IsCompatibleAirLink
        {
            get
            {
                // Only ConnectToAirLink stores the connect info, so reading this earlier throws
                // instead of reporting false.
                if (_airLinkConnectInfo == null)
                {
                    throw new InvalidOperationException("You must call ConnectAndInitialize() first");
                }
                return _airLinkConnectInfo.IsCompatible;
            }
        }

        public IDevice Device { get { return _airLinkProtocol.Device; } }

        public AirLink(IAirLinkProtocol airLinkProtocol)
        {
            if (airLinkProtocol == null)
            {
                throw new ArgumentNullException("airLinkProtocol");
            }
            _airLinkProtocol = airLinkProtocol;
            AirlinkConnectStrategy = new OptimisedConnectStrategy(airLinkProtocol);
        }

        public virtual bool ConnectToAirLink()
        {
            return ConnectToAirLink(false, false);
        }

        /// <summary>
        /// The strategy's result replaces any earlier connect info, so later PIC and NRF version
        /// lookups use whatever this connect returned.
        /// </summary>
        public virtual bool ConnectToAirLink(bool forceCompatible, bool bypassReboot)
        {
            Logger.LogApiCall("ConnectToAirLink(forceCompatible: {0}, bypassReboot: {1})", forceCompatible, bypassReboot);
            _airLinkConnectInfo = AirlinkConnectStrategy.ConnectToAirLink(forceCompatible, bypassReboot);
            return _airLinkConnectInfo.IsCompatible;
        }

        public virtual PicVersionInfo GetFirmwareVersion(bool forceReload=false)
        {
            // The cached value is used only when a connect has run and its info carries PIC
            // version data. Otherwise, or with forceReload, the protocol is asked and the answer
            // is returned without being stored, so every such call goes to the device.
            bool usingCached = _airLinkConnectInfo != null && _airLinkConnectInfo.PicVersionInfo != null && !forceReload;
            Logger.LogApiCall("GetFirmwareVersion(forceReload: {0})  (using cached value: {1})", forceReload, usingCached);
            if (usingCached)
            {
                return _airLinkConnectInfo.PicVersionInfo;
            }
            return _airLinkProtocol.GetPicFirmwareInfo();
        }

        public virtual Version GetNrfVersion(bool forceReload = false)
        {
            // Same rule as GetFirmwareVersion, using the NRF version held in the connect info.
            bool usingCached = _airLinkConnectInfo != null && _airLinkConnectInfo.NrfVersion != null && !forceReload;
            Logger.LogApiCall("GetNrfVersion(forceReload: {0})  (using cached value: {1})", forceReload, usingCached);
            return usingCached ? _airLinkConnectInfo.NrfVersion : _airLinkProtocol.GetNrfVersion();
        }

        public virtual int GetHardwareVersion(bool forceReload=false)
        {
            // Unlike the two getters above, this cache lives in its own field. The first call, or
            // any call with forceReload, reads the device and stores the result for later calls.
            bool usingCached = _hardwareVersion.HasValue && !forceReload;
            Logger.LogApiCall("GetHardwareVersion(forceReload: {0})  (using cached value: {1})", forceReload, usingCached);
            if (!usingCached)
            {
                _hardwareVersion = _airLinkProtocol.GetHardwareVersion();
            }
            return _hardwareVersion.Value;
        }

        public virtual string GetPicSerialNumber(bool forceReload = false)
        {
            bool usingCached = _picVersionNumber != null && !forceReload;
            Logger.LogApiCall("GetPicSerialNumber(forceReload: {0})  (using cached value: {1})", forceReload, usingCached);
            // This is the usingCached test negated. A null serial from the protocol is not cached,
            // so the next call asks again.
            if (_picVersionNumber == null || forceReload)
            {
                _picVersionNumber = _airLinkProtocol.GetPicSerialNumber();
            }
            return _picVersionNumber;
        }

        public virtual void Reboot()
        {
            Logger.LogApiCall("Reboot()");
            _airLinkProtocol.SafeReboot(true);
        }

        public virtual void SendAirLinkCommand(byte[] data)
        {
            // Rejected here so a null never reaches the protocol.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            _airLinkProtocol.SendAirLinkCommand(data);
        }

        public virtual byte[] AirLinkReadBuffer()
        {
            return _airLinkProtocol.AirLinkReadBuffer();
        }

        public virtual byte[] AirLinkReadFlushBuffer()
        {
            return _airLinkProtocol.AirLinkFlushReadBuffer();
        }

        public byte[] ReadFlash(ushort address, int readLength)
        {
            return _airLinkProtocol.ReadFlash(address, readLength);
        }

        public void SetLeds(LedPattern? left, LedPattern? right)
        {
            _airLinkProtocol.SetLeds(left, right);
        }

        internal virtual void DirectReboot()
        {
            Logger.LogApiCall("DirectReboot()");
            _airLinkProtocol.DirectReboot();
        }

        internal virtual void SoftReboot()
        {
            Logger.LogApiCall("SoftReboot()");
            _airLinkProtocol.SafeSoftReboot(true);
        }
    }
}
