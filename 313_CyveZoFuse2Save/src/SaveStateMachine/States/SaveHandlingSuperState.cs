/*
 * Drives the save itself once the remote service checks are done: on activation it runs base
 * activation and then performs the current active transition. Four numbered transitions lead to
 * auto relate, the save, sending RFT settings and save completion. Transitions 2 and 4 are
 * unconditional, 1 depends on program counts and the AutorelateSaveOption preference, and 3 on
 * whether a RemoteFinetuningId parameter exists.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Save.Common;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  public class SaveHandlingSuperState : FuseState<ISaveContext>
  {
    private const string Yes = "Yes";
    private const string Prompt = "Prompt";

    private IPreferenceService _PreferenceService;
    private IFittingAPISessionPropertiesHandler _SessionHandler;

    public SaveHandlingSuperState(
      ISaveContext context,
      ICyveZoLogger logger,
      IPreferenceService preferenceService,
      IFittingAPISessionPropertiesHandler sessionHandler)
      : base(context, logger)
    {
      this._PreferenceService = preferenceService;
      this._SessionHandler = sessionHandler;
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
      SortedSet<Transition> transitions = new SortedSet<Transition>();
      transitions.Add(new Transition(1)
      {
        Condition = new Func<bool>(this.ShouldPerformAutoRelate),
        State = typeof (AutoRelateState),
        TrailLog = "Perform auto relate"
      });
      transitions.Add(new Transition(2)
      {
        Condition = Transition.Always,
        State = typeof (PerformSaveState),
        TrailLog = "Save"
      });
      transitions.Add(new Transition(3)
      {
        Condition = new Func<bool>(this.ShouldSendRFTPackage),
        State = typeof (SendRFTSettingsState),
        TrailLog = "Send RFT settings"
      });
      transitions.Add(new Transition(4)
      {
        Condition = Transition.Always,
        State = typeof (SaveCompletedState),
        TrailLog = "Save completed"
      });
      return transitions;
    }

    protected override async Task HandleStateActivation()
    {
      await base.HandleStateActivation().ConfigureAwait(false);
      await base.PerformCurrentActiveTransition().ConfigureAwait(false);
    }

    /// <summary>
    /// Auto relate is needed when either ear's active product allows more than one program, where a
    /// missing product, store or count counts as 0. Example: right max 1 and left max 4 with
    /// preference Prompt gives true, while any other preference value or null gives false.
    /// </summary>
    private bool ShouldPerformAutoRelate()
    {
      bool autoRelateRequired = false;
      if (((int?) this._SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore?.MaxProgramCount ?? 0) > 1)
        autoRelateRequired = true;
      if (((int?) this._SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore?.MaxProgramCount ?? 0) > 1)
        autoRelateRequired = true;
      string preferenceValue = this._PreferenceService.GetValue<string>("AutorelateSaveOption");
      // The preference must equal Yes or Prompt exactly, because Contains uses default,
      // case-sensitive string equality.
      string[] source = new string[2]{ Yes, Prompt };
      return autoRelateRequired && source.Contains(preferenceValue);
    }

    /// <summary>
    /// Only the presence of the parameter matters, not its value.
    /// </summary>
    private bool ShouldSendRFTPackage()
    {
      return this.Context.Parameters.Has(SaveParameter.RemoteFinetuningId);
    }
  }
}
