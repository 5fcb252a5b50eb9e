/*
 * Backs a dialog that edits the name of a wireless accessory passed in under "DialogContext".
 * Every assignment to DeviceName re-runs validation, which sets ValidationError, CanClose and
 * ErrorMessage. The OK command observes CanClose and closes the dialog only when there is no
 * error. The accessory's name is written back only in OnDialogClosed, and only when validation
 * passed. Cancel first resets DeviceName to SetToSessionDeviceName, so the write at close stores
 * that value instead of the edit. Initialize must run before the commands exist.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
	public class EditDeviceNameViewModel : BaseViewModel
	{
		private static class StringIDs
		{
			public const string EnterNewName = "11065";
			public const string Cancel = "9272";
			public const string OK = "7668";
			public const string NameCanNotHaveLeadingSpace = "9896";
			public const string NameCanNotHaveSemiColon = "11064";
			public const string NameCanNotRepeat = "8344";
			public const string NameMaxMessage = "10960";
			public const string NameMinMessage = "10959";
		}

		/// <summary>
		/// Names containing this character are rejected (see IsSemicolonError).
		/// </summary>
		const char STREAMER_NAME_SEPARATOR = ';';

		/// <summary>
		/// Both maxima are exclusive in validation, which rejects a length greater than or equal to
		/// the limit: at most 27 characters pass normally, or 20 when IsNextGenHI() is true. The
		/// minimum is inclusive, so 3 characters pass and 2 fail.
		/// </summary>
		private const int DEVICE_NAME_INPUT_MAX = 28;
		private const int NEXT_GEN_DEVICE_NAME_INPUT_MAX = 21;
		private const int DEVICE_NAME_INPUT_MIN = 3;
		/// <summary>
		/// The validation limit, chosen per accessory in SetInputValidationConstants. It stays 0
		/// until then.
		/// </summary>
		private int _DeviceNameInputMax;

		private int _MaxDeviceNameLength;
		private string? _DeviceName;
		private DeviceNameValidationErrors _ValidationError;
		private ObjectName? _ErrorMessage;
		private WirelessAccessory? _SelectedAccessory;
		private bool _CanClose;

		public EditDeviceNameViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyveZoDialogService) : base(stringServiceManager, cyveZoDialogService)
		{
			AddStrings(typeof(StringIDs));
		}

		public int MaxDeviceNameLength
		{
			get
			{
				return _MaxDeviceNameLength;
			}
			set
			{
				SetProperty(ref _MaxDeviceNameLength, value);
			}
		}

		public string? DeviceName
		{
			get
			{
				return _DeviceName;
			}
			set
			{
				// SetProperty runs first so that validation reads the new value; validation runs
				// even when the value is unchanged.
				SetProperty(ref _DeviceName, value);
				ValidateDeviceName();
			}
		}

		public DeviceNameValidationErrors ValidationError
		{
			get
			{
				return _ValidationError;
			}
			set
			{
				SetProperty(ref _ValidationError, value);
			}
		}

		public ObjectName? ErrorMessage
		{
			get
			{
				return _ErrorMessage;
			}
			set
			{
				SetProperty(ref _ErrorMessage, value);
			}
		}

        public WirelessAccessory? SelectedAccessory
		{
			get
			{
				return _SelectedAccessory;
			}
			set
			{
				SetProperty(ref _SelectedAccessory, value);
				
			}
		}

		public bool CanClose
		{
			get { return _CanClose; }
			set
			{
				SetProperty(ref _CanClose, value);
			}
		}
		
		public ICommand? CancelCommand { get; private set; }

		public ICommand? OkCommand { get; private set; }


        public override void Initialize()
		{
			base.Initialize();
            AddStrings(typeof(StringIDs));
            CancelCommand = new DelegateCommand(() => OnCancelCommand().Await());
			OkCommand = new DelegateCommand(() => OnUpdateDeviceName().Await(), CanCloseEditDeviceName)
				.ObservesCanExecute(() => CanClose);
		}

		public override Task OnDialogOpened(IDialogParameters? parameters)
		{
			// SelectedAccessory must be non-null after this line, because the next line
			// dereferences it with !. A null name becomes an empty string, which fails the minimum
			// check.
			SelectedAccessory = parameters?.SafeTryGetValue<WirelessAccessory>("DialogContext");
			DeviceName = SelectedAccessory!.DeviceName ?? string.Empty;
			SetInputValidationConstants();
			// The DeviceName setter above validated while _DeviceNameInputMax was still 0. At that
			// point any name of 3 or more characters got the maximum error, so validation must run
			// again now that the limits are set.
			ValidateDeviceName();
			return base.OnDialogOpened(parameters);
		}

		public override Task OnDialogClosed()
		{
			// This runs for both OK and Cancel. After Cancel, the reset name is stored only if it
			// validates.
			if (ValidationError == DeviceNameValidationErrors.None)
			{
				SelectedAccessory!.DeviceName = DeviceName;
			}

			return base.OnDialogClosed();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		private Task OnUpdateDeviceName()
		{
			if (ValidationError == DeviceNameValidationErrors.None)
			{
				// Closes with OK only when the current name has no error; otherwise it returns a
				// completed task and the dialog stays open.
				return CyveZoDialogService.RaiseRequestCloseDialogAsync("EditNameView", new DialogResult(ButtonResult.OK));
			}

			return Task.CompletedTask;
		}
		
		private Task OnCancelCommand()
		{
			DeviceName = SelectedAccessory!.SetToSessionDeviceName;
			return CyveZoDialogService.RaiseRequestCloseDialogAsync("EditNameView", new DialogResult(ButtonResult.Cancel));
		}
		private void SetInputValidationConstants()
		{
			//Max Length that goes in to the box
			MaxDeviceNameLength = DEVICE_NAME_INPUT_MAX;
			// The input box allows 28 characters for every accessory, but validation uses 21 for
			// next-gen accessories. On those accessories, names of 21 to 28 characters show the
			// maximum-length error instead of being blocked.
			_DeviceNameInputMax = SelectedAccessory!.IsNextGenHI() ? NEXT_GEN_DEVICE_NAME_INPUT_MAX : DEVICE_NAME_INPUT_MAX;
		}

		private bool CanCloseEditDeviceName()
		{
			return !IsNameError();
		}

		private void ValidateDeviceName()
		{
			// The checks run in order and the first failure wins; for example, "a;" fails the
			// length minimum before the semicolon check. Every failure except exceeding the
			// maximum is recorded as Minimum, so only ErrorMessage tells the reasons apart.
			var newError = DeviceNameValidationErrors.None;
			ObjectName? newErrorMessage = null;

			// minimum
			if (string.IsNullOrWhiteSpace(DeviceName) || DeviceName.Length < DEVICE_NAME_INPUT_MIN)
			{
				newError = DeviceNameValidationErrors.Minimum;
				newErrorMessage = StringService.GetString(StringIDs.NameMinMessage);
			}
			// maximum
			else if (DeviceName.Length >= _DeviceNameInputMax)
			{
				newError = DeviceNameValidationErrors.Maximum;
				newErrorMessage = StringService.GetString(StringIDs.NameMaxMessage);
			}
			else if (IsSemicolonError())
			{
				newError = DeviceNameValidationErrors.Minimum;
				newErrorMessage = StringService.GetString(StringIDs.NameCanNotHaveSemiColon);
			}
			else if (IsLeadingSpacesError())
			{
				newError = DeviceNameValidationErrors.Minimum;
				newErrorMessage = StringService.GetString(StringIDs.NameCanNotHaveLeadingSpace);
			}
			else if (!SelectedAccessory!.IsNewDeviceNameValid(DeviceName))
			{
				newError = DeviceNameValidationErrors.Minimum;
				newErrorMessage = StringService.GetString(StringIDs.NameCanNotRepeat);
			}

			ValidationError = newError;
			// Both lines depend on ValidationError being set just above, because IsNameError reads
			// its backing field.
			CanClose = !IsNameError();
			ErrorMessage = IsNameError() ? newErrorMessage : null;
		}
		
		private bool IsSemicolonError()
		{
			return !string.IsNullOrEmpty(DeviceName) && DeviceName.Contains(STREAMER_NAME_SEPARATOR.ToString());
		}

		private bool IsLeadingSpacesError()
		{
			// Only the first character is checked, so trailing spaces pass. A name like " ab" gets
			// here, since IsNullOrWhiteSpace catches only names that are entirely whitespace.
			return !string.IsNullOrEmpty(DeviceName) && char.IsWhiteSpace(DeviceName[0]);
		}

		private bool IsNameError()
		{
			return !_ValidationError.Equals(DeviceNameValidationErrors.None);
		}
	}

}
