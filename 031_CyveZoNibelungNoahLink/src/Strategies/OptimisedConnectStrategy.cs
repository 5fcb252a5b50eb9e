/*
 * Connects through a soft reboot. It hands over to StandardConnectStrategy when the soft reboot
 * throws, when the device is incompatible, or when either firmware is below 2.18. Once the
 * standard strategy has been created it is kept, and every later call on this instance goes
 * straight to it.
 */
using System;
using NLog;

namespace CyveZo.Nibelung.NoahLink.Strategies
{
    /// <summary>
    /// First attempts a soft reset of the firmware (faster than a full reboot).
    /// Falls back to standard connect strategy if the soft reset was not supported
    /// </summary>
    internal class OptimisedConnectStrategy : AirlinkConnectionStrategyBase
    {
        private StandardConnectStrategy _standardStrategy;
        private StandardConnectStrategy StandardStrategy
        {
            get { return _standardStrategy ?? (_standardStrategy = new StandardConnectStrategy(AirLinkProtocol)); }
        }
        /// <summary>
        /// True once a fallback has created the standard strategy; it must not use the
        /// StandardStrategy getter, because reading that creates it.
        /// </summary>
        private bool UseStandardStrategy => _standardStrategy != null;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so one setting applies to all instances; it silences only the incompatibility
        /// warning, not the fallback.
        /// </summary>
        public static bool WarnOnFallbackToStandardStrategy = true;

        // note: this is when SOFT RESET was introduced - not SAFE RESET!
        private readonly Version softResetMinFirmwareVersion = new Version(2, 18);

        public OptimisedConnectStrategy(IAirLinkProtocol airLinkProtocol) : base(airLinkProtocol)
        {
        }

        public override AirLinkConnectInfo ConnectToAirLink(bool bypassStandardSetup, bool tryBypassReboot)
        {
            Logger.Debug("ConnectToAirLink using OptimisedConnectStrategy");

            if (UseStandardStrategy)
            {
                Logger.Debug("Deferring to StandardConnectStrategy.");
                return StandardStrategy.ConnectToAirLink(bypassStandardSetup, tryBypassReboot);
            }

            if (bypassStandardSetup)
            {
                Logger.Debug("forceCompatible: Bypassing Standard AirLink Reboot and setup!");
                // Reports compatible without touching the device, with both versions null.
                return new AirLinkConnectInfo(true, null, null);
            }

            if (tryBypassReboot)
            {
                Logger.Debug("bypassReboot: Bypassing Safe Reboot");
            }
            else
            {
                try
                {
                    AirLinkProtocol.SafeSoftReboot(true);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to invoke soft reset. Falling back to StandardConnectStrategy");
                    // Every fallback performs the full reboot and ignores the caller's flags.
                    return StandardStrategy.ConnectToAirLink(false, false);
                }
            }

            var connectInfo = DetermineAirLinkVersion();
            if (!connectInfo.IsCompatible)
            {
                if (WarnOnFallbackToStandardStrategy)
                {
                    Logger.Warn("Error initializing AirLink (not compatible). Falling back to StandardConnectStrategy");
                }

                // Clears only this instance's cache; the standard strategy has its own cache and
                // queries the device itself.
                ResetAirlinkCachedValues();

                return StandardStrategy.ConnectToAirLink(false, false);
            }

            // Both versions are non-null here, since the base reports compatible only when both
            // were read; PIC 2.20 with nRF 2.10 falls back because the nRF version is below 2.18.
            if (connectInfo.PicVersionInfo.Version < softResetMinFirmwareVersion || connectInfo.NrfVersion < softResetMinFirmwareVersion)
            {
                Logger.Info("Connected Airlink firmware doesn't support soft reboot. It had PIC:{0} and nRF:{1}. Falling back to StandardConnectStrategy.",
                    connectInfo.PicVersionInfo.Version, connectInfo.NrfVersion);
                return StandardStrategy.ConnectToAirLink(false, false);
            }

            if (tryBypassReboot && connectInfo.IsCompatible)
            {
                // Marks the device as rebooted once it proves compatible, even though this call
                // skipped the reboot.
                AirLinkProtocol.Device.WasRebooted = true;
            }

            return connectInfo;
        }
    }
}
