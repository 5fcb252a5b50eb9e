/*
 * Keeps a bar chart in step with its view model. The chart is stored and refreshed once its loaded
 * command runs, and every later chart model change refreshes it again. Navigation parameters
 * supply the region to return to, and Dispose detaches the handler and disposes the view model.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Chart;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;

namespace CyveZo.Fuse2.Patient.Views;

public partial class ObservationChartView : IDisposable, INavigationAware
{
    #region Properties

    public ICommand ChartLoadedCommand { get; private set; }
    private BarChart _BarChart;

    #endregion

    #region Constructors

    public ObservationChartView() : this(null)
    {
    }

    public ObservationChartView(ObservationChartViewModel viewModel)
    {
        ChartLoadedCommand = new DelegateCommand<BarChart>(ChartLoaded);

        DataContext = viewModel;

        // With a null view model nothing is subscribed, so the chart is refreshed only on load.
        if (viewModel != null)
            viewModel.ChartModelChanged += ObservationChartViewModel_ChartModelChanged;

        InitializeComponent();
    }

    #endregion

    #region Methods

    private void ChartLoaded(BarChart chart)
    {
        // Each load replaces the stored chart, and a null chart clears it.
        _BarChart = chart;
        _BarChart?.Refresh();
    }

    /// <summary>
    /// Change events raised before the chart loads are ignored because the field is still null; the
    /// refresh on load covers them.
    /// </summary>
    private void ObservationChartViewModel_ChartModelChanged(object sender, EventArgs e)
    {
        _BarChart?.Refresh();
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        if (DataContext is ObservationChartViewModel viewModel)
        {
            // Unsubscribing first stops the view model from keeping this view alive through its
            // event.
            viewModel.ChartModelChanged -= ObservationChartViewModel_ChartModelChanged;
            viewModel.Dispose();
        }
    }

    #endregion

    #region INavigationAware

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        if (navigationContext != null)
        {
            if (DataContext is ObservationChartViewModel viewModel)
            {
                var previousRegion = navigationContext.Parameters["CurrentRegion"];
                // A null value leaves the view model's previous region as it was.
                if (previousRegion != null)
                    viewModel.PreviousRegion = previousRegion.ToString();
            }
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // Always true, so Prism reuses this instance for each request to this view.
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    #endregion
}
