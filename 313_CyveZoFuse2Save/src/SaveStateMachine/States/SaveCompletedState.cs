/*
 * Ends the save flow: it defines no transitions, and on activation it requests termination of the
 * context before running the base activation.
 */
namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse3.Logging.Interfaces;

  public class SaveCompletedState : FuseState<ISaveContext>
  {
    #region constructor

    public SaveCompletedState(ISaveContext context, ICyveZoLogger logger)
      : base(context, logger)
    {
    }
    #endregion

    /// <summary>
    /// Null means there is no onward transition from this state.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions() => null;

    protected override async Task HandleStateActivation()
    {
      await base.Context.RequestTermination();
      await base.HandleStateActivation();
    }
  }
}
