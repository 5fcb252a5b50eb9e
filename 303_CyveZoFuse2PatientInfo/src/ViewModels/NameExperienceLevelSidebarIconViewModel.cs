/*
 * Composite view model for the closed-sidebar name/experience icon. It holds a patient-name child
 * and an experience-level child and forwards Initialize and Dispose to each, always after the base
 * call. Either child may be null, as the parameterless constructor passes both as null, and the
 * null-conditional calls then skip that child.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.PatientInfo.ViewModels
{
  /// <summary>
  /// Representa el <see cref="IViewModel"/> para la Vista de Nombre/Experiencia del paciente del ícono del Sidebar
  /// </summary>
  public class NameExperienceLevelSidebarIconViewModel : BaseViewModel
  {
    #region Members

    private PatientNameViewModel _PatientNameViewModel;
    private PatientExperienceLevelViewModel _PatientExperienceLevelViewModel;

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

    #endregion

    #region Constructors    

    public NameExperienceLevelSidebarIconViewModel() : this(null, null)
    {

    }

    /// <summary>
    /// The base receives null for both of its arguments, so this view model gets no dependencies of
    /// its own beyond the two children.
    /// </summary>
    public NameExperienceLevelSidebarIconViewModel(PatientNameViewModel patientNameViewModel, PatientExperienceLevelViewModel patientExperienceLevelViewModel) : base(null, null)
    {
      this.PatientNameViewModel = patientNameViewModel;
      this.PatientExperienceLevelViewModel = patientExperienceLevelViewModel;
    }
    #endregion

    #region Public Methods    

    public override void Initialize()
    {
      base.Initialize();

      this.PatientNameViewModel?.Initialize();
      this.PatientExperienceLevelViewModel?.Initialize();

    }

    /// <summary>
    /// The children are injected rather than created here, yet this method disposes them, so any
    /// other holder of the same instances is left with disposed objects.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();

      this.PatientNameViewModel?.Dispose();
      this.PatientExperienceLevelViewModel?.Dispose();
    }
    #endregion
  }
}
