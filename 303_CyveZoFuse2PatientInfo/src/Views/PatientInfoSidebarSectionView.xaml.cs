using Prism.Regions;
using CyveZo.Fuse2.PatientInfo.ViewModels;

namespace CyveZo.Fuse2.PatientInfo.Views
{
  /// <summary>
  /// Representa la vista del Sidebar con el menú de información del paciente opened
  /// </summary>
  public partial class PatientInfoSidebarSectionView : IRegionMemberLifetime
  {

    private bool _KeepAlive;

    public bool KeepAlive
    {
      get { return _KeepAlive; }
      private set { _KeepAlive = value; }
    }

    /// <summary>
    /// With no view model, the view keeps whatever DataContext it inherits.
    /// </summary>
    public PatientInfoSidebarSectionView() : this(null)
    {

    }

    public PatientInfoSidebarSectionView(PatientInfoSidebarSectionViewModel viewModel)
    {
      // Prism keeps the panel in its region after deactivation only while this stays true.
      KeepAlive = true;

      if (viewModel != null)
        this.DataContext = viewModel;

      InitializeComponent();
    }

    private void Kill()
    {
      KeepAlive = false;
    }
  }
}
