/*
 * Drives a data-logging bar chart from its view model. The chart arrives through
 * ChartLoadedCommand, and ChartModelChanged triggers a refresh while the view is loaded. Chart
 * events act only when the region context is an ADLViewModel showing a specific primary chart. For
 * volume over time, x-axis values become day labels. For use time per program, a clicked category
 * index goes to the view model.
 */
using Prism.Commands;
using CyveZo.Fuse2.Controls.Chart;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse2.Patient.Views
{
    public partial class ChartsView : ContentPresenter
    {
        public ICommand ChartLoadedCommand { get; private set; }

        private BarChart _BarChart;

        public ChartsView() : this(null) { }

        public ChartsView(ChartsViewModel viewModel)
        {
            this.ChartLoadedCommand = new DelegateCommand<BarChart>(ChartLoaded);
            this.DataContext = viewModel;
            InitializeComponent();
        }


        private void ChartLoaded(BarChart chart)
        {
            // Each call replaces the stored chart. Refresh runs after the handlers are attached,
            // so labels it formats already go through BarChart_FormatXAxisLabel.
            this._BarChart = chart;
            if (_BarChart != null)
            {
                _BarChart.CategoryClicked -= BarChart_CategoryClicked;
                _BarChart.CategoryClicked += BarChart_CategoryClicked;
                _BarChart.FormatXAxisLabel -= BarChart_FormatXAxisLabel;
                _BarChart.FormatXAxisLabel += BarChart_FormatXAxisLabel;
                _BarChart.Refresh();
            }
        }

        /// <summary>
        /// Loaded removes the chart handlers before adding them, so together with
        /// ChartLoaded each handler stays attached once; Unloaded removes it.
        /// </summary>
        private void ContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ChartsViewModel vm)
            {
                vm.ChartModelChanged -= ChartsViewmodel_ChartModelChanged;
                vm.ChartModelChanged += ChartsViewmodel_ChartModelChanged;
            }
            if (_BarChart != null)
            {
                _BarChart.CategoryClicked -= BarChart_CategoryClicked;
                _BarChart.CategoryClicked += BarChart_CategoryClicked;
                _BarChart.FormatXAxisLabel -= BarChart_FormatXAxisLabel;
                _BarChart.FormatXAxisLabel += BarChart_FormatXAxisLabel;
            }
        }

        private void ContentControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Dropping the model subscription stops refreshes of a chart that is no longer shown.
            if (DataContext is ChartsViewModel vm)
            {
                vm.ChartModelChanged -= ChartsViewmodel_ChartModelChanged;
            }
            if (_BarChart != null)
            {
                _BarChart.CategoryClicked -= BarChart_CategoryClicked;
                _BarChart.FormatXAxisLabel -= BarChart_FormatXAxisLabel;
            }
        }

        private void BarChart_FormatXAxisLabel(object sender, EventArgs e)
        {
            // Both guards must pass: the region context must be an ADLViewModel and its current
            // primary chart the volume-over-time chart. Example: a value of 3 is cast to int and
            // labelled with vm.GetDayString(3).
            if (DataContext is ChartsViewModel vm && vm.RegionContext is ADLViewModel adlViewModel)
            {
                if (adlViewModel.CurrentPrimaryChart == adlViewModel.Charts[ADLChart.VolOverTime])
                {
                    if (e is FormatLabelEventArgs args)
                    {
                        int day = (int)args.Value;
                        args.Label = vm.GetDayString(day);
                    }
                }
            }
        }

        private void BarChart_CategoryClicked(object sender, EventArgs e)
        {
            if (DataContext is ChartsViewModel vm && vm.RegionContext is ADLViewModel adlViewModel)
            {
                // Only clicks on the use-time-per-program chart are forwarded; the category index
                // goes to vm.CategoryClicked as given.
                if (adlViewModel.CurrentPrimaryChart == adlViewModel.Charts[ADLChart.UseTimePerProgram])
                {
                    if (e is CategoryClickedEventArgs args)
                    {
                        vm.CategoryClicked(args.Index);
                    }
                }
            }
        }

        private void ChartsViewmodel_ChartModelChanged(object sender, EventArgs e)
        {
            _BarChart?.Refresh();
        }
    }
}
