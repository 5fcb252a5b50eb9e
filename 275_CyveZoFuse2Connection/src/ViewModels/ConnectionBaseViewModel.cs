/*
 * Shared behaviour for connection-workflow screens built on the state-machine base view model.
 * Each subclass names the context parameter that holds its concerned side and adds the content for
 * that side. CreateUserIteractionContentsCollection wraps that content in a single per-side
 * collection and, when only one ear is shown, adds display content for the opposite ear. Continue
 * and Back both log and set IsBusy; Back is reported to the workflow context as a "Back"
 * parameter. Exit is blocked while a fitting session is running and a technology level upgrade
 * side was passed in.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{

    public abstract class ConnectionBaseViewModel : StateMachineBaseViewModel
    {
        /// <summary>
        /// Queried only by IsPPChangedInConnectionFromFittingPage, to tell whether a fitting
        /// session is active.
        /// </summary>
        private readonly ISystemStateService _SystemStateService;
        /// <summary>
        /// Stays EarSide.None unless the TechnologyLevelUpgradeSide parameter is present, and None
        /// keeps exit allowed.
        /// </summary>
        private EarSide _TechnologyLevelUpgradeSide;
        /// <summary>
        /// String ids resolved through GetString; only Connection is used here, as the header
        /// title.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Connection = "7814";
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string RightEar = "2913";
            public const string LeftEar = "2914";
            public const string Continue = "4135";
            public const string Back = "7617";
            public const string Exit = "2937";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string NotSupported = "7650";
        }

        /// <summary>
        /// Each screen adds its items for ConcernedSide here, and the number and sides of the keys
        /// it adds decide whether the opposite ear gets display content.
        /// </summary>
        protected abstract Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide);

        protected ConnectionBaseViewModel(IStringServiceManager stringService,
                                          ICyveZoDialogService cyvezoDialogService,
                                          IStateMachineScreenLayout screenLayout,
                                          ISideContentProvider sideContentProvider,
                                          IStatemachinePresentationFactory presentationFactory,
                                          ISystemStateService systemStateService)
        : base(stringService,
               cyvezoDialogService,
               screenLayout,
               sideContentProvider,
               presentationFactory)
        {
            _SystemStateService = systemStateService;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Connection);
        }

        protected override Task OnContinue()
        {
            CyveZoLogger.Instance.Log($"Workflow:: Continue clicked on {GetType().Name}", XPlatform.Logging.Interfaces.Category.Info);
            IsBusy = true;
            return base.OnContinue();
        }

        protected override bool CanExit()
        {
            // Exit needs the base to allow it and must not be blocked by a pending technology
            // level upgrade inside a fitting session.
            return base.CanExit() && !IsPPChangedInConnectionFromFittingPage();
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // Read after the base initialization has run; a missing parameter gives null through
            // ?. and falls back to EarSide.None.
            _TechnologyLevelUpgradeSide = Context.Parameters["TechnologyLevelUpgradeSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        }

        protected override Task OnExit()
        {
            CyveZoLogger.Instance.Log($"Workflow:: Back clicked on {GetType().Name}", XPlatform.Logging.Interfaces.Category.Info);
            IsBusy = true;
            // Back is signalled as a parameter through RaiseActionPerformed; the base exit is not
            // called here.
            ParameterCollection parameters = new ParameterCollection();
            parameters.Add("Back", true);
            return Context.RaiseActionPerformed(parameters);
        }

        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();
            IInteractionContentPerSide mainContentsPerSide = PresentationFactory.CreateInteractionContentsPerSide();

            await AddInteractionContentsForConcernedSide(mainContentsPerSide);

            userIteractionContentsCollection.Add(mainContentsPerSide);

            if(userIteractionContentsCollection.Count >= 1)
            {
                // Two cases qualify: one entry keyed by a single ear, or two entries where one key
                // is the no-ears value. Example: a subclass that adds only ConcernedSide = Left
                // gives Count 1 with a monaural key, so the opposite column is filled; two
                // single-ear entries, or three entries, never qualify.
                if(userIteractionContentsCollection[0].Count == 1 && userIteractionContentsCollection[0].Keys.Any(x => x.IsMonaural()) 
                    || userIteractionContentsCollection[0].Count == 2 && userIteractionContentsCollection[0].Keys.Any(x => x.IsNoEars()))
                {
                    await AddDisplayContentForOtherSide(userIteractionContentsCollection[0]);
                }
            }

            return userIteractionContentsCollection;
        }

        protected override void SetConcernedSide()
        {
            string key = GetConcernedSideParameter();
            // The key comes from the subclass, e.g. SatisfyEnabledSide; the ! assumes the
            // parameter is present in the context.
            this.ConcernedSide = Context.Parameters[key]!.GetValueAs<EarSide>();
        }


        private async Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            EarSide otherSide = ConcernedSide.ReturnOppositeSide();

            // Nothing is added unless the side opposite ConcernedSide is a single ear; the new
            // column holds the display content the base provides for that side, stacked
            // vertically.
            if (otherSide.IsMonaural())
            {
                IObjectItemsViewModel otherSideItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();

                otherSideItemsViewModel.Orientation = ItemOrientation.Vertical;
                otherSideItemsViewModel.AddContent(await GetDisplayContentForOtherSide(otherSide));

                interactionContentsPerSide.Add(otherSide, otherSideItemsViewModel);
            }
        }

        private bool IsPPChangedInConnectionFromFittingPage()
        {
            // True only while a fitting session is active and an upgrade side other than None was
            // passed in.
            return _SystemStateService.IsInFittingSession && _TechnologyLevelUpgradeSide != EarSide.None;
        }
    }

}
