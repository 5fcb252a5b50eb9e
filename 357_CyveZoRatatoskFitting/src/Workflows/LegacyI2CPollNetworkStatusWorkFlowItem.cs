/*
 * Polls the I2C network status on one online side until the device reports done or the retries run
 * out. The left node is preferred, and the method returns at once when neither side has an online
 * node.
 */
using System;
using System.Threading;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
   internal class LegacyI2CPollNetworkStatusWorkFlowItem : WorkFlowItem
   {
      private readonly I2CCommunicationDevice device;

      public LegacyI2CPollNetworkStatusWorkFlowItem(FittingSession session)
         : base(session)
      {
         device = FittingSession.CommunicationDevice as I2CCommunicationDevice;

         if (device == null)
            throw new ArgumentException("Must be an I2C based communication device");

         Protocols = Protocols.Legacy;
         ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
      }

      protected override void InnerExecute()
      {
         Side side;

         if (FittingSession.LeftNode != null && !FittingSession.LeftNode.IsOffline)
            side = Side.Left;
         else if (FittingSession.RightNode != null && !FittingSession.RightNode.IsOffline)
            side = Side.Right;
         else
            return;

         // There is an initial 30 ms pause, then up to 50 polls 10 ms apart, so roughly 530 ms of
         // sleep in the worst case plus the poll time.
         Thread.Sleep(30);

         int retryCount = 50;
         bool isDone = false;

         // Running out of retries is not an error; the method just logs and returns.
         while (!isDone && retryCount > 0)
         {
            retryCount--;
            isDone = device.PollNetworkStatus(side);

            Thread.Sleep(10);
         }
         FittingSession.LogTrace($"I2C polling network status is done on side {side}");
      }
   }
}
