/*
 * Boots the left device, the right device or both, using the BootType from Options, and reports
 * progress at 0 and 100. Each selected side creates its own channel and boots on a separate task.
 * Channel creation and boot failures are wrapped as BootDeviceWorkFlowItemException with the side
 * and a separate error code for each step. Options must be assigned before InnerExecute runs,
 * because the constructor does not set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// Simple command to boot a device with the BootType given in the options.
    /// </summary>
    internal class BootDeviceWorkFlowItem : WorkFlowItem
    {
        public BootDeviceWorkFlowItem(FittingSession session) : base(session)
        {

        }

        public FittingSessionBootDeviceOptions Options { get; set; }

        protected override void InnerExecute()
        {
            var nodes = new List<FittingNetworkNode>();
            // The node list is used only for the progress text. A node may be null, and then its
            // serial number prints as empty.
            if (Options.Side.IncludesSide(Side.Left))
                nodes.Add(FittingSession.LeftNode);
            if (Options.Side.IncludesSide(Side.Right))
                nodes.Add(FittingSession.RightNode);

            // For one side, Single expects exactly one node in the list; for example, Side.Left
            // adds only LeftNode. For Both, the serial numbers are joined with commas.
            var infoString = Options.Side == Side.Both ? "Booting devices (" + string.Join(",", nodes.Select(node => node?.SerialNumber)) + ")" : "Booting device (" + nodes.Single()?.SerialNumber + ")";
            RaiseProgressEvent(0, $"{infoString}, BootType={Options.BootType}");

            // Both tasks always start, and each does nothing when its side is not selected. A
            // wrapped exception reaches the caller inside an AggregateException, and the 100%
            // event is raised only when both tasks succeed.
            Task.WaitAll(new Task[]
            {
                Task.Run(() =>
                {

                    if ((Options.Side == Side.Left) || (Options.Side == Side.Both))
                    {
                        Channel nernstChannel;
                        try
                        {
                            nernstChannel = Channel.CreateChannel(FittingSession.CommunicationDevice, Side.Left);
                        }
                        catch (Exception e)
                        {
                            throw new BootDeviceWorkFlowItemException(Side.Left, BootDeviceWorkFlowItemErrorCode.CreateChannelException, e);
                        }
                        try
                        {
                            nernstChannel.Boot(Options.BootType);
                        }
                        catch (Exception e)
                        {
                            throw new BootDeviceWorkFlowItemException(Side.Left, BootDeviceWorkFlowItemErrorCode.BootDeviceException, e);
                        }
                    }
                }),
                Task.Run(() =>
                {
                    if (Options.Side == Side.Right || (Options.Side == Side.Both))
                    {

                        Channel nernstChannel;
                        try
                        {
                            nernstChannel = Channel.CreateChannel(FittingSession.CommunicationDevice, Side.Right);
                        }
                        catch (Exception e)
                        {
                            throw new BootDeviceWorkFlowItemException(Side.Right, BootDeviceWorkFlowItemErrorCode.CreateChannelException, e);
                        }
                        try
                        {
                            nernstChannel.Boot(Options.BootType);
                        }
                        catch (Exception e)
                        {
                            throw new BootDeviceWorkFlowItemException(Side.Right, BootDeviceWorkFlowItemErrorCode.BootDeviceException, e);
                        }
                    }

                }),
            }
            );
            RaiseProgressEvent(100, $"{infoString}, BootType={Options.BootType}");
        }

    }
}
