/*
 * Drives the migration prompt shown inside the sign-in dialog: it builds the prompt text from
 * localized strings and lets the user either convert or ignore. Initialize loads the strings,
 * splits the message into up to five display parts and publishes the Prompt migration state.
 * OnNavigatedTo stores the token passed by the navigating view, and the Convert command later
 * hands that token on to MigrationPageView. Convert first checks the internet connection and
 * either moves on to the migration page or publishes NotConnected and shows the result view.
 * Ignore publishes Cancelled and closes the dialog with an Ignore result.
 */
#region Imports

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.SignIn.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

#endregion

namespace CyveZo.Fuse2.SignIn.ViewModels;

public class MigrationPromptViewModel : BaseViewModel, INavigationAware
{
	/// <summary>
	/// Values are string-resource IDs; ConstructMigrationMessage and NavigateToConvertAsync use the
	/// same IDs as literals, so a changed ID must be changed in both places.
	/// </summary>
	internal static class RunTimeStringIDs
	{
		public const string Convert = "10722";

		public const string Ignore = "10759";

		public const string MigrationMessage = "10721";
		public const string GNOnlineServicesLogin = "9031";
	}

	private readonly IRegionManager _RegionManager;

	private readonly IEventAggregator _EventAggregator;

	/// <summary>
	/// Null until OnNavigatedTo finds a "Token" parameter; passed unchanged to the migration page
	/// on Convert.
	/// </summary>
	private SecureToken? _Token;

	public ICommand IgnoreCommand { get; private set; }

	public ICommand ConvertCommand { get; private set; }

	private SignInMainPageViewModel? _RegionContext;

	public SignInMainPageViewModel? RegionContext
	{
		get
		{
			return _RegionContext;
		}
		set
		{
			SetProperty(ref _RegionContext, value, "RegionContext");
			// Keeps the base dialog context pointing at the same object as the region context.
			base.DialogContext = value;
		}
	}

	/// <summary>
	/// True while the Convert path checks connectivity and navigates, reset to false when it
	/// finishes.
	/// </summary>
	private bool _IsNavigating;

	public bool IsNavigating
	{
		get
		{
			return _IsNavigating;
		}
		set
		{
			SetProperty(ref _IsNavigating, value, "IsNavigating");
		}
	}

	private string _Part1Message;

	public string Part1Message
	{
		get
		{
			return _Part1Message;
		}
		private set
		{
			SetProperty(ref _Part1Message, value, "Part1Message");
		}
	}

	private string _Part2Message;

	public string Part2Message
	{
		get
		{
			return _Part2Message;
		}
		private set
		{
			SetProperty(ref _Part2Message, value, "Part2Message");
		}
	}

	private string _Part3Message;

	public string Part3Message
	{
		get
		{
			return _Part3Message;
		}
		private set
		{
			SetProperty(ref _Part3Message, value, "Part3Message");
		}
	}

	private string _Part4Message;

	public string Part4Message
	{
		get
		{
			return _Part4Message;
		}
		private set
		{
			SetProperty(ref _Part4Message, value, "Part4Message");
		}
	}

	private string _Part5Message;

	public string Part5Message
	{
		get
		{
			return _Part5Message;
		}
		private set
		{
			SetProperty(ref _Part5Message, value, "Part5Message");
		}
	}

	private string _ConvertString;

	public string ConvertString
	{
		get
		{
			return _ConvertString;
		}
		private set
		{
			SetProperty(ref _ConvertString, value, "ConvertString");
		}
	}

	private string _IgnoreString;

	public string IgnoreString
	{
		get
		{
			return _IgnoreString;
		}
		private set
		{
			SetProperty(ref _IgnoreString, value, "IgnoreString");
		}
	}

	public MigrationPromptViewModel(IStringServiceManager stringService, ICyveZoDialogService dialogService, IRegionManager regionManager, IEventAggregator eventAggregator)
		: base(stringService, dialogService)
	{
		_RegionManager = regionManager;
		_EventAggregator = eventAggregator;
		// Both commands start their async work through Await rather than being async lambdas.
		ConvertCommand = new DelegateCommand(delegate
		{
			NavigateToConvertAsync().Await();
		});
		IgnoreCommand = new DelegateCommand(delegate
		{
			IgnoreExecute().Await();
		});
	}

	public override void Initialize()
	{
		base.Initialize();
		// Runs before ConstructMigrationMessage, which reads these same IDs.
		AddStrings(typeof(RunTimeStringIDs));
		ConstructMigrationMessage();
		_EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(MigrationState.Prompt);
		base.IsInitialized = true;
	}

	public void OnNavigatedTo(NavigationContext navigationContext)
	{
		// If the context or its Parameters is null the call is skipped and _Token keeps any
		// earlier value.
		navigationContext?.Parameters?.TryGetValue<SecureToken>("Token", out _Token);
	}

	public bool IsNavigationTarget(NavigationContext navigationContext)
	{
		// Returning true lets Prism reuse this instance when navigating to the view again, so
		// OnNavigatedTo may run again and replace _Token.
		return true;
	}

	public void OnNavigatedFrom(NavigationContext navigationContext)
	{
	}

	private void ConstructMigrationMessage()
	{
		string physicalString = GetPhysicalString("10721");
		ConvertString = GetPhysicalString("10722");
		IgnoreString = GetPhysicalString("10759");
		// Both placeholders and newlines act as cut points, e.g. "A{0}B{1}C\nD\nE" gives five
		// parts A, B, C, D, E.
		string[] array = (string.IsNullOrEmpty(physicalString) ? null : physicalString.Split(new string[3] { "{0}", "{1}", "\n" }, StringSplitOptions.None));
		// With fewer than five parts the whole unsplit message goes into Part1 and the other parts
		// are left untouched; any parts after the fifth are dropped.
		if (array != null && array.Length >= 5)
		{
			Part1Message = array[0].Trim();
			Part2Message = array[1].Trim();
			Part3Message = array[2].Trim();
			Part4Message = array[3].Trim();
			Part5Message = array[4].Trim();
		}
		else
		{
			Part1Message = physicalString;
		}
	}

	private Task IgnoreExecute()
	{
		// The Cancelled state is published before the dialog is asked to close.
		_EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(MigrationState.Cancelled);
		return RaiseRequestCloseDialog(new DialogResult(ButtonResult.Ignore), "SignInMainView");
	}

	private async Task NavigateToConvertAsync()
	{
		IsNavigating = true;
		// The connectivity check runs through Task.Run, off the calling thread.
		if (await Task.Run(async () => await InternetConnectionHelper.CheckInternetConnection()))
		{
			_RegionManager.RequestNavigate("SignInDialogRegion", new Uri("MigrationPageView", UriKind.Relative), new NavigationParameters
			{
				{ "Token", _Token }
			});
			// With no dialog service the title update is replaced by a completed task.
			await (CyveZoDialogService?.UpdateDialogTitleAsync(GetString("9031"), null) ?? Task.CompletedTask);
		}
		else
		{
			_EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(MigrationState.NotConnected);
			_RegionManager.RequestNavigate("SignInDialogRegion", new Uri("MigrationResultView", UriKind.Relative), new NavigationParameters
			{
				{ "MigrationState", MigrationState.NotConnected }
			});
		}
		IsNavigating = false;
	}
}
