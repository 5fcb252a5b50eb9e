#region Namespaces
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
#endregion // Namespaces

namespace CyveZo.Fuse2.PatientInfo.ViewModels;

/// <summary>
/// ViewModel handling the display of the questionnaire, patient message and settings from the remote service.
/// </summary>
public class QuestionnaireViewModel : BaseViewModel
{
	#region StringID Classes

	/// <summary>
	/// StringIDs used at DesignTime
	/// </summary>
	internal static class DesignTimeStringIDs
	{
		/// <summary>
		/// Sub Title for the Questionnaire.
		/// </summary>
		public static readonly Tuple<string, ObjectName> SubTitle =
			new Tuple<string, ObjectName>("OK",
				new ObjectName(-1L, "OK"));

		/// <summary>
		/// Questionnaire message sent by the hearingcare professional
		/// </summary>
		public static readonly Tuple<string, ObjectName> PatientMessage =
			new Tuple<string, ObjectName>("PatientMessage",
				new ObjectName(-1L, "PatientMessage"));

		/// <summary>
		/// Questionnaire Question and Answer list text
		/// </summary>
		public static readonly Tuple<string, ObjectName> QuestionnaireQandA =
			new Tuple<string, ObjectName>("QuestionnaireQandA",
				new ObjectName(-1L, "QuestionnaireQandA"));

		/// <summary>
		/// Right Ear
		/// </summary>
		public static readonly Tuple<string, ObjectName> RightEar =
			new Tuple<string, ObjectName>("RightEar",
				new ObjectName(-1L, "Right Ear"));

		/// <summary>
		/// Left Ear
		/// </summary>
		public static readonly Tuple<string, ObjectName> LeftEar =
			new Tuple<string, ObjectName>("LeftEar",
				new ObjectName(-1L, "Left Ear"));

		/// <summary>
		/// Patient Settings
		/// </summary>
		public static readonly Tuple<string, ObjectName> PatientSettings =
			new Tuple<string, ObjectName>("PatientSetttings",
				new ObjectName(-1L, "Setttings"));
	}

	/// <summary>
	/// StringIDs used at runtime
	/// </summary>
	internal static class RunTimeStringIDs
	{
		/// <summary>
		/// Translation ID resource text for "Ok"
		/// </summary>
		public const string OK = "7668";

		/// <summary>
		/// Translation ID resource text for "Questionnaire/feedback message sent by patient"
		/// </summary>
		public const string PatientMessage = "9338";

		/// <summary>
		/// Translation ID resource text for "Questionaire List"
		/// </summary>
		public const string QuestionnaireQandA = "9339";

		/// <summary>
		/// Translation ID resource text for "Patient's Settings"
		/// </summary>
		public const string PatientSettings = "9400";

		/// <summary>
		/// Translation ID resource text for "Right Ear"
		/// </summary>
		public const string RightEar = "7569";

		/// <summary>
		/// Translation ID resource text for "Left Ear"
		/// </summary>
		public const string LeftEar = "7570";
	}

	#endregion // StringID Classes

	#region Public Properties		

	/// <summary>
	/// Gets or sets the collection containing question and answer pairs from the remote service.
	/// </summary>
	public ObservableCollection<IQuestionnaireModel> QuestionAnswerList
	{
		get => _QuestionAnswerList;
		set => SetProperty(ref _QuestionAnswerList, value);
	}

	/// <summary>
	/// Gets or sets the message from the patient to the hearing care professional.
	/// </summary>
	public string PatientMessage { 
		get => _PatientMessage; 
		set => SetProperty(ref _PatientMessage, value);
	}

	/// <summary>
	/// Gets or sets the title of the message being shown.
	/// </summary>
	public string MessageTitle
	{
		get => _MessageTitle;
		set => SetProperty(ref _MessageTitle, value);
	}

	/// <summary>
	/// Gets or sets the right ear settings model that comes from the remote service request model.
	/// </summary>
	public IRemoteSettingModel RightEarSettings
	{
		get => _RightEarSettings;
		set => SetProperty(ref _RightEarSettings, value);
	}

	/// <summary>
	/// Gets or sets the left ear settings model that comes from the remote service request model.
	/// </summary>
	public IRemoteSettingModel LeftEarSettings
	{
		get => _LeftEarSettings;
		set => SetProperty(ref _LeftEarSettings, value);
	}

	#endregion // Public Properties

	#region Private Members

	/// <summary>
	/// Subscribe to events for patient's qustionnaire feedback
	/// </summary>
	private readonly IEventAggregator _EventAggregator;

