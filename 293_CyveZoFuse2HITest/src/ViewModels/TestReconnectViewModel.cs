/*
 * Builds a device test screen that shows an error-state status panel for each concerned ear side,
 * each listing that side's test-program preferences, along with a shared reconnect message and
 * Cancel and Reconnect footer buttons. The constructor fills the telecoil id map. InitializeAsync
 * runs the base setup and then the footer. The per-side panels come from the
 * AddInteractionContentsForConcernedSide override and are cached in two fields, so later status
 * changes can rewrite their title and thumbnail. Pressing Reconnect locks the screen, marks the
 * panels as waiting, awaits the device handler's reconnect, unlocks, and reports the action as
 * performed only on a Connected status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.HITest.ViewModels
{
   public class TestReconnectViewModel : HITestBaseViewModel, ITestReconnectViewModel
   {
      private readonly ICyveZoWindow _CyvezoWindow;
      private readonly IFittingAPITestDeviceHandler _TestDeviceHandler;
      private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
      private readonly IPreferenceService _PreferenceService;
      private readonly IBindableFactory _BindableFactory;
      /// <summary>
      /// Cached per-side panels, null until built for that side; SetContentProgress writes through
      /// them, so a side must have its panel before its status is set.
      /// </summary>
      private ILayoutContentViewModel<IObjectItemsViewModel> _LeftContentProgress;
      private ILayoutContentViewModel<IObjectItemsViewModel> _RightContentProgress;
      /// <summary>
      /// Maps each telecoil value id to the same id without its leading "T"; its keys must stay in
      /// step with the set checked in IsTelecoilNeeded.
      /// </summary>
      private Dictionary<string, string> _TelecoilPreferenceIdsMap;
      protected IDictionary<EarSide, IProduct> SessionProducts { get; private set; }

      public TestReconnectViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
         IStateMachineScreenLayout screenLayout,
         IInstrumentSideContentProvider sideContentProvider,
         IFittingAPISessionPropertiesHandler sessionHandler,
         IFittingAPITestDeviceHandler testDeviceHandler,
         IStatemachinePresentationFactory presentationFactory,
         IPreferenceService preferenceService,
         IBindableFactory bindableFactory,
         ICyveZoWindow cyvezoWindow)
         : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, true)
      {
         _SessionHandler = sessionHandler;
         _TestDeviceHandler = testDeviceHandler;
         _PreferenceService = preferenceService;
         _BindableFactory = bindableFactory;
         _CyvezoWindow = cyvezoWindow;
         // The map is built here so it exists before any test-program row is created.
         CreateTelecoildPreferenceIdMap();
      }

      /// <summary>
      /// Resource ids resolved through GetString; the same values also appear as literals further
      /// down, so changing a constant here does not change those uses.
      /// </summary>
      private static class RuntimeStrings
      {
         public const string Back = "7617";
         public const string Cancel = "8305";
         public const string ReconnectDevices = "8292";
         public const string TestSettingsReconnectMessage = "8293";
         public const string InstrumentDisconnected = "8294";
         public const string Reconnecting = "8402";
      }

      public override async Task InitializeAsync()
      {
         await base.InitializeAsync();
         // The footer is built after the base setup, and DisableAllControls and EnableAllControls
         // look its buttons up by id, so this must run before any reconnect.
         SetUpFooter();
      }

      protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
      {
         // Appends one extra entry to the base collection, keyed to both sides, holding the shared
         // reconnect message.
         IList<IInteractionContentPerSide> contentCollection = await base.CreateUserIteractionContentsCollection();

         IInteractionContentPerSide interactionContentsPerSide = PresentationFactory.CreateInteractionContentsPerSide();
         AddInteractionContents(interactionContentsPerSide);
         contentCollection.Add(interactionContentsPerSide);
         return contentCollection;
      }

      protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
      {
         // Right is added before left, and a side absent from ConcernedSide gets no panel, so its
         // cached field stays null.
         if (ConcernedSide.ContainsSide(EarSide.Right))
            AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);

         if (ConcernedSide.ContainsSide(EarSide.Left))
            AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
      }

      protected override string GetNavigationItemID()
      {
         return "HITestTestDevice";
      }

      private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
      {
         var interactionContent = PresentationFactory.CreateObjectItemsViewModel();
         interactionContent.Orientation = ItemOrientation.Horizontal;

         var layoutContentViewModel = GetDeviceInformationContentForDisplay(side);

         interactionContent.AddContent(layoutContentViewModel);

         interactionContentsPerSide.Add(side, interactionContent);
      }

      private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> GetDeviceInformationContentForDisplay(EarSide side)
      {
         // The panel is created and cached first because SetContentProgress, called next, writes
         // through the cached field. The initial title id "8294" equals
         // RuntimeStrings.InstrumentDisconnected and comes with the Error state.
         var sideContent = CreateAndCacheContentViewModel(side);

         var Content = PresentationFactory.CreateBindableContentControlViewModel(sideContent, true);

         SetContentProgress(side, "8294", ProgressStates.Error);

         var innerItemGroup = PresentationFactory.CreateObjectItemsViewModel();
         innerItemGroup.Orientation = ItemOrientation.Vertical;

         var testPrograms = GetTestPrograms(side);

         AddTestProgramsForSide(side, testPrograms, innerItemGroup);

         // The vertical list of test-program rows becomes the panel's body, and the caller
         // receives the bindable wrapper rather than the panel itself.
         sideContent.Content = innerItemGroup;

         return Content;
      }

      private ILayoutContentViewModel<IObjectItemsViewModel> CreateAndCacheContentViewModel(EarSide side)
      {
         var sideContent = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.ImportantInformation);
         if (side.ContainsSide(EarSide.Left))
            _LeftContentProgress = sideContent;

         if (side.ContainsSide(EarSide.Right))
            _RightContentProgress = sideContent;

         return sideContent;
      }

      private void AddTestProgramsForSide(EarSide side, IEnumerable<Preference> testPrograms, IObjectItemsViewModel viewModel)
      {
         // A null result leaves the panel body as an empty list instead of failing.
         if (testPrograms != null)
         {
            foreach (var testProgram in testPrograms)
            {
               var item = GetTestProgramItem(testProgram, side);
               viewModel.AddContent(item);
            }
         }
      }

      /// <summary>
      /// Each row holds three texts that wrap left to right: the preference label, a colon
      /// separator and the displayed value name.
      /// </summary>
      private IObjectItemsViewModel GetTestProgramItem(Preference testProgram, EarSide side)
      {
         var subItemGroup = PresentationFactory.CreateObjectItemsViewModel();
         subItemGroup.Orientation = ItemOrientation.WrapLeftToRight;

         var textViewModel1 = PresentationFactory.CreateTextViewModel(LayoutTypes.ImportantInformation);
         textViewModel1.Text = GetString(testProgram.Id);

         subItemGroup.AddContent(textViewModel1);

         var textViewModel2 = PresentationFactory.CreateTextViewModel(LayoutTypes.ImportantInformation);
         textViewModel2.Text = ":    ";

         subItemGroup.AddContent(textViewModel2);

         var textViewModel3 = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);

         ObjectName preferenceValueName = GetString(testProgram.Name);
         // For a telecoil value on a product without CapacityPlus, the name shown is that of the
         // value whose Id is the mapped id; for example, Value "TRefANSI" searches Values for Id
         // "RefANSI" and displays its Name. The indexer always finds its key, because this branch
         // runs only for the three mapped ids. When no value matches, FirstOrDefault yields null
         // and null is passed to GetString.
         if (IsNonTelecoilHIConversionNeeded(testProgram.Value, side))
            preferenceValueName = GetString(testProgram?.Values?.FirstOrDefault(x => x.Id == _TelecoilPreferenceIdsMap[testProgram?.Value])?.Name);

         textViewModel3.Text = preferenceValueName;

         subItemGroup.AddContent(textViewModel3);

         return subItemGroup;
      }

      private void AddInteractionContents(IInteractionContentPerSide interactionContentsPerSide)
      {
         var interactionContent = PresentationFactory.CreateObjectItemsViewModel();
         interactionContent.Orientation = ItemOrientation.Horizontal;

         interactionContent.AddContent(CreateReconnectDevicesInformation());

         // Registered under EarSide.Both, so it is shared rather than tied to a single side.
         interactionContentsPerSide.Add(EarSide.Both, interactionContent);
      }

      protected IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> CreateReconnectDevicesInformation()
      {
         var layoutContentViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
         layoutContentViewModel.Title.Text = GetString("8293");
         // The message panel shows the Testing state and has no per-side status, so
         // SetContentProgress never touches it.
         layoutContentViewModel.Thumbnail.Content = ProgressStates.Testing;

         var Content = PresentationFactory.CreateBindableContentControlViewModel(layoutContentViewModel, true);

         return Content;
      }

      private void SetUpFooter()
      {
         // Clears any footer items the base set up before this screen's two buttons are added.
         ScreenLayout.FooterViewModel.RemoveAll();

         // The ids "8305" and "8292" passed here are the keys that DisableAllControls and
         // EnableAllControls use to find these buttons, so the two places must change together.
         var cancelFooterButton = PresentationFactory.CreateFooterItem(new DelegateCommand(() => { Context.RequestTermination().Await(); }), GetString("8305"), null, "8305", "", FooterButtonType.Normal);

         ScreenLayout.FooterViewModel.AddFooterItem(cancelFooterButton, false);

         var reconnectFooterButton = PresentationFactory.CreateFooterItem(new DelegateCommand(() => { ReconnectDevicesAsync().Await(); }), GetString("8292"), null, "8292", "", FooterButtonType.Normal);

         ScreenLayout.FooterViewModel.AddFooterItem(reconnectFooterButton, false);
      }

      private async Task ReconnectDevicesAsync()
      {
         // Controls are locked before the reconnect starts, so neither footer button, exiting nor
         // closing the window can run while the reconnect is pending.
         DisableAllControls();

         SetContentProgress(ConcernedSide, "8402", ProgressStates.Waiting);
         // ConfigureAwait(true) resumes on the captured context, so the control updates that
         // follow run there.
         var communicationStatusMessage = await _TestDeviceHandler.ReconnectAsync(false).ConfigureAwait(true);
         EnableAllControls();

         // Any status other than Connected leaves the panels showing the waiting title "8402" and
         // the Waiting state set above.
         if (CommunicationStatusMessage.Connected == communicationStatusMessage)
            await Context.RaiseActionPerformed(null);
      }

      private void SetContentProgress(EarSide side, string title, ProgressStates progress)
      {
         // Both is split into two single-side calls; for example, Both updates
         // _LeftContentProgress through the Left call and _RightContentProgress through the Right
         // call. The title argument is a resource id that GetString resolves.
         if (side == EarSide.Both)
         {
            SetContentProgress(EarSide.Left, title, progress);
            SetContentProgress(EarSide.Right, title, progress);
            return;
         }

         if (side.ContainsSide(EarSide.Left))
         {
            _LeftContentProgress.Title.Text = GetString(title);
            _LeftContentProgress.Thumbnail.Content = progress;
         }

         if (side.ContainsSide(EarSide.Right))
         {
            _RightContentProgress.Title.Text = GetString(title);
            _RightContentProgress.Thumbnail.Content = progress;
         }
      }
      private void DisableAllControls()
      {
         // Blocks leaving the region when a CanExitAction handler is set, disables the window
         // close, and disables both footer buttons found by the ids given in SetUpFooter.
         RegionContext.CanExitAction?.Invoke(false);
         _CyvezoWindow.IsCloseEnabled = false;
         ScreenLayout.FooterViewModel.GetFooterItem("8292", false).IsEnabled = false;
         ScreenLayout.FooterViewModel.GetFooterItem("8305", false).IsEnabled = false;
      }

      private void EnableAllControls()
      {
         // Reverses every step of DisableAllControls in the same order.
         RegionContext.CanExitAction?.Invoke(true);
         _CyvezoWindow.IsCloseEnabled = true;
         ScreenLayout.FooterViewModel.GetFooterItem("8292", false).IsEnabled = true;
         ScreenLayout.FooterViewModel.GetFooterItem("8305", false).IsEnabled = true;
      }

      private IEnumerable<Preference> GetTestPrograms(EarSide side)
      {
         // AddTestProgramsForSide handles a null result.
         return _TestDeviceHandler.GetTestPreferences(side);
      }

      private bool IsNonTelecoilHIConversionNeeded(string preferenceValueID, EarSide side)
      {
         // The product option is read for every row, even when the value id is not a telecoil id.
         bool isCapacityPlus = GetProduct(side).HasDeviceOption(DeviceOptions.CapacityPlus);
         return IsTelecoilNeeded(preferenceValueID) && !isCapacityPlus;
      }

      private bool IsTelecoilNeeded(string preferenceValueID)
      {
         // Only these three exact, case-sensitive ids count as telecoil values; they match the
         // keys of _TelecoilPreferenceIdsMap.
         return preferenceValueID == "TFOG" || preferenceValueID == "TRefANSI" || preferenceValueID == "TRefIEC";
      }

      private void CreateTelecoildPreferenceIdMap()
      {
         _TelecoilPreferenceIdsMap = new Dictionary<string, string>
         {
            { "TFOG", "FOG" },
            { "TRefANSI", "RefANSI" },
            { "TRefIEC", "RefIEC" }
         };
      }
   }
}
