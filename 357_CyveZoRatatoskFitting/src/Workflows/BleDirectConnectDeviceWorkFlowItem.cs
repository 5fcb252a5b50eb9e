/*
 * Connects directly to BLE devices described by a set of requests, each holding a token, a device
 * identity and an optional side. For each request, Connect builds a node and connects it. It then
 * reads fitting data from the device's advertisement through one shared reader and merges that
 * into the node. It checks that the side is not already connected, then assigns the node to the
 * device and the session. Failures are collected per request so the other requests still run. The
 * step throws only when every request failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Helpers;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal sealed class BleDirectConnectDeviceWorkFlowItem : Fittingt.Workflows.BleConnectWorkFlowItemBase
    {
        /// <summary>
        /// Must be set before execution. It is enumerated twice, by Select and by Count, so it
        /// should give the same items each time.
        /// </summary>
        public IEnumerable<DirectConnectRequest> DirectConnectContexts { get; set; }

        /// <summary>
        /// Holds each failed request with its exception. A partial failure is reported only here,
        /// not as a thrown exception.
        /// </summary>
        public IEnumerable<(Exception Exception, DirectConnectRequest Request)> ExceptionRequests => _exceptionRequests;
        private readonly List<(Exception exception, DirectConnectRequest request)> _exceptionRequests = new List<(Exception exception, DirectConnectRequest request)>();

        public BleDirectConnectDeviceWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            // One reader serves all requests and is disposed when the step ends, including when it
            // throws.
            using (var fittingDataReader = new FittingDataReader(new HardwareHiRawFittingDataReader(), null, true))
            {
                ExecuteActions(DirectConnectContexts.Select(directConnectContext =>
                    new Action(() =>
                    {
                        try
                        {
                            Connect(directConnectContext, fittingDataReader);
                        }
                        catch (Exception ex)
                        {
                            _exceptionRequests.Add((ex, directConnectContext));
                        }
                    })), false);

                // Example: two requests with one failure return normally. Two failures fall
                // through and throw. With no requests, 0 equals 0 and an AggregateException with
                // no inner exceptions is thrown.
                if (_exceptionRequests.Count != DirectConnectContexts.Count())
                    return;
                if (_exceptionRequests.Count == 1)
                {
                    // A single failure is rethrown as itself, and ExceptionDispatchInfo keeps its
                    // original stack trace.
                    ExceptionDispatchInfo.Capture(_exceptionRequests.First().exception).Throw();
                }
                throw new AggregateException(_exceptionRequests.Select((exceptionRequest) => exceptionRequest.exception));
            }
        }

        private void Connect(DirectConnectRequest directConnectRequest, IFittingDataReader fittingDataReader)
        {
            if (logger.IsDebugEnabled)
                logger.Debug($"[WorkFlow] BleDirectConnectDeviceWorkFlowItem.Connect: request={directConnectRequest}");

            var node = new FittingNetworkNode
            {
                AuthenticationToken = directConnectRequest.Token,
                DeviceIdentity = directConnectRequest.DeviceIdentity,
                Protocol = Protocols.Ble
            };

            try
            {
                BleDevice.BleDirectConnectNode(node);
                // The order matters. The node must be connected before its advertisement data is
                // read. The side is only known after the merge, so the side check comes after it.
                MergeReadNode(CreateAdvertisementNode(node, fittingDataReader), node, directConnectRequest);
                VerifySideIsNotAlreadyConnected(node);

                // The node is assigned to the device and the session only once the side check has
                // passed.
                BleDevice.AssignConnectedNode(node);
                FittingSession.SetFittingNetworkNodeFromSide(node);

                // Re-evaluate whether settings transfer is required after setting the node's side..and finally assigning the connected node to the FittingSession
                FittingSession.CheckIsSettingsTransferRequired();

                RaiseProgressEvent("Established BLE connection on {0} side.", node.Side);
            }
            catch
            {
                // Any failure after the connect attempt disconnects the node, then rethrows the
                // original exception.
                BleDevice.Disconnect(node);
                throw;
            }
        }

        private void VerifySideIsNotAlreadyConnected(FittingNetworkNode node)
        {
            // Passes when no node exists for that side or it is not connected; a null result is
            // not equal to true.
            if (FittingSession.GetFittingNetworkNode(node.Side)?.IsConnected != true)
                return;
            throw new InvalidOperationException($"Unable to connect to already connected side {node.Side}");
        }

        private static void MergeReadNode(AdvertisementNode advertisementNode, FittingNetworkNode node, DirectConnectRequest directConnectRequest)
        {
            using (var readNode = advertisementNode.ToFittingNetworkNode())
            {
                // The connected node's address is put on the read node before merging.
                readNode.Address = node.Address;
                node.MergeWith(readNode);
                node.IsConnectAndReadFlagSupported = true;

                // A side given in the request overrides both Side and DetectedSide from the
                // advertisement.
                if (directConnectRequest.Side.HasValue)
                    node.Side = node.DetectedSide = directConnectRequest.Side.Value;
            }
        }

        private static AdvertisementNode CreateAdvertisementNode(FittingNetworkNode node, IFittingDataReader fittingDataReader)
        {
            var bleDevice = BLEHelpers.GetBleDevice(node);
            // Blocks on the asynchronous read. A null result throws with the device in the
            // message.
            return fittingDataReader.ReadAsync(bleDevice, AdvertisementNodeMode.Bluetooth).Result ??
                   throw new InvalidOperationException($"Fitting data could not be read from {bleDevice}");
        }
    }
}