	private ObservableCollection<IQuestionnaireModel> _QuestionAnswerList;
	private string _PatientMessage;
	private string _MessageTitle;
	private IRemoteSettingModel _RightEarSettings;
	private IRemoteSettingModel _LeftEarSettings;

	/// <summary>
	/// Data source for patient information
	/// </summary>
	private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

	#endregion // Private Members

	#region Constructor, Destructor, Initialize

	/// <summary>
	/// Initializes a new instance of the <see cref="QuestionnaireViewModel"/> class.
	/// </summary>
	/// <param name="eventAggregator">Used to subscribe to events</param>
	/// <param name="stringService">Multi-language support</param>
	/// <param name="sessionProperties">Data source for patient information</param>
	public QuestionnaireViewModel(IEventAggregator eventAggregator, IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionProperties)
		: base(stringService, null)
	{
		// Unlike the other view models this one has no parameterless constructor and dereferences
		// both services during construction, so neither may be null.
		_EventAggregator = eventAggregator;
		_SessionProperties = sessionProperties;

		// Initialize Questionnaire for patient sent by professional
		InitializeViewModel();
	}

	/// <summary>
	/// Method to initialize the patient information
	/// </summary>
	private void InitializeViewModel()
	{
		// Initialize strings
		InitializeStrings();

		// Subscribe to remote service request events
		_EventAggregator.GetEvent<RemoteServiceRequestLaunched>()
			.Subscribe(this.OnRemoteServiceRequestLaunched);

		// Get latest questionnaire and settings if HCP has submitted it
		InitializeViewModel(_SessionProperties.Patient?.RemoteServiceRequest);
	}

	/// <summary>
	/// Initializes the view model from a new service.
	/// </summary>
	/// <param name="serviceModel">The <see cref="RemoteServiceRequestModel"/> message sent by hearing care professional.</param>
	private void InitializeViewModel(RemoteServiceRequestModel serviceModel)
	{
		// A missing request leaves all properties unchanged, so the view keeps whatever was shown
		// before.
		if (serviceModel == null)
			return;

		// Title and message are always overwritten, even with null, whenever a request is given.
		MessageTitle = serviceModel.MessageTitle;
		PatientMessage = serviceModel.PatientMsg;

		// A request without a questionnaire keeps the previous answer list instead of clearing it.
		// The list is copied into a new collection so the view binds to its own instance.
		if (serviceModel.Questionnaire != null)
			QuestionAnswerList = new ObservableCollection<IQuestionnaireModel>(serviceModel.Questionnaire);

		// Settings are only replaced when the request carries some; then each ear takes the first
		// matching entry, or null if that side is absent, and later entries for the same side are
		// ignored.
		if (serviceModel.Settings != null)
		{
			// Example: settings for Left and Left give RightEarSettings null and LeftEarSettings
			// the first Left entry.
			RightEarSettings = serviceModel.Settings.FirstOrDefault(setting => (setting.Side == EarSide.Right));
			LeftEarSettings = serviceModel.Settings.FirstOrDefault(setting => (setting.Side == EarSide.Left));
		}
	}

	/// <summary>
	/// Updates the view model from a newly launched remote service request.
	/// </summary>
	/// <param name="serviceModel">The remote service request that was launched.</param>
	private void OnRemoteServiceRequestLaunched(RemoteServiceRequestModel serviceModel)
	{
		// The event payload is applied directly, unlike the command view model which rereads the
		// session patient.
		InitializeViewModel(serviceModel);
	}

	/// <summary>
	/// Initializes the strings.
	/// </summary>
	private void InitializeStrings()
	{
		// The designer gets placeholder strings from DesignTimeStringIDs because the runtime
		// translation IDs cannot be resolved there.
		if (this.IsInDesignMode)
		{
			AddStrings(typeof(DesignTimeStringIDs));
			return;
		}

		AddStrings(typeof(RunTimeStringIDs));
	}

	/// <summary>
	/// Unsubscribes from the event associated with remote service requests.
	/// </summary>
	public override void Dispose()
	{
		// Unsubscribe from remote service request events
		_EventAggregator?.GetEvent<RemoteServiceRequestLaunched>()
			.Unsubscribe(this.OnRemoteServiceRequestLaunched);
		// The subscription made in the constructor is removed here before base disposal, so
		// disposing is required to stop updates reaching this instance.
		base.Dispose();
	}

	#endregion // Constructor, Destructor, Initialize
}
