/*
 * Hosts data logging content and gives XAML a command that sets the chosen observation as the ADL
 * view model's current one, then asks the view model to navigate to the observation chart. It
 * names one region for population.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Commands;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Patient.Views;

public partial class DataLoggingView : ContentPresenter, IRegionsContainer
{
    #region Properties

    public ICommand ShowObservationCommand { get; private set; }

    #endregion

    #region Constructors

    public DataLoggingView() : this(null)
    {
    }

    public DataLoggingView(DataLoggingViewModel viewModel)
    {
        // Built before InitializeComponent because the property raises no change notification, so
        // bindings made during loading would keep a null command.
        ShowObservationCommand = new DelegateCommand<Observation>(ShowObservation);

        DataContext = viewModel;

        InitializeComponent();
    }

    private void ShowObservation(Observation observation)
    {
        if (DataContext is DataLoggingViewModel vm)
        {
            // Navigation still runs when there is no ADL view model; only the selection is
            // skipped.
            if (vm.ADLViewModel != null)
                vm.ADLViewModel.CurrentObservation = observation;

            vm.Navigate("ObservationChart");
        }
    }

    #endregion

    #region IRegionsContainer

    /// <inheritdoc />
    public bool NotAutoPopulate { get; set; }

    /// <inheritdoc />
    public bool IsPopulated { get; set; }

    /// <inheritdoc />
    public IList<string> Regions => new List<string>()
    {
        "DataLoggingChartsContent"
    };

    public bool KeepAlive => false;

    #endregion
}
