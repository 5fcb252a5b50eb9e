/*
 * Abstract base for the HITest state machine screens, which ties each screen to the shared region
 * context. On initialization it registers the screen's cleanup for the main view's Exit and
 * enables the navigation item that the subclass names. It disables that item again on navigating
 * away. It reads ConnectedSide and SimulatedSide from the context parameters and uses
 * ConnectedSide as the concerned side. It builds lower content through the subclass hook, and in a
 * monaural case it adds display content for the opposite ear. It fills the upper left and right
 * instrument panels concurrently. Continue raises the context action before the base continuation,
 * and Cancel requests termination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.HITest.ViewModels
{
    public abstract class HITestBaseViewModel : StateMachineBaseViewModel, IRegionContextAware<IHITestRegionContext>
    {
        #region Protected members

        /// <summary>
        /// Taken from the "ConnectedSide" parameter, or EarSide.None if that parameter is absent.
        /// </summary>
        protected EarSide ConnectedSide;


        /// <summary>
        /// Taken from the "SimulatedSide" parameter, or EarSide.None if that parameter is absent.
        /// </summary>
        protected EarSide SimulatedSide;
        #endregion

        #region Abstract members

        /// <summary>
        /// An empty or null ID makes InitializeAsync skip enabling, but OnNavigatedFrom still
        /// passes it to the disable callback.
        /// </summary>
        protected abstract string GetNavigationItemID();

        /// <summary>
        /// Subclasses add their lower content to the given per-side container. How many entries
        /// they add, and with which keys, decides whether the other-side content is appended.
        /// </summary>
        protected abstract void AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide);
        #endregion

        #region Public members

        public override bool IncludeHeader => false;

        public IHITestRegionContext RegionContext { get; set; }

        #endregion

        #region Constructor

        protected HITestBaseViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, ISideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, bool showProductInformation = true) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// RegionContext must already be injected. Assigning CleanupAction replaces the previous
        /// screen's delegate, so the main view's Exit always cleans up the screen that initialized
        /// most recently.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            RegionContext.CleanupAction = OnCleanupAction;
            var navigationItemId = GetNavigationItemID();
            if (!string.IsNullOrEmpty(navigationItemId))
            {
                RegionContext.SetNavigationItemEnabled?.Invoke(navigationItemId, true);
            }
        }
        /// <summary>
        /// Null-safe on RegionContext, unlike InitializeAsync. It disables the navigation item this
        /// screen enabled and does not call the base method.
        /// </summary>
        public override void OnNavigatedFrom(Prism.Regions.NavigationContext navigationContext)
        {
            RegionContext?.SetNavigationItemEnabled?.Invoke(GetNavigationItemID(), false);
        }

        protected override Task InitializeParametersAsync()
        {
            // The Has checks mean a missing parameter yields EarSide.None instead of a failed
            // lookup.
            ConnectedSide = Context.Parameters.Has("ConnectedSide") ? Context.Parameters["ConnectedSide"].GetValueAs<EarSide>() : EarSide.None;
            SimulatedSide = Context.Parameters.Has("SimulatedSide") ? Context.Parameters["SimulatedSide"].GetValueAs<EarSide>() : EarSide.None;

            return base.InitializeParametersAsync();
        }

        /// <summary>
        /// The default does nothing. Overrides run when the main view's Exit invokes the registered
        /// cleanup.
        /// </summary>
        protected virtual Task OnCleanup()
        {
            return Task.CompletedTask;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return null;
        }

        /// <summary>
        /// The parameter name that SetConcernedSide reads, so ConcernedSide matches ConnectedSide.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "ConnectedSide";
        }

        /// <summary>
        /// One per-side container is built. Example: if the subclass adds a single entry keyed
        /// Left, which is monaural, the opposite side Right gets display content as well. With zero
        /// or several entries, or a non-monaural single key, nothing is added.
        /// </summary>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();

            // Main lower content
            IInteractionContentPerSide mainIteractionContentPerSide = PresentationFactory.CreateInteractionContentsPerSide();
            AddInteractionContentsForConcernedSide(mainIteractionContentPerSide);
            userIteractionContentsCollection.Add(mainIteractionContentPerSide);

            if (userIteractionContentsCollection.Count >= 1 && userIteractionContentsCollection[0].Count == 1)
            {
                // on monaural session add side information for the not bein simulated side
                if (userIteractionContentsCollection[0].Keys.Any(x => x.IsMonaural()))
                {
                    await AddDisplayContentForOtherSide(userIteractionContentsCollection[0]);
                }
            }

            return userIteractionContentsCollection;
        }
        
        /// <summary>
        /// Starts the left and right panels together and completes when both finish. A fault in
        /// either one faults the returned task.
        /// </summary>
        protected virtual Task InitializeTestDeviceUpperContents()
        {
            Task[] tasks =
            {
                SideContentProvider.InitializeAsync(EarSide.Left, GetString(BaseRuntimeStrings.LeftInstrument), LeftProductInformation, GetString(BaseRuntimeStrings.SerialNumber), GetString(BaseRuntimeStrings.FirmwareVersion)),
                SideContentProvider.InitializeAsync(EarSide.Right, GetString(BaseRuntimeStrings.RightInstrument), RightProductInformation, GetString(BaseRuntimeStrings.SerialNumber), GetString(BaseRuntimeStrings.FirmwareVersion)),
            };

            return Task.WhenAll(tasks);
        }

        protected override async Task InitializeUpperSideContentsAsync()
        {
            await InitializeTestDeviceUpperContents();

            // Only an IStateMachineScreenLayout has sections to adjust. Each section is set to not
            // centre vertically.
            if (ScreenLayout is IStateMachineScreenLayout stateMachineScreenLayout)
            {
                foreach (SectionItem s in stateMachineScreenLayout.UpperContentLayout.Sections)
                {
                    s.IsVerticallyCentered = false;
                }
            }
        }

        virtual protected bool CanCancel()
        {
            return true;
        }

        /// <summary>
        /// By default the whole context is terminated. Subclasses can override this.
        /// </summary>
        protected virtual Task OnCancel()
        {
            return Context.RequestTermination();
        }

        /// <summary>
        /// The context action is awaited before the base continuation runs.
        /// </summary>
        protected override async Task OnContinue()
        {
            await Context.RaiseActionPerformed(null);
            await base.OnContinue();
        }

        /// <summary>
        /// Unlike InitializeParametersAsync, this reads the parameter without a Has check, so the
        /// ConnectedSide parameter must be present.
        /// </summary>
        protected override void SetConcernedSide()
        {
            var parameterName = GetConcernedSideParameter();
            ConcernedSide = Context.Parameters[parameterName].GetValueAs<EarSide>();
        }

        /// <summary>
        /// An empty list, so these screens show no secondary items.
        /// </summary>
        protected override IList<IBindableUIElementViewModel> GeSecondaryItems()
        {
            return new List<IBindableUIElementViewModel>();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// The stored delegate forwards to the virtual OnCleanup, so the subclass's override is the
        /// one that runs.
        /// </summary>
        private Task OnCleanupAction()
        {
            return OnCleanup();
        }

        /// <summary>
        /// Example: ConcernedSide Left gives Right, which is added with its display content in a
        /// left-to-right container. A non-monaural opposite side is skipped.
        /// </summary>
        async private Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            var otherSide = ConcernedSide.ReturnOppositeSide();
            if (otherSide.IsMonaural())
            {
                IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.LeftRight;

                itemsViewModel.AddContent(await GetDisplayContentForOtherSide(otherSide));
                interactionContentsPerSide.Add(otherSide, itemsViewModel);
            }
        }
        #endregion

        #region Sub classes

        /// <summary>
        /// Shared string service keys for the upper instrument panels, available to subclasses.
        /// </summary>
        protected static class BaseRuntimeStrings
        {
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string SerialNumber = "3764";
            public const string FirmwareVersion = "8229";
            public const string CROS = "10974";
        }
        #endregion
    }
}
