/*
 * Boots Coyote4 ARM, Coyote5 and Coyote6 devices reached through a WebLink by sending the boot
 * event to one side. A DFU boot sends the event with a response and then blocks until the link
 * reports that this side's node disconnected, failing on timeout. An app boot just sends the event
 * without a response. Send failures are logged and swallowed in both paths, so a failed DFU send
 * shows up only as a timeout. Mode detection recognises only the app and Mpapp node modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.WebLink;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.WebLinkStrategies
{
    [ImplementsCommunicationStrategy(typeof(WebLink), typeof(Coyote5Platform), Protocols.Smart)]
    [ImplementsCommunicationStrategy(typeof(WebLink), typeof(Coyote6Platform), Protocols.Smart)]
    [ImplementsCommunicationStrategy(typeof(WebLink), typeof(Coyote4ArmPlatform), Protocols.Smart)]
    class WebLinkBootStrategy : BootStrategy
    {
        private static readonly byte[] BootCommand = { 0x38, 0x00, 0x00, 0x00 };
        private static readonly string BootEventName = BleFitCharacteristics.EventName;
        private static readonly BootType[] BootTypesSupported = { BootType.CoyoteDfu, BootType.CoyoteAppBoot };
        /// <summary>
        /// This default applies when configuration gives no value; because the wait is held as a
        /// short, it can never exceed 32767 ms.
        /// </summary>
        private const short DefaultDisconnectWaitTimeMs = 10000;
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.CommonStrategies");

        private readonly WebLink _webLink;
        private readonly short _disconnectWaitTimeoutMs;

        public override IReadOnlyCollection<BootType> SupportedBootTypes => BootTypesSupported;

        public WebLinkBootStrategy(CommunicationDevice device) : this(device, null, false)
        {
        }
        
        public WebLinkBootStrategy(CommunicationDevice device, Platform platform) : this(device, platform, true)
        {
        }

        private WebLinkBootStrategy(CommunicationDevice device, Platform platform, bool shouldHavePlatform) : base(device, platform, shouldHavePlatform)
        {
            _webLink = device as WebLink ?? throw new ArgumentException("Communication device is not a WebLink", nameof(device));

            // The setting is read once per instance, from the WebLinkBootDisconnectWaitTimeMs
            // entry under CyveZo.Ratatosk.Platforms.BLE, and falls back to 10000 ms.
            _disconnectWaitTimeoutMs = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Platforms.BLE",
                "WebLinkBootDisconnectWaitTimeMs", DefaultDisconnectWaitTimeMs);

            Logger.Trace($"I WebLinkBootStrategy Boot-Disconnect-Wait-Time set to {_disconnectWaitTimeoutMs} ms");
        }

        public override void Boot(Side side, BootType bootType)
        {
            // This check runs before the switch, so the switch needs no default branch.
            if (!BootTypesSupported.Contains(bootType))
            {
                throw new ArgumentException($"BootType '{bootType}' not supported for WebLink");
            }

            switch (bootType)
            {
                case BootType.CoyoteDfu:
                    // Use the query/response mechanism
                    HandleDisconnectCommandWithResponse(side, _disconnectWaitTimeoutMs);
                    break;
                case BootType.CoyoteAppBoot:
                    // Just send the command without waiting for the query response, because it doesn't happen
                    SendDisconnectCommand(side, false);
                    break;
            }
        }

        public override DetectedMode DetectDeviceMode(Side side)
        {
            var fittingNode = _webLink.GetConnectedNode(side);
            if (fittingNode == null) return DetectedMode.Unknown;

            // A DFU-mode node is not mapped here and yields Unknown.
            if (fittingNode.Mode == FittingNetworkNodeMode.CoyoteApp) return DetectedMode.Normal;
            if (fittingNode.Mode == FittingNetworkNodeMode.CoyoteMpapp) return DetectedMode.Inotana;
            return DetectedMode.Unknown;
        }

        private void HandleDisconnectCommandWithResponse(Side side, short timeOut)
        {
            var disconnectWaitEvent = new ManualResetEvent(false);
            // Only a connection loss on the requested side sets the event; a disconnect of the
            // other side is logged and otherwise ignored.
            EventHandler<FittingNetworkNodeConnectionLostEventArgs> disconnectDelegate = (sender, e) =>
            {
                if (e.FittingNetworkNode.Side == side)
                {
                    Logger.Trace($"I WebLinkBootStrategy: Disconnect from expected side {e.FittingNetworkNode.Side}");
                    // The null-conditional matters once the finally block nulls the captured
                    // variable, because a late callback then skips the disposed event.
                    disconnectWaitEvent?.SafeSet();
                }
                else
                {
                    Logger.Trace($"I WebLinkBootStrategy: Disconnect from other side {e.FittingNetworkNode.Side}");
                }
            };

            try
            {
                // Subscribing before sending means a disconnect that arrives while the send is
                // still running is caught.
                _webLink.OnConnectionLost += disconnectDelegate;
                SendDisconnectCommand(side, true);

                // Boot passes the configured wait as timeOut, so both values are equal; with the
                // default, the wait is 10 seconds.
                var waitTimeSpan = TimeSpan.FromMilliseconds(Math.Max(_disconnectWaitTimeoutMs, timeOut));
                // On timeout, an error is logged and a CommunicationException is thrown, and the
                // finally block still unsubscribes and disposes the event.
                if (!disconnectWaitEvent.SafeWaitOne(waitTimeSpan))
                {
                    Logger.Error($"ExecuteEventWithParameter: Timed out waiting for Disconnect event after executing command: {BootEventName} ({waitTimeSpan} ms)");
                    throw new CommunicationException($"Timed out waiting for Disconnect event after executing command: {BootEventName} ({waitTimeSpan} ms)");
                }
            }
            finally
            {
                _webLink.OnConnectionLost -= disconnectDelegate;
                disconnectWaitEvent.Dispose();
                disconnectWaitEvent = null;
            }
        }

        private void SendDisconnectCommand(Side side, bool withResponse)
        {
            // linkid does not support general call on monaural version of boot event
            // so pass to left or right side respictively!
            try
            {
                if (withResponse)
                {
                    _webLink.MonauralGattSend(side, BootEventName, BootCommand);
                }
                else
                {
                    _webLink.MonauralGattSendWithoutResponse(side, BootEventName, BootCommand);
                }
            }
            catch (Exception ex)
            {
                Logger.Trace("I Ignore any exception from Boot Commans in Live Assistance session: " + ex.Message);
            }
        }
    }
}
