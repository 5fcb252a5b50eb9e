using Prism.Regions;
using CyveZo.Fuse2.PatientInfo.ViewModels;

namespace CyveZo.Fuse2.PatientInfo.Views
{
  /// <summary>
  /// Representa la vista del ícono del sidebar cerrado cuando está el banner Name/Experience Level abierto
  /// </summary>
  [ViewSortHint("1")]
  public partial class NameExperienceLevelSidebarIconView : IRegionMemberLifetime
  {
    #region Members

    private bool _KeepAlive;

    #endregion

    #region Public Members    

    public bool KeepAlive
    {
      get { return _KeepAlive; }
      private set { _KeepAlive = value; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Inicializa una nueva instancia de la clase <see cref="NameExperienceLevelSidebarIconView"/>.
    /// </summary>
    public NameExperienceLevelSidebarIconView(NameExperienceLevelSidebarIconViewModel viewModel)
    {
      // Prism keeps this view in its region after deactivation only while this is true. The
      // private setter means only this class can change it.
      KeepAlive = true;

      // This is set before InitializeComponent so XAML bindings see it. A null view model leaves
      // the inherited DataContext.
      if (viewModel != null)
        this.DataContext = viewModel;

      InitializeComponent();    
    }

    #endregion
  }
}
