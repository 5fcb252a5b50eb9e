/*
 * Stops the program on the right instrument and then the left, using the base-class
 * StopProgramOnSide.
 */
namespace CyveZo.Ratatosk.Fitting.Workflows
{
   internal class LegacyStopProgramWorkFlowItem : StopProgramWorkFlowItem
   {
      public LegacyStopProgramWorkFlowItem(FittingSession session)
         : base(session)
      {
         Protocols = Protocols.Legacy;
      }

      protected override void InnerExecute()
      {
         StopProgramOnSide(FittingSession.RightInstrument, Side.Right);
         StopProgramOnSide(FittingSession.LeftInstrument, Side.Left);
      }
   }
}
