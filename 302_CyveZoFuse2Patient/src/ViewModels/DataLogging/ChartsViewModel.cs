/*
 * Presents data-logging charts and per-ear total use time for a shared ADLViewModel that Prism
 * supplies as the region context. When a context is assigned, the class subscribes to its
 * DataChanged event, and each change refreshes the use-time strings and reloads the context's
 * current primary chart. SetChartModel copies a chart model into bindable properties and then
 * raises ChartModelChanged. When a category is clicked, the matching program is stored on the
 * shared context and the charts region navigates to the per-environment view. Dispose detaches
 * from the context and also disposes it.
 */
using System;
using System.Linq;
using CyveZo.Fuse2.Controls.Chart.Support;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.Controls.Chart;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class ChartsViewModel : BaseViewModel, INavigationAware, IRegionContextAware<ADLViewModel>
    {
        #region Private Fields
        // Field variables.
        private string _StartDateRight = string.Empty;
        private string _StartDateLeft = string.Empty;
        private string _TotalUseTimeRight = string.Empty;
        private string _TotalUseTimeLeft = string.Empty;
        #endregion // Private Fields

        #region Private Fields
        // Field variables.
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        #endregion // Private Fields


        #region Public Methods
        /// <summary>
        /// Maps one of four day values to a localized label: 21 gives the Today string, 14 gives
        /// Day7, 7 gives Day14 and 0 gives Day21. Any other value falls through the switch and
        /// returns null.
        /// </summary>
        public ObjectName GetDayString(int day)
        {
            ObjectName result = null;
            switch (day)
            {
                case 21:
                    result = GetString(ADLLocalStrings.Today);
                    break;
                case 14:
                    result = GetString(ADLLocalStrings.Day7);
                    break;
                case 7:
                    result = GetString(ADLLocalStrings.Day14);
                    break;
                case 0:
                    result = GetString(ADLLocalStrings.Day21);
                    break;
            }
            return result;
        }
        #endregion // Public Methods

        #region Public Events

        public event EventHandler ChartModelChanged;

        #endregion // Public Events

        #region Protected Events
        /// <summary>
        /// The handler is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation. Subscribers receive null as their EventArgs,
        /// not EventArgs.Empty.
        /// </summary>
        protected virtual void OnChartModelChanged()
        {
            EventHandler handler = ChartModelChanged;
            if (handler != null)
            {
                handler(this, null);
            }
        }
        #endregion // Protected Events

        #region Public Properties

        // Backing fields for observable properties.
        private ChartSeries _ChartSeries;
        public ChartSeries ChartSeries
        {
            get
            {
                return _ChartSeries;
            }
            set
            {
                SetProperty(ref _ChartSeries, value);
            }
        }

        private ChartAxis _XAxis;
        public ChartAxis XAxis
        {
            get
            {
                return _XAxis;
            }
            set
            {
                SetProperty(ref _XAxis, value);
            }
        }

        private ChartAxis _YAxis;
        public ChartAxis YAxis
        {
            get
            {
                return _YAxis;
            }
            set
            {
                SetProperty(ref _YAxis, value);
            }
        }

        private CategoryAxes _Categories;
        public CategoryAxes Categories
        {
            get
            {
                return _Categories;
            }
            set
            {
                SetProperty(ref _Categories, value);
            }
        }

        private ChartType _ChartType;
        public ChartType ChartType
        {
            get
            {
                return _ChartType;
            }
            set
            {
                SetProperty(ref _ChartType, value);
            }
        }

        private ObjectName _Title;
        public ObjectName Title
        {
            get
            {
                return _Title;
            }
            set
            {
                SetProperty(ref _Title, value);
            }
        }

        private ADLViewModel _RegionContext;
        public ADLViewModel RegionContext
        {
            get
            {
                return _RegionContext;
            }
            set
            {
                // Assigning the same context again does nothing, so the handler is not attached
                // twice.
                if (_RegionContext != value)
                {
                    if (_RegionContext != null)
                    {
                        // Detaching from the old context first keeps a replaced context from still
                        // driving updates on this view model.
                        _RegionContext.DataChanged -= ADLViewModel_DataChanged;
                    }
                    SetProperty(ref _RegionContext, value);
                    if (_RegionContext != null)
                    {
                        _RegionContext.DataChanged += ADLViewModel_DataChanged;
                        // Use-time strings are filled as soon as a context arrives, before its
                        // first DataChanged event.
                        SetTotalUseTime();
                    }
                }
            }
        }

        public string StartDateRight
        {
            get
            {
                return _StartDateRight;
            }
            set
            {
                SetProperty(ref _StartDateRight, value);
            }
        }

        public string StartDateLeft
        {
            get
            {
                return _StartDateLeft;
            }
            set
            {
                SetProperty(ref _StartDateLeft, value);
            }
        }

        public string TotalUseTimeRight
        {
            get
            {
                return _TotalUseTimeRight;
            }
            set
            {
                SetProperty(ref _TotalUseTimeRight, value);
            }
        }

        public string TotalUseTimeLeft
        {
            get
            {
                return _TotalUseTimeLeft;
            }
            set
            {
                SetProperty(ref _TotalUseTimeLeft, value);
            }
        }

        #endregion // Public Properties

        #region Constructors
        /// <summary>
        /// GetDayString looks up the keys declared in ADLLocalStrings, and the constructor passes
        /// that type to AddStrings.
        /// </summary>
        public ChartsViewModel(IStringServiceManager stringService, IRegionManager regionManager, IFittingAPISessionPropertiesHandler sessionProperties) : base(stringService)
        {
            _RegionManager = regionManager;
            _SessionProperties = sessionProperties;
            AddStrings(typeof(ADLLocalStrings));
        }
        #endregion // Constructors

        #region Override Methods
        public override void Initialize()
        {
            // Repeated calls do nothing until Dispose clears IsInitialized.
            if (!IsInitialized)
            {
                base.Initialize();
                SetTotalUseTime();
                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            // This class treats the region context as its own to dispose, not merely to
            // unsubscribe from. After disposal the field is nulled directly, bypassing the setter
            // and its notifications.
            if (_RegionContext != null)
            {
                _RegionContext.DataChanged -= ADLViewModel_DataChanged;
                _RegionContext.Dispose();
                _RegionContext = null;
            }
            IsInitialized = false;
            base.Dispose();
        }
        #endregion // Override Methods


        #region Public Methods
        public void SetChartModel(BaseChartModel chartModel)
        {
            // A null model is ignored, so the properties keep the previous chart and no
            // ChartModelChanged event is raised.
            if (chartModel != null)
            {
                ChartType = chartModel.ChartType;
                ChartSeries = chartModel.Series;
                Categories = chartModel.Categories;
                YAxis = chartModel.YAxis;
                XAxis = chartModel.XAxis;
                Title = chartModel.Title;
                OnChartModelChanged();
            }
        }

        public void CategoryClicked(int categoryIndex)
        {
            // Drill-down happens only if the active product on at least one side reports
            // IsEVFTSupported as true. A null anywhere along either chain counts as false.
            if (_SessionProperties?.RightActiveProduct?.ProductStore?.IsEVFTSupported == true ||
                _SessionProperties?.LeftActiveProduct?.ProductStore?.IsEVFTSupported == true)
            {
                // If RegionContext or Programs is null, the lifted comparison with a null Count is
                // false, so the click is ignored.
                if (categoryIndex >= 0 && categoryIndex < RegionContext?.Programs?.Count)
                {
                    Program program = RegionContext.Programs[categoryIndex];
                    // Programs whose Index is above ADLViewModel.MaxClassifierProgramIndex cannot
                    // be opened.
                    if (program.Index <= ADLViewModel.MaxClassifierProgramIndex)
                    {
                        // The selected program is stored on the shared context before navigation
                        // is requested.
                        RegionContext.CurrentProgram = program;

                        _RegionManager.RequestNavigate("DataLoggingChartsContent", "ChartsPerEnvView");
                    }
                }
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this existing instance for every navigation request
            // to this view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each arrival reloads the chart from the context's current primary chart. A null
            // chart leaves the current display unchanged.
            if (RegionContext?.CurrentPrimaryChart != null)
            {
                SetChartModel(RegionContext.CurrentPrimaryChart);
            }
        }
        #endregion // Public Methods

        #region Private Event Handlers
        private void ADLViewModel_DataChanged(object sender, EventArgs e)
        {
            if (RegionContext != null)
            {
                SetTotalUseTime();
                // CurrentPrimaryChart may be null, in which case SetChartModel ignores it and the
                // old chart stays.
                SetChartModel(RegionContext.CurrentPrimaryChart);
            }
        }
        #endregion // Private Event Handlers

        #region Private Methods
        private void SetTotalUseTime()
        {
            if (RegionContext != null)
            {
                // Math.Round with no mode uses banker's rounding, so 12.5 hours shows as "12" and
                // 13.5 shows as "14". The value is formatted with the invariant culture. A side
                // with no data shows an empty string.
                TotalUseTimeRight = RegionContext.DataLoggingRight != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", System.Convert.ToInt32(Math.Round(RegionContext.DataLoggingRight.TotalUseTime))) : string.Empty;
                TotalUseTimeLeft = RegionContext.DataLoggingLeft != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", System.Convert.ToInt32(Math.Round(RegionContext.DataLoggingLeft.TotalUseTime))) : string.Empty;
            }
        }
        #endregion // Private Methods

        #region Local Data
        /// <summary>
        /// Holds string-service keys, not display text. They are resolved through GetString.
        /// </summary>
        private static class ADLLocalStrings
        {
            public const string DataLogging = "2870";
            public const string Start = "2890";
            public const string Reset = "2891";
            public const string Off = "2892";
            public const string RealTimeData = "9210";
            public const string Since = "3996";
            public const string TotalUseTime = "1871";
            public const string AverageUseTimePerDay = "3995";
            public const string Day21 = "1835";
            public const string Day14 = "1842";
            public const string Day7 = "1849";
            public const string Today = "1855";
            public const string Hours = "3807";
            public const string ModeToolTip = "9413";
            public const string CrosUnavailableContent = "11014";
        }
        #endregion // Local Data
    }
}
