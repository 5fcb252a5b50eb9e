/*
 * Decides which detected I2C node becomes the session's left node and which the right. When
 * fitting mode is enabled, it then hands each side's partner address to the I2C device. A node
 * detected on the opposite side is cloned and relabelled when the other side has no instrument.
 * Nodes are replaced only on sides that are not already connected, and candidates left unassigned
 * are disposed at the end. Progress is reported as currentOperation over totalOperations: the
 * total grows with each assigned side and the current count with each FixAddresses call that
 * reaches the device. The constructor rejects any device that is not an I2CCommunicationDevice.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
   internal class LegacyI2CAssignSidesWorkFlowItem : WorkFlowItem
   {
      private readonly I2CCommunicationDevice device;
      /// <summary>
      /// Both counters start at 2 and are not reset between executions.
      /// </summary>
      private int currentOperation = 2; // first side & stop discovery
      private int totalOperations = 2; // min 2 --> first side (Left or Right) and stopping discovery before exits

      public LegacyI2CAssignSidesWorkFlowItem(FittingSession session)
         : base(session)
      {
         device = session.CommunicationDevice as I2CCommunicationDevice;

         if (device == null)
            throw new ArgumentException("Must be an I2C communication device");

         Protocols = Protocols.Legacy;
         ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
      }

      protected override void InnerExecute()
      {
         bool shouldAssignLeft = false;
         bool shouldAssignRight = false;

         if (FittingSession.LeftNode == null && FittingSession.RightNode == null)
         {
            throw new ProductException("No fitting network nodes have been detected/defined.");
         }

         ReportProgress("Assigning sides and doing Proximity2 pairing.");

         // When the side already has an instrument, a clone of its node is used; otherwise the
         // session's own node is used. The clone gets the original's connection state.
         FittingNetworkNode assignedLeftNode = FittingSession.LeftNode == null ? null : FittingSession.LeftInstrument != null ? FittingSession.LeftNode.Clone() : FittingSession.LeftNode;
         if (assignedLeftNode != null) assignedLeftNode.IsConnected = FittingSession.LeftNode.IsConnected;

         FittingNetworkNode assignedRightNode = FittingSession.RightNode == null ? null : FittingSession.RightInstrument != null ? FittingSession.RightNode.Clone() : FittingSession.RightNode;
         if (assignedRightNode != null) assignedRightNode.IsConnected = FittingSession.RightNode.IsConnected;

         // Example: a left node whose DetectedSide is Right, with no right instrument, is cloned
         // into assignedRightNode with Side and DetectedSide both set to Right.
         if (FittingSession.LeftNode != null && FittingSession.LeftNode.DetectedSide != Side.Left && FittingSession.RightInstrument == null)
         {
            assignedRightNode = FittingSession.LeftNode.Clone();
            ReflectionHelper.SetProperty(assignedRightNode, nameof(assignedRightNode.Side), Side.Right);
            ReflectionHelper.SetProperty(assignedRightNode, nameof(assignedRightNode.DetectedSide), Side.Right);
         }

         if (FittingSession.RightNode != null && FittingSession.RightNode.DetectedSide != Side.Right && FittingSession.LeftInstrument == null)
         {
            assignedLeftNode = FittingSession.RightNode.Clone();
            ReflectionHelper.SetProperty(assignedLeftNode, nameof(assignedLeftNode.Side), Side.Left);
            ReflectionHelper.SetProperty(assignedLeftNode, nameof(assignedLeftNode.DetectedSide), Side.Left);
         }

         // A connected side keeps its current node, and its candidate is disposed at the end of
         // InnerExecute.
         if (assignedLeftNode != null && !FittingSession.IsLeftConnected)
         {
            FittingSession.LeftNode = assignedLeftNode;
            FittingSession.LeftNode.Side = Side.Left;

            totalOperations++;
            shouldAssignLeft = true;
         }

         if (assignedRightNode != null && !FittingSession.IsRightConnected)
         {
            FittingSession.RightNode = assignedRightNode;
            FittingSession.RightNode.Side = Side.Right;

            totalOperations++;
            shouldAssignRight = true;
         }

         if (FittingSession.Options.ShouldEnableFittingMode)
         {
            // Each side is called with the other as its partner; when either node is missing, both
            // calls return without effect.
            FixAddresses(FittingSession.LeftNode, FittingSession.RightNode, Side.Left);

            FixAddresses(FittingSession.RightNode, FittingSession.LeftNode, Side.Right);
         }

         // Dispose the unused node
         if (!shouldAssignLeft)
         {
            assignedLeftNode?.Dispose();
         }

         if (!shouldAssignRight)
         {
            assignedRightNode?.Dispose();
         }
      }

      [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
      [SuppressMessage("ReSharper", "ConstantConditionalAccessQualifier")]
      private void FixAddresses(FittingNetworkNode ownNode, FittingNetworkNode otherNode, Side side)
      {
         // An offline node or a missing partner returns before the device call and before
         // currentOperation is raised.
         if (ownNode == null || otherNode == null || ownNode.IsOffline)
            return;

         // The partner's address is copied only when the two are not already proximity-matching;
         // the device receives ownNode.OtherAddress in both cases.
         if (!ownNode.IsProximityMatching(otherNode))
         {
            ownNode.OtherAddress = otherNode.Address.Clone();
         }

         device.ConnectOtherAddress(side, ownNode.OtherAddress);

         currentOperation++;

         ReportProgress($"Starting network on {side} side");
      }

      private void ReportProgress(string message)
      {
         // The first report runs before the total grows, so it shows 2 of 2, which is 100.
         // Example: with both sides assigned the total becomes 4; FixAddresses then reports 3 of 4
         // (75) and 4 of 4 (100). Math.Min keeps the value at 100 if current exceeds total.
         var percent = Math.Min((currentOperation * 100) / totalOperations, 100);
         RaiseProgressEvent(percent, message);

         FittingSession.LogTrace(message);
      }
   }
}
