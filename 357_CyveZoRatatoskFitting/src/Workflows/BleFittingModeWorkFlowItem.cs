/*
 * Puts each connected hearing-instrument side into fitting mode over BLE, connects its
 * HearingInstrument object, and then sets up proximity pairing. InnerExecute makes two passes
 * through ExecuteActions. The first pass switches and connects each side whose instrument is
 * online and whose network node is not yet in fitting mode. The second pass fixes pairing for each
 * node that is not offline and copies the pairing state into the instrument.
 * Options.ShouldReceiveFittingBlock decides whether the switch reads the fitting block through an
 * instrument command or sends a raw GATT command, and only the fitting-block path is retried.
 * Failures are wrapped in a ConnectionException that carries the side and an error code matching
 * the path taken.
 */
using System;
using Polly;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// The BLE FittingModeWorkFlowItem prepares the fitting session for fitting.
    /// </summary>
    internal class BleFittingModeWorkFlowItem : BleConnectWorkFlowItemBase
    {
        /// <summary>
        /// Retry count for reading the fitting block, taken from configuration with 3 as the
        /// default. It is used only when ShouldReceiveFittingBlock is set; otherwise the policy
        /// gets 0 retries.
        /// </summary>
        private readonly int _readFittingBlockRetries;
        public BleFittingModeWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Synchronous | WorkFlowExecutionTypes.Binaural;
            _readFittingBlockRetries = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Product", "ReadFittingBlockRetries", 3);
        }

        protected override void InnerExecute()
        {
            ExecuteActions(GetActions(ShouldHandleSide, HandleSide), true);
            // This pass starts only after the fitting-mode pass has returned, so every side that
            // pass handled successfully is already marked connected and in fitting mode.
            ExecuteActions(GetActions(ShouldFixProximityPairing, FixProximityPairing), true);
        }
		
		private bool ShouldHandleSide(Side side)
        {
            var hi = FittingSession.GetHearingInstrument(side);
            // A missing or offline instrument is skipped. A node already in Fitting mode is also
            // skipped, so running the item again does not switch that side a second time.
            if (hi == null || hi.Mode == HearingInstrumentMode.Offline) return false;

            var node = FittingSession.GetFittingNetworkNode(side);
            if (node == null || node.Mode == FittingNetworkNodeMode.Fitting) return false;

            return true;
        }

        private void HandleSide(Side side)
        {
            var hi = FittingSession.GetHearingInstrument(side);
            var node = FittingSession.GetFittingNetworkNode(side);
            // The same channel serves both the mode switch and hi.Connect for this side.
            var channel = Channel.CreateChannel(FittingSession.CommunicationDevice, side);
            
            SwitchToFittingModeAndSetupHearingInstrument(side, hi, channel, node);

            RaiseProgressEvent("{0} side now fully connected and initiated.", side);

            // The node state changes only after the switch and connect have returned. If they
            // throw, the node keeps its old mode and ShouldHandleSide selects it again on a later
            // run.
            node.IsConnected = true;
            node.Mode = FittingNetworkNodeMode.Fitting;
            FittingSession.LogTrace("{0} side is now fully connected and initiated with option ShouldReceiveFittingBlock={1}.", side, Options.ShouldReceiveFittingBlock);
        }

        private void SwitchToFittingModeAndSetupHearingInstrument(Side side, HearingInstrument hi, Channel channel, FittingNetworkNode node)
        {
            using (var tokenSource = new System.Threading.CancellationTokenSource())
            {
                try
                {

                    // Only BlackboardException is retried; any other exception propagates at once.
                    // With the default of 3 retries the body runs at most 4 times. Before each
                    // retry, the callback raises InvalidOperationException if the BLE node for the
                    // side has gone, and cancels the token passed to Execute if a cancel is
                    // pending.
                    Policy.Handle<BlackboardException>().Retry(
                        Options.ShouldReceiveFittingBlock ? _readFittingBlockRetries : 0,
                        (exception, tryCount) =>
                        {
                            //if connection to hi was lost. then there is no reason to retry since it will timeout.
                            if ((BleDevice).GetConnectedNode(side) == null)
                                throw new InvalidOperationException($"Connection to hearing instrument was lost for {side} side.",
                                    exception);

                            //A cancel procedure may have been called
                            if (IsCancellationPending)
                                tokenSource.SafeCancel();
                            logger.Warn(exception,
                                $"Failed to read FittingBlock for {side} side: {exception.Message}, retrying [{tryCount}]...");
                        })
                        .Execute((c) =>
                        {
                            // Each attempt repeats the whole sequence of mode switch plus
                            // hi.Connect. A BlackboardException thrown by Connect therefore also
                            // causes the switch to be sent again.
                            if (Options.ShouldReceiveFittingBlock)
                                SwitchToFittingModeAndReadFittingBlock(hi, channel);
                            else
                                SwitchToFittingMode(node);

                            var connectionOptions = new HearingInstrumentConnectionOptions
                            {
                                CreateProgramsMissing = Options.ShouldCreatePrograms,
                                ReadPrograms = Options.ShouldReadPrograms,
                                ReadOsPreset = Options.ShouldReadOsPreset,
                            };
                            hi.Connect(channel, connectionOptions);
                        }, tokenSource.Token);
                }
                catch (Exception ex)
                {
                    // Every failure is wrapped here, including the InvalidOperationException from
                    // the retry callback. The error code follows ShouldReceiveFittingBlock, not
                    // the step that failed.
                    throw new ConnectionException(ex.Message, side,
                        Options.ShouldReceiveFittingBlock
                            ? ConnectErrorCode.SwitchToFittingModeAndReadBlockException
                            : ConnectErrorCode.SwitchToFittingModeException, ex);
                }
            }
        }

        private bool ShouldFixProximityPairing(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);
            return node != null && !node.IsOffline;
        }

        private void FixProximityPairing(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);
            // GetFittingNetworkNode can return null, so the other side's node may be null in a
            // one-sided session. It is passed on unchanged.
            var otherSideNode = FittingSession.GetFittingNetworkNode(side.OtherSide());
            if (node != null && !node.IsOffline)
            {
                HearingInstrument.BleFixProximityPairing(BleDevice, side, node, otherSideNode);
                RaiseProgressEvent("Set up E2E pairing for {0}", side);
                // UpdateHIPairingInfo returns without doing anything when the instrument or node
                // is null. Otherwise it refreshes the instrument's mini identification item from
                // the node.
                UpdateHIPairingInfo(FittingSession.GetHearingInstrument(side), node);
            }
        }

        private void SwitchToFittingMode(FittingNetworkNode node)
        {
            // According to the Ratatosk api, commandcode is "0x3D".
            var commandBuffer = new byte[]
                    {
                        0x3D, 0x00, (Options.ShouldLoadFittingBlockToRam == true ? (byte)0x05 : (byte)0x01), 0x00
                    };

            // Sends the four-byte command on the event characteristic and waits for the
            // fitting-mode success notification on the notify characteristic. The third byte is
            // 0x05 only when ShouldLoadFittingBlockToRam is exactly true; any other value gives
            // 0x01.
            BleDevice.GattSendAndWait(BleFitCharacteristics.EventName, commandBuffer, BleFitCharacteristics.NotifyName,
                BleFitCharacteristics.FittingModeCommandSuccess, node);

            RaiseProgressEvent("{0} side has been put into fitting mode.", node.Side);
        }

        private void SwitchToFittingModeAndReadFittingBlock(HearingInstrument hi, Channel channel)
        {
            // The command is looked up by name in the instrument's command table and run on the
            // side's channel. A BlackboardException thrown here is what the retry policy repeats.
            hi.Commands["FittingBlockHandler.BleReadFittingBlock"].Execute(channel, true);

            RaiseProgressEvent("{0} side has been put into fitting mode and fitting block has been read.", channel.Side);
        }

    }
}
