/*
 * Drives the dialog that asks whether an audiogram change should trigger recalculation. On
 * opening, the dialog takes a shared AudiogramChangeContext from its parameters. The two check-box
 * properties write the chosen recalculation type into that context as soon as either changes, so
 * the caller reads the choice from the context it passed in. The Recalculate and Cancel commands
 * only close the dialog, with an OK or Cancel result.
 */
using Prism.Mvvm;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.UICommon;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Services.Dialogs;
using Prism.Commands;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Patient.ViewModels
{
	public class AudiogramConfirmRecalculateViewModel : BaseViewModel, ICyveZoDialogAware
	{
		/// <summary>
		/// Changing this flag only re-applies the mapping, which depends solely on
		/// RecalculateFineTunung; it defaults to true.
		/// </summary>
		public bool RecalculateGainsAndMpoOnly { get => _RecalculateGainsAndMpoOnly; set { SetProperty(ref _RecalculateGainsAndMpoOnly, value); SetDialogContextShouldRecalculate(); } }
		public bool RecalculateFineTunung { get => _RecalculateFineTunung; set { SetProperty(ref _RecalculateFineTunung, value); SetDialogContextShouldRecalculate(); } }
		public AudiogramChangeContext AudiogramContext { get => _AudiogramContext; set => SetProperty(ref _AudiogramContext, value); }

		public ICommand RecalculateCommand { get; }
		public ICommand CancelCommand { get; }

		private bool _RecalculateGainsAndMpoOnly = true;
		private bool _RecalculateFineTunung;
		private AudiogramChangeContext _AudiogramContext;

		public AudiogramConfirmRecalculateViewModel(IStringServiceManager stringService) : base(stringService, null)
		{
			// Each command forwards to a private handler that closes the dialog.
			RecalculateCommand = new DelegateCommand(() => OnRecalculate().Await());
			CancelCommand = new DelegateCommand(() => OnCancel().Await());
		}

		public override Task OnDialogOpened(IDialogParameters parameters)
		{
			// If the parameters are null, AudiogramContext becomes null.
			AudiogramContext = parameters?.SafeTryGetValue<AudiogramChangeContext>("DialogContext");
			return base.OnDialogOpened(parameters);
		}
		public override void Initialize()
		{
			base.Initialize();
			AddStrings(typeof(RunTimeStringIDs));
			// Writes the default choice into the context before the user touches anything. With
			// the default values, fine-tuning is false, so RecalculateType is GainsAndMPOOnly.
			SetDialogContextShouldRecalculate();
		}

		private Task OnRecalculate()
		{
			// The recalculation type is already stored in the context by the property setters, so
			// the OK result carries no extra data.
			return RaiseRequestClose(new DialogResult(ButtonResult.OK), null);
		}
		private Task OnCancel()
		{
			return RaiseRequestClose(new DialogResult(ButtonResult.Cancel), null);
		}
		/// <summary>
		/// Maps the fine-tuning choice to the shared context: checked means FineTuning,
		/// otherwise GainsAndMPOOnly. It does nothing until DialogContext is an
		/// AudiogramChangeContext.
		/// </summary>
		private void SetDialogContextShouldRecalculate()
		{
			if (DialogContext != null && DialogContext is AudiogramChangeContext)
			{
				AudiogramContext.RecalculateType = RecalculateFineTunung ? AudiogramRecalculateOption.FineTuning : AudiogramRecalculateOption.GainsAndMPOOnly;
			}
		}

		/// <summary>
		/// These IDs are registered through AddStrings in Initialize and serve as lookup keys for
		/// the dialog's text.
		/// </summary>
		internal static class RunTimeStringIDs
		{
			public const string ResetGainMpo = "10306";
			public const string ResetAllFineTunings = "10307";
			public const string Recalculate = "10196";
			public const string ReculculateOptions = "6830";
			public const string ReculculationPending = "10304";
			public const string AudiogramChanges = "10305";
			public const string Cancel = "2190";
		}

	}
}
