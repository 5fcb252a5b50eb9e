/*
 * Boots each side that has a node and is not yet connected to DspRunning, right before left, over
 * a channel created for that side. A failure on one side is collected rather than thrown, so the
 * other side is still attempted. All failures are then raised together in one AggregateException.
 * Channel-creation failures and boot failures are wrapped with different
 * BootDeviceWorkFlowItemErrorCode values. After a boot failure, the HI's running mode is probed
 * and, if found, written to the session's node before the exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
   /// <inheritdoc />
   /// <summary>
   /// Customize booting the HIs to be host connected without preserving settings
   /// </summary>
   internal class LegacyI2CBootHostConnectedWorkFlowItem : WorkFlowItem
   {
      public LegacyI2CBootHostConnectedWorkFlowItem(FittingSession session) : base(session)
      {
      }

      protected override void InnerExecute()
      {
         // Boot to Host Connected; try to get as far as possible before throwing exceptions.
         List<Exception> exceptions = new List<Exception>();

         if (FittingSession.RightNode != null && !FittingSession.IsRightConnected)
         {
            exceptions.AddRange(BootSideCollectException(Side.Right));
         }

         if (FittingSession.LeftNode != null && !FittingSession.IsLeftConnected)
         {
            exceptions.AddRange(BootSideCollectException(Side.Left));
         }

         if (exceptions.Any())
         {
            throw new AggregateException("Legacy I2C connect error", exceptions);
         }
      }

      private IEnumerable<Exception> BootSideCollectException(Side side)
      {
         try
         {
            BootSide(side);
            // An empty result means success, so AddRange adds nothing.
            return Array.Empty<Exception>();
         }
         catch (Exception e)
         {
            return new[] { e };
         }
      }

      private void BootSide(Side side)
      {
         Channel channel;
         try
         {
            channel = Channel.CreateChannel(FittingSession.CommunicationDevice, side);
         }
         catch (Exception e)
         {
            throw new BootDeviceWorkFlowItemException(side, BootDeviceWorkFlowItemErrorCode.CreateChannelException, e);
         }

         try
         {
            channel.Boot(BootType.DspRunning);
         }
         catch (Exception e)
         {
            FittingSession.LogWarn(e, $"BootSide exception. Detecting device mode for side {side}");
            var node = FittingSession.GetFittingNetworkNode(side);
            // The mode is read over the same channel whose boot failed; if nothing is detected,
            // the node keeps its previous mode.
            var mode = ModeHelpers.TryDetectHIRunningMode(channel);
            if (mode.HasValue)
            {
               node.Mode = mode.Value;
            }

            throw new BootDeviceWorkFlowItemException(side, BootDeviceWorkFlowItemErrorCode.BootDeviceException, e);
         }

         FittingSession.LogTrace($"Side {side} is booted to be {BootType.DspRunning}");
      }
   }
}
