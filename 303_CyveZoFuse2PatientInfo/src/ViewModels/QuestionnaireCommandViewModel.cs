#region Namespaces

using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;

#endregion // Namespaces

namespace CyveZo.Fuse2.PatientInfo.ViewModels;

/// <summary>
/// ViewModel handling the display and interaction of a Questionnaire from the remote service in the Fuse2 UI.
/// </summary>
public class QuestionnaireCommandViewModel : BaseViewModel
{
	#region Public Properties

	/// <summary>
	/// Gets the questionnaire command.
	/// </summary>
	public ICommand QuestionnaireCommand { get; private set; }

	#endregion // Public Properties

	#region Private Members

	private readonly IEventAggregator _EventAggregator;

	/// <summary>
	/// Instance of <see cref="IFittingAPISessionPropertiesHandler"/> used to get patient.
	/// </summary>
	private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

	#endregion // Private Members

	#region ctor

	/// <summary>
	/// Initializes a new instance of the <see cref="QuestionnaireCommandViewModel" /> class.
	/// </summary>
	public QuestionnaireCommandViewModel()
		: this(null, null, null, null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="QuestionnaireCommandViewModel"/> class.
	/// </summary>
	/// <param name="cyvezoDialogService">The <see cref="ICyveZoDialogService"/> to help display the Questionnaire modal.</param>
	/// <param name="eventAggregator">The <see cref="IEventAggregator"/> to subscribe to new remote service requests.</param>
	/// <param name="sessionProperties">The <see cref="IFittingAPISessionPropertiesHandler"/> to get the patient from.</param>
	/// <param name="stringService">The <see cref="IStringServiceManager" /> to support multi-languages.</param>
	public QuestionnaireCommandViewModel(ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionProperties, IStringServiceManager stringService)
		: base(stringService, cyvezoDialogService)
	{
		_EventAggregator = eventAggregator;
		_SessionProperties = sessionProperties;
		// The command runs the async dialog through Await so the command delegate stays
		// synchronous; CanQuestionnaire gates the command, so the button is disabled until a
		// questionnaire exists.
		QuestionnaireCommand = new DelegateCommand(() => Questionnaire().Await(), CanQuestionnaire);
		InitializeStrings();
	}

	#endregion // ctor

	#region Public Methods

	/// <summary>
	/// Initializes the view model and subscribes to remote service requests.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		// Subscribing in Initialize rather than in the constructor means events raised before
		// Initialize do not refresh the command state; the null check covers the parameterless
		// constructor.
		_EventAggregator?.GetEvent<RemoteServiceRequestLaunched>().Subscribe(OnRemoteServiceRequestLaunched);
	}

	#endregion //Public Methods

	#region Private Methods

	/// <summary>
	/// Initializes the strings for multiple languages. This method adds them to the string service in BaseViewModel.
	/// </summary>
	private void InitializeStrings()
	{
		// Registers every ID in StringIDs so GetString can resolve them, including the title
		// passed to the dialog.
		AddStrings(typeof(StringIDs));
	}

	/// <summary>
	/// Handles the remote service request launched event and updates the questionnaire command state.
	/// </summary>
	/// <param name="serviceModel">The remote service request that was launched.</param>
	private void OnRemoteServiceRequestLaunched(RemoteServiceRequestModel serviceModel)
	{
		// Only DelegateCommandBase exposes RaiseCanExecuteChanged; without this call the button
		// would keep its old enabled state after a new request arrives, because CanQuestionnaire
		// is only re-queried on that notification.
		if (QuestionnaireCommand is DelegateCommandBase delegateCommand)
		{
			delegateCommand.RaiseCanExecuteChanged();
		}
	}

	/// <summary>
	/// Determines whether the Questionnaire can be displayed.
	/// </summary>
	/// <returns>True if the patient's remote service request holds a questionnaire; otherwise false.</returns>
	private bool CanQuestionnaire()
	{
		// The event payload is ignored; the check always reads the request stored on the session
		// patient, so the patient must already hold the new request when the event is raised.
		return _SessionProperties?.Patient?.RemoteServiceRequest?.Questionnaire is not null;
	}

	/// <summary>
	/// Shows the Questionnaire dialog with the patient's responses to the Questionnaire.
	/// </summary>
	/// <returns>The task of showing the dialog.</returns>
	private Task Questionnaire()
	{
		var parameters = new DialogParameters
		{
			{ "Title", GetString(StringIDs.Questionnaire) }
		};

		// With no dialog service the call yields a completed task, so the command does nothing
		// rather than throw.
		return (CyveZoDialogService?.ShowAsync("QuestionnaireView", parameters) ?? Task.CompletedTask)!;
	}

	/// <summary>
	/// Unhooks event listeners and handlers.
	/// </summary>
	public override void Dispose()
	{
		// Unsubscribing before base disposal keeps the event aggregator from calling back into a
		// disposed view model.
		_EventAggregator?.GetEvent<RemoteServiceRequestLaunched>().Unsubscribe(OnRemoteServiceRequestLaunched);
		base.Dispose();
	}

	#endregion // Private Methods

	#region StringID Classes

	/// <summary>
	/// StringIDs used at runtime
	/// </summary>
	internal static class StringIDs
	{
		/// <summary>
		/// Translation ID resource text for "Questionnaire"
		/// </summary>
		public const string Questionnaire = "9337";

		/// <summary>
		/// Translation ID resource text for "Open Questionnaire"
		/// </summary>
		public const string OpenQuestionnaire = "9608";
	}

	#endregion // StringID Classes
}
