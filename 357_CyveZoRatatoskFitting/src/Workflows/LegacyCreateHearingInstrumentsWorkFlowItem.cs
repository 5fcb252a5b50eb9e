/*
 * Creates or refreshes the hearing instrument objects for each side's detected node, then connects
 * them and marks the nodes connected, handling the left side before the right. When
 * Options.ShouldCreateHi is set, a side that is already connected only has its pairing info
 * refreshed, while an unconnected side with a node gets an instrument in Monitor mode. The
 * existing instrument is reused if there is one. In the second phase, every side with a node is
 * passed to Connect unless it is already connected. The node is then flagged connected and its
 * connection-finalized event is raised, whether or not Connect actually talked to the device.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
   internal class LegacyCreateHearingInstrumentsWorkFlowItem : ConnectWorkFlowItem
   {
      public LegacyCreateHearingInstrumentsWorkFlowItem(FittingSession session)
            : base(session)
      {
         Protocols = Protocols.Legacy;
         ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
      }

      protected override void InnerExecute()
      {
         // Without this option no instruments are created, but the connect phase below still runs
         // with whatever instruments the session already holds.
         if (Options.ShouldCreateHi)
         {
            if (FittingSession.IsLeftConnected)
            {
               UpdateHIPairingInfo(FittingSession.LeftInstrument, FittingSession.LeftNode);
            }
            else if (FittingSession.LeftNode != null)
            {
               // The current instrument is passed in so that an existing one is kept and only
               // switched to Monitor mode, not replaced.
               FittingSession.LeftInstrument = CreateHearingInstrument(FittingSession.LeftNode, Side.Left, FittingSession.LeftInstrument);
            }

            if (FittingSession.IsRightConnected)
            {
               UpdateHIPairingInfo(FittingSession.RightInstrument, FittingSession.RightNode);
            }
            else if (FittingSession.RightNode != null)
            {
               FittingSession.RightInstrument = CreateHearingInstrument(FittingSession.RightNode, Side.Right, FittingSession.RightInstrument);
            }
         }

         if (FittingSession.LeftNode!=null)
         {
            if (!FittingSession.IsLeftConnected)
               Connect(FittingSession.LeftNode, Side.Left, FittingSession.LeftInstrument);

            // This runs even when Connect returned early, for an offline node or a null
            // instrument, so the node counts as connected in every case.
            FittingSession.LeftNode.IsConnected = true;
            FittingSession.LeftNode.RaiseNodeConnectionFinalized();
         }

         if (FittingSession.RightNode != null)
         {
            if (!FittingSession.IsRightConnected)
               Connect(FittingSession.RightNode, Side.Right, FittingSession.RightInstrument);

            FittingSession.RightNode.IsConnected = true;
            FittingSession.RightNode.RaiseNodeConnectionFinalized();
         }
      }

      private HearingInstrument CreateHearingInstrument(FittingNetworkNode node, Side side, HearingInstrument hi)
      {
         if (node == null)
         {
            return null;
         }

         // Only a newly created instrument raises the progress event; in both cases the result
         // leaves here in Monitor mode.
         if (hi==null)
         {
            hi = CreateInstrument(node);
            RaiseProgressEvent("Created connected {0} hearing instrument.", side);
         }

         hi.Mode = HearingInstrumentMode.Monitor;

         return hi;
      }

      private void Connect(FittingNetworkNode node, Side side, HearingInstrument hi)
      {
         if (node == null)
         {
            return;
         }

         // An offline node gets no channel; its instrument is just shown as connected in Monitor
         // mode.
         if (node.IsOffline)
         {
            if (hi != null)
            {
               hi.Mode = HearingInstrumentMode.Monitor;
               hi.IsConnected = true;
            }

            return;
         }

         // With a null instrument an online node is left untouched, yet the caller still marks it
         // connected.
         if (hi != null)
         {
            // Programs are read only when loading the fitting block to RAM and reading programs
            // are both enabled.
            bool shouldReadPrograms = Options.ShouldLoadFittingBlockToRam && Options.ShouldReadPrograms;

            using Channel channel = Channel.CreateChannel(FittingSession.CommunicationDevice, side);
            // When fitting mode is disabled, hi.Connect is skipped and the node keeps its mode,
            // but the instrument is still set Online and connected below.
            if (FittingSession.Options.ShouldEnableFittingMode)
            {
               var connectionOptions = new HearingInstrumentConnectionOptions
               {
                  CreateProgramsMissing = Options.ShouldCreatePrograms,
                  ReadPrograms = shouldReadPrograms,
                  ReadOsPreset = Options.ShouldReadOsPreset
               };
               hi.Connect(channel, connectionOptions);
               node.Mode = FittingNetworkNodeMode.Fitting;
            }

            RaiseProgressEvent($"Created and connected {side} hearing instrument.");
            FittingSession.LogTrace($"HI is connected for side: {side}, with the option 'ShouldCreatePrograms={Options.ShouldCreatePrograms}' and option 'ShouldReadPrograms={shouldReadPrograms}'");
            // This runs while the channel is still open, since the using declaration disposes it
            // only at the end of this block.
            UpdateHIPairingInfo(hi, node);
            hi.Mode = HearingInstrumentMode.Online;
            hi.IsConnected = true;
         }
      }
   }
}
