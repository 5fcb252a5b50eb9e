/*
 * Shows the patient's experience level as a localized name. It reads the "ExperienceLevel"
 * preference, finds the value whose Id matches the session patient's level as text, and passes
 * that value's Name to the base GetString to produce an ObjectName. The lookup runs on Initialize
 * and again on every satisfy-progress-completed or experience-level-changed event. The event
 * arguments are ignored, and the level is always re-read from the session. Subscriptions are made
 * in the constructor and removed in Dispose.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.PatientInfo.ViewModels
{
  /// <summary>
  /// Represents the <see cref="IViewModel"/> for the patient experience level
  /// </summary>
  public class PatientExperienceLevelViewModel : BaseViewModel
  {
    private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
    private readonly IPreferenceService _PreferenceService;
    private readonly IEventAggregator _EventAggregator;


    #region Members

    private ObjectName _ExperienceLevel;
    public ObjectName ExperienceLevel
    {
      get { return _ExperienceLevel; }
      private set { SetProperty(ref _ExperienceLevel, value); }
    }

    #endregion


    #region Constructors  
    /// <summary>
    /// Empty constructor
    /// </summary>
    public PatientExperienceLevelViewModel() : this(null, null, null, null)
    {
    }

    /// <summary>
    /// Because the subscriptions happen here rather than in Initialize, an event can refresh
    /// ExperienceLevel before Initialize is ever called. With a null aggregator nothing is
    /// subscribed.
    /// </summary>
    public PatientExperienceLevelViewModel(IFittingAPISessionPropertiesHandler sessionProperties, IPreferenceService preferenceService, IEventAggregator eventAggregator, IStringServiceManager stringServiceManager) : base(stringServiceManager, null)
    {
      _SessionProperties = sessionProperties;
      _PreferenceService = preferenceService;
      _EventAggregator = eventAggregator;

      this._EventAggregator?.GetEvent<SatisfyProgressCompletedEvent>().Subscribe(OnSatisfyProgressCompleted);
      this._EventAggregator?.GetEvent<PatientExperienceLevelChangedEvent>().Subscribe(OnPatientExperienceLevelChanged);
    }

    private void OnPatientExperienceLevelChanged(EventArgs<PreferenceValue> newPatientExperience)
    {
      LoadPatient();
    }

    private void OnSatisfyProgressCompleted(CyveZo.Fuse3.Shared.Common.EventArgs<EarSide> obj)
    {
      LoadPatient();
    }

   
    #endregion

    #region Public Methods    

    /// <summary>
    /// Initialize the component
    /// </summary>
    public override void Initialize()
    {
      LoadPatient();
    }

    public override void Dispose()
    {
      // Unsubscribe is given the same method groups that were subscribed, so Prism can match the
      // handlers and drop them.
      this._EventAggregator?.GetEvent<SatisfyProgressCompletedEvent>().Unsubscribe(OnSatisfyProgressCompleted);
      this._EventAggregator?.GetEvent<PatientExperienceLevelChangedEvent>().Unsubscribe(OnPatientExperienceLevelChanged);
      base.Dispose();
    }

    #endregion

    private void LoadPatient()
    {
      ExperienceLevel = LoadPreferenceExperienceLevelName();
    }

    private ObjectName LoadPreferenceExperienceLevelName()
    {
      var preferenceValue = LoadPreferenceExperienceLevel();
      // When no preference value matched, GetString is handed a null name.
      return GetString(preferenceValue?.Name);
    }

    private PreferenceValue LoadPreferenceExperienceLevel()
    {
      var preference = _PreferenceService?.GetPreference("ExperienceLevel");
      // The null-forgiving operator only silences the compiler. With null session properties, as
      // the parameterless constructor leaves them, this line throws NullReferenceException
      // whenever a load runs.
      var patientExperienceLevel = _SessionProperties!.Patient.ExperienceLevel.ToString();
      // The match ignores case: if the level prints as "New", a value with Id "new" is returned.
      // When nothing matches, or the preference service or preference is null, the result is null.
      return preference?.Values.Find(x => x.Id.Equals(patientExperienceLevel, StringComparison.InvariantCultureIgnoreCase));
    }
  }
}
