using Prism.Regions;
using CyveZo.Fuse2.PatientInfo.ViewModels;
using System.Windows.Controls;

namespace CyveZo.Fuse2.PatientInfo.Views
{
  /// <summary>
  /// Representa la vista del ícono del sidebar para la funcionalidad Quetionnaire
  /// </summary>
  [ViewSortHint("2")]
  public partial class QuestionnaireSidebarIconView : ContentPresenter
  {
    /// <summary>
    /// This view does not implement IRegionMemberLifetime, so it follows the region's default
    /// lifetime. Passing null leaves the DataContext inherited.
    /// </summary>
    public QuestionnaireSidebarIconView() : this(null)
    {

    }

    public QuestionnaireSidebarIconView(QuestionnaireSidebarIconViewModel viewModel)
    {
      if (viewModel != null)
        this.DataContext = viewModel;

      InitializeComponent();
    }
  }
}
