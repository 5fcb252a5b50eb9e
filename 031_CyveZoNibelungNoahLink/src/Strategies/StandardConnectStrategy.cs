/*
 * Connects through a safe reboot that is retried up to five times, then reads the versions through
 * the base class. Any exception is logged and rethrown with its original stack trace.
 */
using System;
using System.Runtime.ExceptionServices;
using NLog;

namespace CyveZo.Nibelung.NoahLink.Strategies
{
    internal class StandardConnectStrategy : AirlinkConnectionStrategyBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public StandardConnectStrategy(IAirLinkProtocol airLinkProtocol) : base(airLinkProtocol)
        {
        }

        public override AirLinkConnectInfo ConnectToAirLink(bool bypassStandardSetup, bool tryBypassReboot)
        {
            Logger.Debug("ConnectToAirLink using StandardConnectStrategy");
            try
            {
                if (bypassStandardSetup)
                {
                    Logger.Debug("forceCompatible: Bypassing Standard AirLink Reboot and setup!");
                    return new AirLinkConnectInfo(true, null, null);
                }

                if (tryBypassReboot)
                {
                    Logger.Debug("bypassReboot: Bypassing Safe Reboot");
                }
                else
                {
                    // Five attempts, the first two with the short timeout. Only AirLinkException
                    // is retried; any other exception goes straight to the outer catch, and the
                    // fifth failure is rethrown.
                    for (int retries = 0; retries < 5; retries++)
                    {
                        try
                        {
                            AirLinkProtocol.SafeReboot(retries < 2); // quick timeout on some retries
                            break;
                        }
                        catch (AirLinkException ex)
                        {
                            if (retries >= 4)
                            {
                                Logger.Error("SafeReboot failed more than {0} times!", 4);
                                ExceptionDispatchInfo.Capture(ex).Throw();
                                throw;
                            }

                            // The first retry logs at Debug and later ones at Warn.
                            var level = retries > 0 ? LogLevel.Warn : LogLevel.Debug;
                            Logger.Log(level, "SafeReboot timeout. Retry {0} / {1}", retries + 1, 4);
                        }
                    }
                }

                var connectInfo = DetermineAirLinkVersion();
                // Happens only when the reboot was skipped; the retry reboots, and because it
                // passes false for tryBypassReboot it recurses at most once.
                if (!connectInfo.IsCompatible & tryBypassReboot)
                {
                    Logger.Warn("Error initializing AirLink. Retrying with reboot sequence");

                    ResetAirlinkCachedValues();

                    return ConnectToAirLink(false, false);
                }

                if (tryBypassReboot && connectInfo.IsCompatible)
                {
                    // Marks the device as rebooted once it proves compatible, even though this
                    // call skipped the reboot.
                    AirLinkProtocol.Device.WasRebooted = true;
                }

                return connectInfo;
            }
            catch (Exception e)
            {
                Logger.Error(e, "StandardConnectStrategy.ConnectToAirLink failed : {0}", e.Message);
                // Rethrows with the original stack trace instead of resetting it here.
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }
    }
}
