using CyveZo.Fuse2.PatientInfo.ViewModels;

namespace CyveZo.Fuse2.PatientInfo.Views
{
  /// <summary>
  /// The questionnaire dialog the module registers, bound to its view model.
  /// </summary>
  public partial class QuestionnaireView
  {
    public QuestionnaireView(QuestionnaireViewModel viewModel)
    {
      DataContext = viewModel;
      InitializeComponent();
    }
  }
}
