/*
 * Detects fitting network nodes on every available channel side of an I2C device, on a worker
 * thread, reporting each find as it arrives and a summary at the end. For each side a channel is
 * opened, asked to detect, and disposed. The fitting nodes and the product identifiers found are
 * collected in separate lists. Failures on one side are gathered and the loop moves on to the next
 * side. After the loop the busy flag is cleared and the wait handle is signalled before completion
 * is reported.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Security;
using CancelEventArgs = System.ComponentModel.CancelEventArgs;

namespace CyveZo.Ratatosk.Communication
{
    internal class I2CCommunicationDeviceDiscoverer : FittingNodeDiscoverer
    {
        public I2CCommunicationDeviceDiscoverer(CommunicationDevice comDev) : base(comDev)
        {
            // Refusing any other device type here means the worker can rely on an I2C device
            // whenever it runs.
            if (!(comDev is I2CCommunicationDevice)) throw new ArgumentException("Must be an I2C communication device.");
        }

        protected override void WorkerThreadStart(WorkItem workItem)
        {
            var fittings = new List<FittingNetworkNode>();
            var pids = new List<IProductIdentifier>();
            var exceptions = new List<Exception>();
            // Reset at the start of each run, so a pause or suppressed reporting from an earlier
            // run does not carry over.
            NoReporting = false;
            IsPaused = false;

            foreach (var side in CommunicationDevice.AvailableChannelSides)
            {
                try
                {
                    using (var ch = Channel.CreateChannel(CommunicationDevice, side))
                    {
                        // The result pairs a fitting node (First) with a product identifier
                        // (Second), and either part may be null.
                        var gotFittingNetworkNode = ch.DetectFittingNetworkNode(workItem.PreserveStateDuringWiredDetection);

                        if (gotFittingNetworkNode.First != null)
                        {
                            fittings.Add(gotFittingNetworkNode.First);
                        }
                        if (gotFittingNetworkNode.Second != null)
                        {
                            pids.Add(gotFittingNetworkNode.Second);
                        }
                        // A side is reported once when at least one part was found, and not at all
                        // when both are null.
                        if (gotFittingNetworkNode.First != null || gotFittingNetworkNode.Second != null)
                        {
                            ReportNode(gotFittingNetworkNode.First, gotFittingNetworkNode.Second);
                        }
                        // Checked after reporting, so a node found on this side is still reported.
                        // Leaving the loop from inside the using still disposes the channel.
                        if (CancellationPending || DoStop)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A PlatformException is dropped, so a side that fails that way leaves no
                    // trace in Error. Any other exception is kept.
                    if (!(ex is PlatformException))
                    {
                        exceptions.Add(ex);
                    }
                }
            }

            // This happens before ReportCompletion, so anyone waiting on the handle is released
            // before completion is raised.
            IsBusy = false;
            EventWaitHandle.SafeSet();

            // Error stays null when no side failed.
            var aex = exceptions.Count == 0 ? null : new AggregateException("Detection failed on one or more sides.", exceptions);

            ReportCompletion(new NetworkDiscoveryCompletedEventArgs {
                FittingNetworkNodes = fittings.ToArray(),
                NetworkNodes = pids.ToArray(),
                Error = aex,
                Canceled = CancellationPending
            });
        }
    }
}
