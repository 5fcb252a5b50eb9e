/*
 * Backs the opened patient-info sidebar section. It bundles photo, name, experience-level and
 * questionnaire-command child view models, a runtime title string and three flags that describe a
 * teleaudiology session. Initialize registers the title string ID, initializes each child and then
 * subscribes to the teleaudiology session event. Dispose calls the base first, then unsubscribes
 * before disposing the children. Each event payload updates the flags, telling the view whether a
 * session is connected and whether the patient's video or audio is off.
 */
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.PatientInfo.ViewModels
{
  /// <summary>
  /// Representa el <see cref="IViewModel"/> para la Vista Opened del Sidebar de Patients
  /// </summary>
  public class PatientInfoSidebarSectionViewModel : BaseViewModel
  {

    /// <summary>
    /// Initialize passes this class to AddStrings by type, so its constants are the string IDs
    /// registered for this view model, and the title is referred to by ID.
    /// </summary>
    internal static class RunTimeStringIDs
    {
      public const string Title = "3038";
    }

    private readonly IEventAggregator _EventAggregator;
    private PatientPhotoViewModel _PatientPhotoViewModel;
    private PatientNameViewModel _PatientNameViewModel;
    private PatientExperienceLevelViewModel _PatientExperienceLevelViewModel;
    private QuestionnaireCommandViewModel _QuestionnaireCommandViewModel;
    /// <summary>
    /// All three flags start false and change only through OnTeleaudiologySession.
    /// </summary>
    private bool _IsTeleaudiologyOn;
    private bool _IsPatientVideoOff;
    private bool _IsPatientAudioOff;

    public PatientPhotoViewModel PatientPhotoViewModel
    {
      get { return _PatientPhotoViewModel; }
      private set { SetProperty(ref _PatientPhotoViewModel, value); }
    }

    public PatientNameViewModel PatientNameViewModel
    {
      get { return _PatientNameViewModel; }
      private set { SetProperty(ref _PatientNameViewModel, value); }
    }

    public PatientExperienceLevelViewModel PatientExperienceLevelViewModel
    {
      get { return _PatientExperienceLevelViewModel; }
      private set { SetProperty(ref _PatientExperienceLevelViewModel, value); }
    }

    public QuestionnaireCommandViewModel QuestionnaireCommandViewModel
    {
      get { return _QuestionnaireCommandViewModel; }
      private set { SetProperty(ref _QuestionnaireCommandViewModel, value); }
    }

    public bool IsTeleaudiologyOn
    {
      get { return _IsTeleaudiologyOn; }
      private set { SetProperty(ref _IsTeleaudiologyOn, value); }
    }

    public bool IsPatientVideoOff
    {
      get { return _IsPatientVideoOff; }
      private set { SetProperty(ref _IsPatientVideoOff, value); }
    }

    public bool IsPatientAudioOff
    {
      get { return _IsPatientAudioOff; }
      private set { SetProperty(ref _IsPatientAudioOff, value); }
    }

    #region Constructors    

    public PatientInfoSidebarSectionViewModel() : this(null, null, null, null, null, null)
    {

    }

    /// <summary>
    /// Every child may be null, as the parameterless constructor passes null for all of them, so
    /// each later use is null-conditional.
    /// </summary>
    public PatientInfoSidebarSectionViewModel(IStringServiceManager stringServiceManager, IEventAggregator eventAggregator, PatientPhotoViewModel patientPhotoViewModel, PatientNameViewModel patientNameViewModel, PatientExperienceLevelViewModel patientExperienceLevelViewModel, QuestionnaireCommandViewModel questionnaireCommandViewModel) : base(stringServiceManager, null)
    {
      _EventAggregator = eventAggregator;
      this.PatientPhotoViewModel = patientPhotoViewModel;
      this.PatientNameViewModel = patientNameViewModel;
      this.PatientExperienceLevelViewModel = patientExperienceLevelViewModel;
      this.QuestionnaireCommandViewModel = questionnaireCommandViewModel;

    }
    #endregion

    #region Public Methods    

    public override void Initialize()
    {
      base.Initialize();

      AddStrings(typeof(RunTimeStringIDs));

      this.PatientPhotoViewModel?.Initialize();
      this.PatientNameViewModel?.Initialize();
      this.PatientExperienceLevelViewModel?.Initialize();
      this.QuestionnaireCommandViewModel?.Initialize();

      // Subscribing here rather than in the constructor means session events raised before
      // Initialize are not seen, and the flags keep their false defaults until the next event.
      _EventAggregator?.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
    }

    public override void Dispose()
    {
      base.Dispose(); 

      _EventAggregator?.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
      this.PatientPhotoViewModel?.Dispose();
      this.PatientNameViewModel?.Dispose();
      this.PatientExperienceLevelViewModel?.Dispose();
      this.QuestionnaireCommandViewModel?.Dispose();
    }

    private void OnTeleaudiologySession(ITeleAudiologyViewModel arg)
    {
      // A null payload leaves all three flags at their previous values.
      if (arg is not null)
      {
        IsTeleaudiologyOn = arg.IsSessionConnected;
        // The off flags can be true only while connected. For example, connected with
        // IsPatientVideoOn false gives IsPatientVideoOff true, and disconnected gives false
        // whatever the video state.
        IsPatientVideoOff = IsTeleaudiologyOn && arg.IsPatientVideoOn is false;
        IsPatientAudioOff = IsTeleaudiologyOn && arg.IsPatientAudioOn is false;
      }
    }
    #endregion

  }
}
