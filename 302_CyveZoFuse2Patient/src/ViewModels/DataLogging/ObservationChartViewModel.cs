/*
 * Shows the chart that belongs to the ADLViewModel's current observation, copying the chart type,
 * series, categories and both axes from that observation's related chart model. The ADLViewModel
 * arrives as the region context. A copy is made when the context is set, when Initialize runs, and
 * whenever the context raises a change of CurrentObservation. Each copy raises ChartModelChanged.
 * Close sends the charts region back to the binaural view or the general charts view.
 */
using System;
using System.Windows.Input;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class ObservationChartViewModel :
        BaseViewModel, IRegionContextAware<ADLViewModel>
    {
        private readonly IRegionManager _RegionManager;

        private ChartSeries _ChartSeries;
        private ChartAxis _XAxis;
        private ChartAxis _YAxis;
        private CategoryAxes _Categories;
        private ChartType _ChartType;
        private ADLViewModel _RegionContext;

        public event EventHandler ChartModelChanged;

        public ChartSeries ChartSeries
        {
            get { return _ChartSeries; }
            set { SetProperty(ref _ChartSeries, value); }
        }

        public ChartAxis XAxis
        {
            get { return _XAxis; }
            set { SetProperty(ref _XAxis, value); }
        }

        public ChartAxis YAxis
        {
            get { return _YAxis; }
            set { SetProperty(ref _YAxis, value); }
        }

        public CategoryAxes Categories
        {
            get { return _Categories; }
            set { SetProperty(ref _Categories, value); }
        }

        public ChartType ChartType
        {
            get { return _ChartType; }
            set { SetProperty(ref _ChartType, value); }
        }

        /// <summary>
        /// Assigning the same instance does nothing, so the handler is never attached twice. The
        /// old context is unhooked before the swap. Setting null only unhooks, and the chart
        /// properties keep their last values.
        /// </summary>
        public ADLViewModel RegionContext
        {
            get { return _RegionContext; }
            set
            {
                if (_RegionContext != value)
                {
                    if (_RegionContext != null)
                    {
                        _RegionContext.PropertyChanged -= ADLViewModel_PropertyChanged;
                    }

                    SetProperty(ref _RegionContext, value);

                    if (_RegionContext != null)
                    {
                        _RegionContext.PropertyChanged += ADLViewModel_PropertyChanged;
                        SetChartModel();
                    }
                }
            }
        }

        /// <summary>
        /// Other ADLViewModel property changes do not touch the chart.
        /// </summary>
        private void ADLViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ADLViewModel.CurrentObservation):
                    SetChartModel();
                    break;
            }
        }

        /// <summary>
        /// Decides where Close returns to; "BinauralProcessing" is the only value handled
        /// specially.
        /// </summary>
        public string PreviousRegion { get; set; }

        /// <summary>
        /// Properties that are used by the View
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        public ObservationChartViewModel()
            : this(null)
        {

        }

        /// <summary>
        /// The chart type starts as Line and is replaced once a chart model is copied.
        /// </summary>
        public ObservationChartViewModel(IRegionManager regionManager)
            : base()
        {
            _RegionManager = regionManager;
            ChartType = ChartType.Line;
            CloseCommand = new DelegateCommand(Close);
        }

        /// <summary>
        /// The chart model is copied only on the first call; later calls do nothing.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                SetChartModel();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Removes the hook from the context so it no longer calls into a disposed view model.
            if (_RegionContext != null)
            {
                _RegionContext.PropertyChanged -= ADLViewModel_PropertyChanged;
            }
        }

        private void Close()
        {
            // Built through the parameterless constructor, the view model has no region manager,
            // and Close does nothing.
            if (_RegionManager != null)
            {
                if (PreviousRegion == "BinauralProcessing")
                {
                    _RegionManager.RequestNavigate("DataLoggingChartsContent", "BinauralProcessingView");
                }
                else
                {
                    _RegionManager.RequestNavigate("DataLoggingChartsContent", "ChartsView");
                }
            }
        }

        protected virtual void OnChartModelChanged()
        {
            // The event is raised with this as sender and null arguments.
            ChartModelChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Sets the values for ChartType, ChartSeries, Categories, YAxis, XAxis
        /// based on the RelatedChartModel property of CurrentObservation property of RegionContext
        /// </summary>
        public void SetChartModel()
        {
            var chartModel = this.RegionContext?.CurrentObservation?.RelatedChartModel;

            // If the context, its current observation or that observation's chart model is null,
            // every chart property keeps its value and ChartModelChanged is not raised.
            if (chartModel != null)
            {
                ChartType = chartModel.ChartType;
                ChartSeries = chartModel.Series;
                Categories = chartModel.Categories;
                YAxis = chartModel.YAxis;
                XAxis = chartModel.XAxis;

                OnChartModelChanged();
            }

        }
    }
}
