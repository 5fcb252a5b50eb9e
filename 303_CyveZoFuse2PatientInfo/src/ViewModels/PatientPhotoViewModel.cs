#region Namespaces

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

#endregion // Namespaces

namespace CyveZo.Fuse2.PatientInfo.ViewModels;

/// <summary>
/// ViewModel handling the display and interaction of a patient's photo in the Fuse2 UI.
/// </summary>
public class PatientPhotoViewModel : BaseViewModel
{
	#region Private Members

	/// <summary>
	/// Instance of <see cref="IFittingAPISessionPropertiesHandler"/> used to get patient.
	/// </summary>
	private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

	/// <summary>
	/// Backing object for property Picture.
	/// </summary>
	private byte[]? _Picture;

	/// <summary>
	/// Backing object for property IsPictureAvailable.
	/// </summary>
	private bool _IsPictureAvailable;

	#endregion // Private Members

	#region Public Properties

	/// <summary>
	/// Gets the patient photo.
	/// </summary>
	public byte[]? Picture
	{
		get => _Picture;
		private set => SetProperty(ref _Picture, value);
	}

	/// <summary>
	/// Gets a value indicating whether the picture is available.
	/// </summary>
	public bool IsPictureAvailable
	{
		get => _IsPictureAvailable;
		private set => SetProperty(ref _IsPictureAvailable, value);
	}

	#endregion // Public Properties

	#region ctor

	/// <summary>
	/// Initializes a new instance of the <see cref="PatientPhotoViewModel"/> class.
	/// </summary>
	public PatientPhotoViewModel()
		: this(null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="PatientPhotoViewModel"/> class.
	/// </summary>
	/// <param name="sessionProperties">The session properties handler to get the patient from.</param>
	public PatientPhotoViewModel(IFittingAPISessionPropertiesHandler? sessionProperties)
		: base(null, null)
	{
		// May be null through the parameterless constructor; LoadPatient then takes the no-picture
		// branch.
		_SessionProperties = sessionProperties;
	}

	#endregion // ctor

	#region Public Methods

	/// <summary>
	/// Sets the patient and retrieves the picture.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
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
		if (_SessionProperties is not null && _SessionProperties.Patient is not null)
		{
			// The array is stored as returned by the patient, so the view shows whatever bytes the
			// session holds.
			Picture = _SessionProperties.Patient.Picture;
			// A non-null but empty array counts as no picture, so the view can hide the image
			// rather than try to decode zero bytes.
			IsPictureAvailable = Picture is not null && Picture.Length > 0;
		}
		else
		{
			// The else branch resets both values, so a repeated load without a patient clears a
			// photo shown earlier.
			IsPictureAvailable = false;
			Picture = null;
		}
	}

	#endregion // Private Methods
}
