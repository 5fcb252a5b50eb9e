/*
 * Refreshes a bar chart whenever the per-environment view model raises ChartModelChanged. The
 * chart arrives through ChartLoadedCommand, the model subscription is made in the constructor, and
 * Dispose removes it and disposes the model.
 */
using Prism.Commands;
using CyveZo.Fuse2.Controls.Chart;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse2.Patient.Views
{
    public partial class ChartsPerEnvView : ContentPresenter, IDisposable
    {
        public ICommand ChartLoadedCommand { get; private set; }

        private BarChart _BarChart;

        public ChartsPerEnvView() : this(null) { }

        public ChartsPerEnvView(ChartsPerEnvViewModel viewModel)
        {
            ChartLoadedCommand = new DelegateCommand<BarChart>(ChartLoaded);
            this.DataContext = viewModel;
            if (viewModel != null)
            {
                viewModel.ChartModelChanged += ChartsPerEnvViewModel_ChartModelChanged;
            }
            InitializeComponent();
        }

        private void ChartLoaded(BarChart chart)
        {
            // Only the first chart is kept and refreshed; later calls leave _BarChart unchanged,
            // even with another instance.
            if (_BarChart is null)
            {
                _BarChart = chart;
                _BarChart?.Refresh();
            }

        }

        private void ChartsPerEnvViewModel_ChartModelChanged(object sender, EventArgs e)
        {
            _BarChart?.Refresh();
        }

        public void Dispose()
        {
            // Reading DataContext means a view built without a view model has nothing to undo.
            if (DataContext is ChartsPerEnvViewModel vm)
            {
                vm.ChartModelChanged -= ChartsPerEnvViewModel_ChartModelChanged;
                vm.Dispose();
            }
        }
    }
}
