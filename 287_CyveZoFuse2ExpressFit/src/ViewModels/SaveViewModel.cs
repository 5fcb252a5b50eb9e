/*
 * Drives the save screen of a fitting session: it stores the fitting to the database, then
 * programs the connected instruments, and shows progress and the final result. InitializeAsync
 * runs the whole flow once, in order: it prepares the session, runs Save on a background task, and
 * then swaps the progress display for a result panel. Save writes to the database first and
 * programs the instruments only if that write succeeded. Each outcome is recorded as flags in
 * SaveResult, which later selects the result title, message and icon. UI updates from the
 * background work are marshalled through PostOnMainThread, and IsBusy keeps the two footer buttons
 * disabled until the flow ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.OpenTok.Signals;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
	public class SaveViewModel : ExpressFitBaseViewModel, ISaveViewModel
	{
		/// <summary>
		/// Resource ids passed to GetString to fetch the screen's localized titles, messages and
		/// button labels.
		/// </summary>
		private static class RuntimeStrings
		{
			public const string FullScreenTitle = "2184";
			public const string SaveToDatabase = "7641";
			public const string SavedToDatabase = "8354";
			public const string SaveToInstrument = "7642";
			public const string InitialTitleText = "7636";
			public const string DatabaseInstrumentMessage = "7643";
			public const string DatabaseMessage = "7644";
			public const string InstrumentMessage = "7645";
			public const string CompleteFailedTitleText = "7864";
			public const string CompleteTitleText = "7637";
			public const string ExitFittingSoftware = "7647";
			public const string ContinueFitting = "7648";
		}

		#region Fields
		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
		private readonly IFittingAPIHostHandler _HostHandler;
		private readonly IFittingAPIDeviceSaveHandler _SaveHandler;
		private readonly IFittingAPIConnectionHandler _ConnectionHandler;
		private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
		/// <summary>
		/// Navigation context stored by OnNavigatedTo; OnContinue and OnExit raise their action on
		/// it, so navigation must have supplied it first.
		/// </summary>
		private IFuseContext _Context;
		/// <summary>
		/// Overall progress bar, created in CreateMainProgressContent; both save steps write its
		/// value, so it must exist before Save runs.
		/// </summary>
		private IBindableContentControlViewModel<CyveZo.Fuse3.Component.Interfaces.IProgressViewModel> _MainProgressViewModel;
		private readonly ISaveSideProgressViewModel _LeftSaveProgressViewModel;
		private readonly ISaveSideProgressViewModel _RightSaveProgressViewModel;
		private readonly IEventAggregator _EventAggregator;
		/// <summary>
		/// Sides that have a product, computed once in InitializeAsync; every per-side step
		/// (validation, receiver data, progress updates, lock values) is limited to these sides.
		/// </summary>
		private EarSide _SaveSide;
		private readonly ISystemStateService _SystemStateService;
		/// <summary>
		/// Flag set of outcomes: the database step assigns it outright, and the instrument step ORs
		/// its own flag in afterwards.
		/// </summary>
		private SaveResults _SaveResult;
        #endregion
        #region Properties

        public SaveResults SaveResult
		{
			get => _SaveResult;
			// SetProperty raises a change notification when the value differs.
			private set => SetProperty(ref _SaveResult, value);
		}

        #endregion

        #region Constructor
        public SaveViewModel(
			IStringServiceManager stringService,
			ICyveZoDialogService cyvezoDialogService,
			IStateMachineScreenLayout fullscreenLayout,
			IInstrumentSideContentProvider sideContentProvider,
			IFittingAPISessionPropertiesHandler sessionHandler,
			IStatemachinePresentationFactory presentationFactory,
			ISaveSideProgressViewModel leftProgressViewModel,
			ISaveSideProgressViewModel rightProgressViewModel,
			IFittingAPIHostHandler hostHandler,
			IFittingAPIConnectionHandler connectionHandler,
			IFittingAPIDeviceSaveHandler saveHandler,
			IFittingAPILockUnlockHandler lockUnlockHandler,
			IEventAggregator eventAggregator,
			ISystemStateService systemStateService
			) : base(stringService, cyvezoDialogService, fullscreenLayout, sideContentProvider, presentationFactory,
				connectionHandler)
		{
			_SessionHandler = sessionHandler;
			_HostHandler = hostHandler;
			_SaveHandler = saveHandler;
			_ConnectionHandler = connectionHandler;
			_LockUnlockHandler = lockUnlockHandler;
			_EventAggregator = eventAggregator;
			_SystemStateService = systemStateService;
			// Each side view model is tagged with its ear so its progress updates and content
			// belong to that side.
			if (leftProgressViewModel != null)
			{
				_LeftSaveProgressViewModel = leftProgressViewModel;
				_LeftSaveProgressViewModel.Side = EarSide.Left;
			}

			if (rightProgressViewModel != null)
			{
				_RightSaveProgressViewModel = rightProgressViewModel;
				_RightSaveProgressViewModel.Side = EarSide.Right;
			}
		}

        #endregion

        #region Methods

        public override async Task InitializeAsync()
		{
			// Setting IsBusy first disables both footer commands, whose CanExecute is !IsBusy, for
			// the whole save.
			IsBusy = true;

			await base.InitializeAsync();

			_LeftSaveProgressViewModel.Initialize();
			_RightSaveProgressViewModel.Initialize();

			_SaveSide = GetSaveSide();

			// The Cancel footer item is removed before saving begins.
			ScreenLayout.FooterViewModel.RemoveFooterItem(Cancel, true);

			await HandleHiMuteAsync().ConfigureAwait(true);

			await PrepareToSave();

			// Start saving in background.
			await Task.Run(Save).ConfigureAwait(false);

			// Runs only after Save has finished, so SaveResult already holds both outcomes when
			// the result panel is built.
			await HandleSaveCompleted().ConfigureAwait(false);

			await PostOnMainThread(() =>
			{
				IsBusy = false;
			}).ConfigureAwait(false);
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			if (navigationContext != null)
			{
				// The context is read from the "Context" navigation parameter; anything that is
				// not an IFuseContext leaves the field null.
				_Context = navigationContext.Parameters["Context"] as IFuseContext;
			}
		}

		/// <summary>
		/// Side progress content is added first and the main progress content last; when saving
		/// completes, ReplaceProgressWithSaveCompleteInformationContent removes the last lower
		/// section.
		/// </summary>
		protected override Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
		{
			IList<IInteractionContentPerSide> collection = new List<IInteractionContentPerSide>();

			collection.Add(CreateSideSaveProgressContent());

			collection.Add(CreateMainProgressContent());
			return Task.FromResult(collection);
		}

		/// <summary>
		/// No content is added per side here; the collection above supplies both the side and the
		/// main content.
		/// </summary>
		protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
		{
			return Task.CompletedTask;
		}

		protected override IList<IBindableUIElementViewModel> GetFooterItems()
		{
			IList<IBindableUIElementViewModel> footerItems = new List<IBindableUIElementViewModel>();

			// Each button's CanExecute is !IsBusy, and ObservesProperty re-evaluates it whenever
			// IsBusy changes; Await() runs the async handler from the synchronous command
			// delegate.
			footerItems.Add(PresentationFactory.CreateFooterItem(new DelegateCommand(() => { OnExitFittingSoftwareRequested().Await(); },
						() => !IsBusy).ObservesProperty(() => IsBusy), GetString(RuntimeStrings.ExitFittingSoftware), null,
					null,
					"", FooterButtonType.Primary));

			footerItems.Add(PresentationFactory.CreateFooterItem(new DelegateCommand(() => { OnContinue().Await(); },
						() => !IsBusy).ObservesProperty(() => IsBusy), GetString(RuntimeStrings.ContinueFitting), null, null,
					"", FooterButtonType.Secondary));

			return footerItems;
		}

		protected override IList<IBindableUIElementViewModel> GeSecondaryItems()
		{
			return new List<IBindableUIElementViewModel>();
		}

		protected override Task OnContinue()
		{
			// Continue and Exit behave alike: both disable the buttons and raise the context's
			// action with a null argument.
			IsBusy = true;
			return _Context.RaiseActionPerformed(null);
		}

		protected override Task OnExit()
		{
			IsBusy = true;
			return _Context.RaiseActionPerformed(null);
		}

		protected override async Task InitializeParametersAsync()
		{
			await base.InitializeParametersAsync();
			SetProductInformation(EarSide.Left, LeftProductInformation);
			SetProductInformation(EarSide.Right, RightProductInformation);
		}

		/// <summary>
		/// Builds an information panel whose title, message and thumbnail state (Error if any step
		/// failed, otherwise Good) all come from SaveResult.
		/// </summary>
		private void AddSaveResultInteractionContents(IObjectItemsViewModel itemsViewModel)
		{
			if (itemsViewModel != null)
			{
				ITextViewModel saveResultMessage = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
				saveResultMessage.Text = GetSaveResultMessage();

				ILayoutContentViewModel<ITextViewModel> layout = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
				layout.Title.Text = GetSaveResultTitle();
				layout.Thumbnail.Content = AnySaveTypeFailed() ? ProgressStates.Error : ProgressStates.Good;
				layout.Content = saveResultMessage;

				IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> resultContent =
					PresentationFactory.CreateBindableContentControlViewModel(layout, true);

				itemsViewModel.AddContent(resultContent);
			}
		}

		/// <summary>
		/// Steps before saving, in order: E2E sync, clearing the monaural other network address,
		/// per-side remote control name checks, lock/unlock values, accepting replaced receivers,
		/// and writing blending and receiver data to the devices.
		/// </summary>
		private async Task PrepareToSave()
		{
			await _SessionHandler.SynchronizeE2EBeforeSave();

			_SessionHandler.ResetMonauralOtherNetworkAddress();

			if (_SaveSide.ContainsSide(EarSide.Left))
			{
				_SessionHandler.ValidateRemoteControlDisplayNames(_SessionHandler.LeftActiveProduct);
			}

			if (_SaveSide.ContainsSide(EarSide.Right))
			{
				_SessionHandler.ValidateRemoteControlDisplayNames(_SessionHandler.RightActiveProduct);
			}

			_LockUnlockHandler.UpdateLockUnlockValues(_SaveSide);

			AcceptReplacedReceiversData();

			await _SaveHandler.SetMaRIEBlendingFeaturesAndDetectableReceiverDataOnDevice(_SaveSide);
		}

		private void AcceptReplacedReceiversData()
		{
			if (_SaveSide.ContainsSide(EarSide.Left))
			{
				_ConnectionHandler.AcceptReplacedReceiverData(EarSide.Left);
			}

			if (_SaveSide.ContainsSide(EarSide.Right))
			{
				_ConnectionHandler.AcceptReplacedReceiverData(EarSide.Right);
			}
		}

		/// <summary>
		/// If the database save does not return Success, the instrument step is skipped, so
		/// SaveResult holds only DatabaseFailed. Pin code values are updated after the instrument
		/// step, whatever its outcome.
		/// </summary>
		private async Task Save()
		{
			CommunicationStatusMessage dbOpResult = await SaveToDatabase().ConfigureAwait(false);
			bool dbOpSuccessful = dbOpResult == CommunicationStatusMessage.Success;
			if (dbOpSuccessful)
			{
				await SaveToInstrument().ConfigureAwait(false);
				_LockUnlockHandler.UpdatePinCodeValues(_SaveSide);
			}
		}

		/// <summary>
		/// Both helpers touch view models, so they run inside one dispatcher call.
		/// </summary>
		private Task HandleSaveCompleted()
		{
			return PostOnMainThread(() =>
			{
				IObjectItemsViewModel interactionContent = PresentationFactory.CreateObjectItemsViewModel();

				AddSaveResultInteractionContents(interactionContent);
				ReplaceProgressWithSaveCompleteInformationContent(interactionContent);
			});
		}

		/// <summary>
		/// The replacement is added only when a lower section exists to remove; with no sections,
		/// nothing is shown.
		/// </summary>
		private void ReplaceProgressWithSaveCompleteInformationContent(IObjectItemsViewModel interactionContent)
		{
			IInteractionContentPerSide sideContents = PresentationFactory.CreateInteractionContentsPerSide();
			sideContents.Add(EarSide.Both, interactionContent);

			// This is a plain cast with no null check, so the layout is assumed to implement
			// IStateMachineScreenLayout.
			IStateMachineScreenLayout layout = ScreenLayout as IStateMachineScreenLayout;
			SectionItem sectionToRemove = layout.LowerContentLayout.Sections.LastOrDefault();
			if (sectionToRemove != null)
			{
				layout.LowerContentLayout.RemoveSection(sectionToRemove);
				layout.AddUserIteractionContents(sideContents);
			}
		}

		private ObjectName GetSaveResultTitle()
		{
			string titleResourceId = AnySaveTypeFailed() ? RuntimeStrings.CompleteFailedTitleText : RuntimeStrings.CompleteTitleText;
			return GetString(titleResourceId);
		}

		/// <summary>
		/// Returns null whenever a step failed, leaving only the failure title and the Error icon.
		/// </summary>
		private ObjectName GetSaveResultMessage()
		{
			string resultStringResourceId = null;

			if (!AnySaveTypeFailed())
			{
				// HasFlag with a combined value needs both bits set; for example,
				// DatabaseSuccessful | InstrumentSuccessful gives the combined message, while
				// DatabaseSuccessful alone falls through to the database-only message.
				if (_SaveResult.HasFlag(SaveResults.DatabaseSuccessful | SaveResults.InstrumentSuccessful))
				{
					resultStringResourceId = RuntimeStrings.DatabaseInstrumentMessage;
				}
				else if (_SaveResult.HasFlag(SaveResults.DatabaseSuccessful))
				{
					resultStringResourceId = RuntimeStrings.DatabaseMessage;
				}
				else if (_SaveResult.HasFlag(SaveResults.InstrumentSuccessful))
				{
					resultStringResourceId = RuntimeStrings.InstrumentMessage;
				}
			}

			return resultStringResourceId is not null ? GetString(resultStringResourceId) : null;
		}

		private bool AnySaveTypeFailed()
		{
			return _SaveResult.HasFlag(SaveResults.DatabaseFailed) || _SaveResult.HasFlag(SaveResults.InstrumentFailed);
		}

		/// <summary>
		/// Exceptions are logged and treated as Failure; the finally block records the outcome and
		/// moves the main bar to 50 on success or 0 on failure.
		/// </summary>
		private async Task<CommunicationStatusMessage> SaveToDatabase()
		{
			await UpdateSideProgress(SaveProgressTypes.Database, ProgressStates.Progress).ConfigureAwait(false);

			CommunicationStatusMessage result = CommunicationStatusMessage.Failure;
			try
			{
				// Calls SaveToHost with fixed flags and an empty string.
				result = await _HostHandler.SaveToHost(false, false, true, "").ConfigureAwait(false);
			}
			catch (Exception e)
			{
				result = CommunicationStatusMessage.Failure;
				CyveZoLogger.Instance.LogException(e);
			}
			finally
			{
				bool success = result == CommunicationStatusMessage.Success;
				// This is a plain assignment rather than an OR, so any earlier flags are
				// discarded; the instrument step adds its flag later.
				SaveResult = success ? SaveResults.DatabaseSuccessful : SaveResults.DatabaseFailed;

				await UpdateSideProgress(SaveProgressTypes.Database, success ? ProgressStates.Good : ProgressStates.Error).ConfigureAwait(false);
				await PostOnMainThread(() =>
				 {
					 int progressBarValue = success ? 50: 0;
					 _MainProgressViewModel.Content.ProgressBar.Value = progressBarValue;
				 }).ConfigureAwait(false);
			}

			return result;
		}

		/// <summary>
		/// The event is published only when lock/unlock is supported by the handler.
		/// </summary>
		private void SendSaveToInstrumentNotification(ActionInfoType actionInfoType)
		{
			if (_LockUnlockHandler.IsLockUnlockSupported)
			{
				_EventAggregator.GetEvent<SaveToInstrumentEvent>().Publish(new EventArgs<object>(actionInfoType));
			}
		}

		private async Task<CommunicationStatusMessage> SaveToInstrument()
		{
			await UpdateSideProgress(SaveProgressTypes.Instrument, ProgressStates.Progress).ConfigureAwait(false);

			CommunicationStatusMessage result = CommunicationStatusMessage.Failure;
			try
			{
				// If this throws, result keeps its Failure default, so the finally block reports
				// the failure.
				result = await _SaveHandler.DoFinalProgrammingOnInstruments().ConfigureAwait(false);
			}
			catch (Exception e)
			{
				CyveZoLogger.Instance.LogException(e);
			}
			finally
			{
				bool success = result == CommunicationStatusMessage.Success;
				SendSaveToInstrumentNotification(success ? ActionInfoType.SaveSucceeded : ActionInfoType.SaveFailed);

				await PostOnMainThread(() =>
				{
					// OR keeps the database flag; for example, DatabaseSuccessful plus a failed
					// programming step gives DatabaseSuccessful | InstrumentFailed.
					SaveResult |= success ? SaveResults.InstrumentSuccessful : SaveResults.InstrumentFailed;
				}).ConfigureAwait(false);

				await UpdateSideProgress(SaveProgressTypes.Instrument, success ? ProgressStates.Good : ProgressStates.Error).ConfigureAwait(false);

				// On success the bar reaches 100, the maximum set in CreateMainProgressContent; on
				// failure it drops to 0.
				var saveProgressValue = 100;
				await PostOnMainThread(() =>
				{
					int progressBarValue = success ? saveProgressValue : 0;
					_MainProgressViewModel.Content.ProgressBar.Value = progressBarValue;
				}).ConfigureAwait(false);

				if (success)
				{
					// Only after successful programming is the fitted display saved and the cached
					// accessory-reset side cleared to None.
					await _SessionHandler.SaveFittedDisplayOnConnectPlusProducts();
					_SessionHandler.CachedResetAccessoriesSide = EarSide.None;
				}
			}
			return result;
		}

		/// <summary>
		/// Updates only the side progress views for ears in _SaveSide, and always on the UI thread.
		/// </summary>
		private Task UpdateSideProgress(SaveProgressTypes progress, ProgressStates progressState)
		{
			return PostOnMainThread(() =>
			{
				if (_SaveSide.ContainsSide(EarSide.Left))
				{
					_LeftSaveProgressViewModel.UpdateProgress(progress, progressState);
				}

				if (_SaveSide.ContainsSide(EarSide.Right))
				{
					_RightSaveProgressViewModel.UpdateProgress(progress, progressState);
				}
			});
		}

		/// <summary>
		/// Starts from None and calls IncludeIf once for each ear, with HasProduct as the
		/// condition.
		/// </summary>
		private EarSide GetSaveSide()
		{
			EarSide earSide = EarSide.None;

			earSide.IncludeIf(() => HasProduct(EarSide.Left), EarSide.Left);
			earSide.IncludeIf(() => HasProduct(EarSide.Right), EarSide.Right);

			return earSide;
		}

		private async Task PostOnMainThread(Action action)
		{
			// BeginInvoke queues the action on the application dispatcher; awaiting the returned
			// operation waits until it has run.
			await Application.Current.Dispatcher.BeginInvoke(action);
		}

		private void SetProductInformation(EarSide side, ProductInformation productInformation)
		{
			// Does nothing if the side has no active Product or if no ProductInformation was
			// supplied.
			Product activeProduct = _SessionHandler.GetProduct(side) as Product;
			if (activeProduct is not null)
			{
				if (productInformation is not null)
				{
					productInformation.Product = activeProduct;
					productInformation.DeviceInformation = _SessionHandler.GetDeviceInfoFromActiveProduct(side);
					productInformation.DeviceCalibration = activeProduct.CurrentDeviceCalibration;
				}
			}
		}

		private IInteractionContentPerSide CreateMainProgressContent()
		{
			IInteractionContentPerSide sideContents = PresentationFactory.CreateInteractionContentsPerSide();

			_MainProgressViewModel = PresentationFactory.CreateProgressViewModelContentViewModel();
			// The bar's maximum is 100 and it starts at 20, before either save step has run.
			_MainProgressViewModel.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.InitialTitleText), false, 100d, "");
			_MainProgressViewModel.Content.ProgressBar.Value = 20d;

			IObjectItemsViewModel progressItems = PresentationFactory.CreateObjectItemsViewModel();
			progressItems.Orientation = ItemOrientation.Vertical;
			progressItems.AddContent(_MainProgressViewModel);

			sideContents.Add(EarSide.Both, progressItems);

			return sideContents;
		}

		private IInteractionContentPerSide CreateSideSaveProgressContent()
		{
			IInteractionContentPerSide sideContents = PresentationFactory.CreateInteractionContentsPerSide();
			// Each ear shows both the database and the instrument progress rows.
			const SaveProgressTypes progressToShow = SaveProgressTypes.Database | SaveProgressTypes.Instrument;
			sideContents.Add(EarSide.Right, _RightSaveProgressViewModel.CreateProgressContent(progressToShow));
			sideContents.Add(EarSide.Left, _LeftSaveProgressViewModel.CreateProgressContent(progressToShow));

			return sideContents;
		}

		private async Task HandleHiMuteAsync()
		{
			// Unmutes the concerned side only when the "ShouldMute" parameter reads false;
			// otherwise the mute state is left unchanged.
			var isHiMuteDisabled = Context.Parameters["ShouldMute"].GetValueAs<bool>() == false;
			if (isHiMuteDisabled)
			{
				await _SessionHandler.SetIsMuted(ConcernedSide, false, false).ConfigureAwait(true);
			}
		}

		private Task OnExitFittingSoftwareRequested()
		{
			// Asks the system state service to shut down, with fixed flag arguments.
			return _SystemStateService.RequestShutDown(false, true);
		}
		#endregion
	}
}
