/*
 * Abstract base for reconfiguration screens in the state-machine flow. It keeps the session
 * handler and takes the concerned side from the connected side. It also builds the lower
 * interaction area. Subclasses fill one per-side dictionary through
 * AddInteractionContentsForConcernedSide. When that dictionary holds exactly one key that
 * IsMonaural accepts, the side opposite ConcernedSide gets a vertical items view holding
 * GetDisplayContentForOtherSide's content. Exit requests termination of the flow before the base
 * exit runs.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels
{
    public abstract class ReconfigurationBaseViewModel : StateMachineBaseViewModel
    {
        /// <summary>
        /// Keys passed to GetString; the values are lookup keys, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string ToolTip = "7585";

            public const string Reconfiguration = "7817";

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
        /// Assigned only in the constructor; subclasses read it for session queries.
        /// </summary>
        protected IFittingAPISessionPropertiesHandler SessionHandler { get; private set; }

        protected ReconfigurationBaseViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout, ISideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory)
        {
            SessionHandler = sessionHandler;
        }

        protected override void SetConcernedSide()
        {
            // Subclasses may override this; here the concerned side is whatever side the session
            // reports as connected.
            ConcernedSide = SessionHandler.GetConnectedSide();
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Reconfiguration);
        }

        protected override async Task OnExit()
        {
            await Context.RequestTermination();
            await base.OnExit();
        }

        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            // The collection always holds exactly one dictionary, created fresh on each call.
            IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();

            IInteractionContentPerSide userInteractionContents = PresentationFactory.CreateInteractionContentsPerSide();
            AddInteractionContentsForConcernedSide(userInteractionContents);
            userIteractionContentsCollection.Add(userInteractionContents);

            // Only a dictionary with a single key qualifies. For example, a lone Right key that
            // IsMonaural accepts leads to a display for the side opposite ConcernedSide. A
            // dictionary with two keys skips this step.
            if (userIteractionContentsCollection.Count >= 1 && userIteractionContentsCollection[0].Count == 1)
            {
                if (userIteractionContentsCollection[0].Keys.Any(x => x.IsMonaural()))
                {
                    await AddNotConnectedSideDisplay(userIteractionContentsCollection[0]);
                }
            }

            return userIteractionContentsCollection;
        }

        private async Task AddNotConnectedSideDisplay(IDictionary<EarSide, CyveZo.Fuse3.Component.Interfaces.IObjectItemsViewModel> userInteractionContents)
        {
            // The opposite side comes from ConcernedSide, not from the key checked above, and
            // nothing is added unless IsMonaural accepts it.
            EarSide otherSide = ConcernedSide.ReturnOppositeSide();

            if (otherSide.IsMonaural())
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = CyveZo.Fuse3.Component.Interfaces.ItemOrientation.Vertical;
                itemsViewModel.AddContent(await GetDisplayContentForOtherSide(otherSide));
                userInteractionContents.Add(otherSide, itemsViewModel);
            }
        }

        /// <summary>
        /// Implemented by each screen to add its own content; called on the fresh dictionary each
        /// time the collection is built.
        /// </summary>
        protected abstract void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide);
    }
}
