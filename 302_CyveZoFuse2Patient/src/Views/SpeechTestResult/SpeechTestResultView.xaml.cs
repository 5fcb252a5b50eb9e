/*
 * Attaches the speech test result view model as data context and loads the XAML. It also defines
 * fixed names and integer bounds.
 */
using CyveZo.Fuse2.Patient.ViewModels.SpeechTestResult;

namespace CyveZo.Fuse2.Patient.Views.SpeechTestResult;

/// <summary>
/// Interaction logic for SpeechTestResultView.xaml
/// </summary>
public partial class SpeechTestResultView
{
    private const string WR = "WR";
    private const string SNR = "SNR";
    /// <summary>
    /// The bounds give 0 to 100 for WR and -40 to 40 for SNR.
    /// </summary>
    private const int WR_MIN = 0;
    private const int WR_MAX = 100;
    private const int SNR_MIN = -40;
    private const int SNR_MAX = 40;

    public SpeechTestResultView() : this(null)
    {
    }

    public SpeechTestResultView(SpeechTestResultViewModel viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();
    }
}
