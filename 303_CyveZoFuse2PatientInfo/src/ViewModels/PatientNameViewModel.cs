#region Namespaces

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

#endregion // Namespaces

namespace CyveZo.Fuse2.PatientInfo.ViewModels;

/// <summary>
/// ViewModel handling the display and interaction of a patient's name in the Fuse2 UI.
/// </summary>
public class PatientNameViewModel : BaseViewModel
{
	#region Private Members

	/// <summary>
	/// Instance of <see cref="IFittingAPISessionPropertiesHandler"/> used to get patient.
	/// </summary>
	private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

	/// <summary>
	/// Backing object for property FirstName.
	/// </summary>
	private string? _PatientFirstName;

	/// <summary>
	/// Backing object for property LastName.
	/// </summary>
	private string? _PatientLastName;

	/// <summary>
	/// Backing object for property FullName.
	/// </summary>
	private string? _PatientFullName;

	#endregion // Private Members

	#region Public Properties

	/// <summary>
	/// Gets the first name of the patient.
	/// </summary>
	public string? PatientFirstName
	{
		get => _PatientFirstName;
		private set => SetProperty(ref _PatientFirstName, value);
	}

	/// <summary>
	/// Gets the last name of the patient.
	/// </summary>
	public string? PatientLastName
	{
		get => _PatientLastName;
		private set => SetProperty(ref _PatientLastName, value);
	}

	/// <summary>
	/// Gets the first and last name of the patient combined.
	/// </summary>
	public string? PatientFullName
	{
		get => _PatientFullName;
		private set => SetProperty(ref _PatientFullName, value);
	}

	#endregion // Public Properties

	#region ctor

	/// <summary>
	/// Initializes a new instance of the <see cref="PatientNameViewModel"/> class.
	/// </summary>
	public PatientNameViewModel()
		: this(null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="PatientNameViewModel"/> class.
	/// </summary>
	/// <param name="sessionProperties">The session properties handler to get the patient from.</param>
	public PatientNameViewModel(IFittingAPISessionPropertiesHandler? sessionProperties)
		: base(null, null)
	{
		// May be null through the parameterless constructor; LoadPatient tolerates that and shows
		// no name.
		_SessionProperties = sessionProperties;
	}

	#endregion // ctor

	#region Public Methods

	/// <summary>
	/// Initializes the view model by loading the patient.
	/// </summary>
	public override void Initialize()
	{
		// Names are read once here, so a patient changed later in the session is not reflected
		// until Initialize runs again.
		LoadPatient();
	}

	/// <inheritdoc />
	public override void Dispose()
	{
		base.Dispose();
	}

	#endregion // Public Methods

	#region Private Methods

	/// <summary>
	/// Loads the patient from the sessionProperties that are passed into the constructor of the class.
	/// </summary>
	private void LoadPatient()
	{
		// With no handler or no patient, all three name properties are left untouched.
		if (_SessionProperties?.Patient is not null)
		{
			// The raw first and last names are stored even when blank, so bindings may see
			// whitespace or null here while PatientFullName skips them.
			PatientFirstName = _SessionProperties.Patient.FirstName;
			PatientLastName = _SessionProperties.Patient.LastName;

			// Full name is built only from non-blank parts, so a blank first or last name never
			// leaves a stray leading or trailing space. Example: "Ann" and "  " gives "Ann", not
			// "Ann   ".
			if (!string.IsNullOrWhiteSpace(PatientFirstName) && !string.IsNullOrWhiteSpace(PatientLastName))
			{
				PatientFullName = PatientFirstName + " " + PatientLastName;
			}
			else if (!string.IsNullOrWhiteSpace(PatientFirstName))
			{
				PatientFullName = PatientFirstName;
			}
			else if (!string.IsNullOrWhiteSpace(PatientLastName))
			{
				// When both names are blank or null, PatientFullName is not assigned here and
				// keeps its previous value, which is null on a first load.
				PatientFullName = PatientLastName;
			}
		}
	}

	#endregion // Private Methods
}
