/*
 * Drives the dialog for choosing which audiogram to use on each ear. The shared
 * AudiogramChangeContext arrives in the dialog parameters, and Initialize builds one
 * ChangeAudiogramSideViewModel per ear around it. This class and the side view models both listen
 * to the context's events. Whenever an option or host audiogram changes, the dirty flag is
 * recomputed from the two sides, and that flag alone enables Confirm. Confirm and Cancel only
 * close the dialog with OK or Cancel; the choices themselves stay in the shared context.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Models.AudiogramChange;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.ViewModels
{
	public class ChangeAudiogramDialogViewModel : BaseViewModel, ICyveZoDialogAware
	{
		/// <summary>
		/// Identifiers registered with the string service by AddStrings in Initialize.
		/// </summary>
		private static class RunTimeStringIDs
		{
			public const string Cancel = "2190";
			public const string Continue = "9334";
			public const string ChooseAudiogram = "11395";
		}

		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
		private readonly IPatternFactory _PatternFactory;
		private readonly IFittingAPIConnectionHandler _ConnectionHandler;

		#region Properties ***********************************************
		private bool _IsAudiogramSelectionDirty;
		public bool IsAudiogramSelectionDirty
		{
			get { return _IsAudiogramSelectionDirty; }
			set { SetProperty(ref _IsAudiogramSelectionDirty, value); }
		}

		private ChangeAudiogramSideViewModel _LeftChangeAudiogramViewModel;
		public ChangeAudiogramSideViewModel LeftChangeAudiogramViewModel
		{
			get { return _LeftChangeAudiogramViewModel; }
			set { SetProperty(ref _LeftChangeAudiogramViewModel, value); }
		}

		private ChangeAudiogramSideViewModel _RightChangeAudiogramViewModel;
		public ChangeAudiogramSideViewModel RightChangeAudiogramViewModel
		{
			get { return _RightChangeAudiogramViewModel; }
			set { SetProperty(ref _RightChangeAudiogramViewModel, value); }
		}

		private AudiogramChangeContext _AudiogramContext;

		public AudiogramChangeContext AudiogramContext
		{
			get { return _AudiogramContext; }
			set { SetProperty(ref _AudiogramContext, value); }
		}

		#endregion

		public ChangeAudiogramDialogViewModel(IStringServiceManager stringServiceManager, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionValidation connectionValidator, IPatternFactory patternFactory, IFittingAPIConnectionHandler connectionHandler) : base(stringServiceManager)
		{
			_SessionHandler = sessionHandler;
			_PatternFactory = patternFactory;
			_ConnectionHandler = connectionHandler;
			// ObservesProperty makes Prism re-query CanConfirm each time IsAudiogramSelectionDirty
			// raises PropertyChanged, so the button follows the dirty flag without manual
			// CanExecuteChanged calls.
			Confirm = new DelegateCommand(() => OnConfirm().Await(), CanConfirm).ObservesProperty(() => IsAudiogramSelectionDirty);
			CancelCommand = new DelegateCommand(() => OnCancel().Await());
		}

		/// <summary>
		/// Dereferences _AudiogramContext with no null check, so the context must already be set
		/// from the dialog parameters before this runs. The side view models are built first and
		/// subscribe to the context in their constructors, so their handlers are attached before
		/// this class's handlers.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			AddStrings(typeof(RunTimeStringIDs));

			LeftChangeAudiogramViewModel = new ChangeAudiogramSideViewModel(EarSide.Left, StringService, _SessionHandler, _AudiogramContext, _PatternFactory, _ConnectionHandler);
			RightChangeAudiogramViewModel = new ChangeAudiogramSideViewModel(EarSide.Right, StringService, _SessionHandler, _AudiogramContext, _PatternFactory, _ConnectionHandler);
			_AudiogramContext.AudiogramOptionChanged += OnAudiogramOptionChanged;
			_AudiogramContext.HostAudiogramChanged += OnHostAudiogramChanged;

			// Needed because no event has fired yet; without this call the flag would stay false
			// until the first change, even if a side starts out dirty.
			UpdateAudiogramSelectionDirty();
		}

		public override Task OnDialogOpened(IDialogParameters parameters)
		{
			// With null parameters the context becomes null, but the unguarded uses in Initialize
			// and OnDialogClosed require it to be set.
			AudiogramContext = parameters?.SafeTryGetValue<AudiogramChangeContext>("DialogContext");
			return base.OnDialogOpened(parameters);
		}

		public override Task OnDialogClosed()
		{
			// Unsubscribes before the field is cleared, because -= needs the same context
			// instance; disposing the sides then detaches their own handlers from the context.
			_AudiogramContext.AudiogramOptionChanged -= OnAudiogramOptionChanged;
			_AudiogramContext.HostAudiogramChanged -= OnHostAudiogramChanged;
			AudiogramContext = null;
			LeftChangeAudiogramViewModel?.Dispose();
			RightChangeAudiogramViewModel?.Dispose();
			return base.OnDialogClosed();
		}

		private void OnAudiogramOptionChanged(object sender, AudiogramOptionEventArgs e)
		{
			UpdateAudiogramSelectionDirty();
		}

		private void OnHostAudiogramChanged(object sender, HostAudiogramEventArgs e)
		{
			UpdateAudiogramSelectionDirty();
		}

		#region Commands *************************************************

		public ICommand Confirm { get; }
		public ICommand CancelCommand { get; }

		private bool CanConfirm()
		{
			return IsAudiogramSelectionDirty;
		}

		private Task OnCancel()
		{
			return RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
		}

		private Task OnConfirm()
		{
			return RaiseRequestClose(new DialogResult(ButtonResult.OK));
		}

		#endregion

		/// <summary>
		/// True when either ear differs from its starting state. For example, a clean left side and
		/// a right side with a changed option give true and enable Confirm.
		/// </summary>
		private void UpdateAudiogramSelectionDirty()
		{
			IsAudiogramSelectionDirty = _LeftChangeAudiogramViewModel.IsDirty || _RightChangeAudiogramViewModel.IsDirty;
		}
	}
}
