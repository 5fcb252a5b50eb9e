/*
 * Synchronizes the two sides, then starts the program on the right instrument and then the left,
 * using the base-class helpers.
 */
namespace CyveZo.Ratatosk.Fitting.Workflows
{
   internal class LegacyStartProgramWorkFlowItem : StartProgramWorkItem
   {
      public LegacyStartProgramWorkFlowItem(FittingSession session) : base(session)
      {
         Protocols = Protocols.Legacy;
      }

      protected override void InnerExecute()
      {
         SideToSideSynchronization();
         StartProgramOnSide(FittingSession.RightInstrument, Side.Right);
         StartProgramOnSide(FittingSession.LeftInstrument, Side.Left);
      }
   }
}
