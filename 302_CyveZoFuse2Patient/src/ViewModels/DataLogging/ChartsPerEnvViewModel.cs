/*
 * Shows the selected program's use-time-per-environment chart next to a segmented control listing
 * the programs whose Index is at most ADLViewModel.MaxClassifierProgramIndex. Program selection
 * runs both ways: picking a segment sets CurrentProgram on the shared ADLViewModel, and that
 * model's CurrentProgram change comes back to update the segment marks and the chart. The list and
 * chart are rebuilt when the context is set, when it raises DataChanged, when its Programs change
 * and on each navigation to this view. SetChartModel copies the program's chart model into
 * bindable properties and raises ChartModelChanged.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Controls.Navigation;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Windows.Input;
using System.ComponentModel;
using WPF = System.Windows.Controls;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class ChartsPerEnvViewModel : BaseViewModel, INavigationAware, IRegionContextAware<ADLViewModel>
    {
        /// <summary>
        /// Raised only after SetChartModel has copied a non-null chart model.
        /// </summary>
        public event EventHandler ChartModelChanged;

        /// <summary>
        /// Used both as the change name for this view model's Programs property and as the
        /// ADLViewModel property name matched in ADLViewModel_PropertyChanged; both equal
        /// "Programs".
        /// </summary>
        private const string _ProgramsGroupName = "Programs";
        private readonly IRegionManager _RegionManager;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private ChartSeries _ChartSeries;
        private ChartAxis _XAxis;
        private ChartAxis _YAxis;
        private CategoryAxes _Categories;
        private ChartType _ChartType;
        private ObjectName _Title;
        private ADLViewModel _RegionContext;
        private IObjectSegmentedControlViewModel _Programs;

        public ChartSeries ChartSeries
        {
            get
            {
                return _ChartSeries;
            }
            set
            {
                SetProperty(ref _ChartSeries, value, nameof(ChartSeries));
            }
        }
        public ChartAxis XAxis
        {
            get
            {
                return _XAxis;
            }
            set
            {
                SetProperty(ref _XAxis, value, nameof(XAxis));
            }
        }
        public ChartAxis YAxis
        {
            get
            {
                return _YAxis;
            }
            set
            {
                SetProperty(ref _YAxis, value, nameof(YAxis));
            }
        }
        public CategoryAxes Categories
        {
            get
            {
                return _Categories;
            }
            set
            {
                SetProperty(ref _Categories, value, nameof(Categories));
            }
        }
        public ChartType ChartType
        {
            get
            {
                return _ChartType;
            }
            set
            {
                SetProperty(ref _ChartType, value, nameof(ChartType));
            }
        }
        public ObjectName Title
        {
            get
            {
                return _Title;
            }
            set
            {
                SetProperty(ref _Title, value, nameof(Title));
            }
        }

        /// <summary>
        /// Setting a new context moves both subscriptions to it and rebuilds the program list, but
        /// the chart itself is drawn later by DataChanged, a program change or navigation.
        /// </summary>
        public Fuse2.Patient.ViewModels.DataLogging.ADLViewModel RegionContext
        {
            get
            {
                return _RegionContext;
            }
            set
            {
                if (_RegionContext != value)
                {
                    if (_RegionContext != null)
                    {
                        _RegionContext.DataChanged -= ADLViewModel_DataChanged;
                        _RegionContext.PropertyChanged -= ADLViewModel_PropertyChanged;
                    }
                    SetProperty(ref _RegionContext, value, nameof(RegionContext));
                    if (_RegionContext != null)
                    {
                        _RegionContext.DataChanged += ADLViewModel_DataChanged;
                        _RegionContext.PropertyChanged += ADLViewModel_PropertyChanged;
                        PopulatePrograms();
                    }
                }
            }
        }

        public IObjectSegmentedControlViewModel Programs
        {
            get
            {
                return _Programs;
            }

            set
            {
                SetProperty(ref _Programs, value, _ProgramsGroupName);
            }
        }

        public ICommand CloseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Passes null for every service; with a null region manager Close does nothing.
        /// </summary>
        public ChartsPerEnvViewModel() 
            : this(null, null, null)
        {

        }

        public ChartsPerEnvViewModel(IStringServiceManager stringService, IRegionManager regionManager,
                                     IControlsExtendedFactory controlsExtendedFactory)
            : base(stringService)
        {
            _RegionManager = regionManager;
            _ControlsExtendedFactory = controlsExtendedFactory;
            // StackedBar is the default until a program's chart model supplies its own type.
            ChartType = ChartType.StackedBar;
            CloseCommand = new DelegateCommand(Close);
        }

        private void Close()
        {
            // Navigates the "DataLoggingChartsContent" region back to "ChartsView".
            _RegionManager?.RequestNavigate("DataLoggingChartsContent", "ChartsView");
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                // With no context yet, this creates the segmented control and leaves it empty.
                PopulatePrograms();
                this.IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Only unsubscribes; the shared context is left undisposed and stays usable by others.
            if (_RegionContext != null)
            {
                _RegionContext.DataChanged -= ADLViewModel_DataChanged;
                _RegionContext.PropertyChanged -= ADLViewModel_PropertyChanged;
            }
        }

        private void ADLViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (RegionContext is not null)
            {
                switch (e.PropertyName)
                {
                    // A new program collection is rebuilt into segments before the chart is
                    // redrawn, so the chart matches the listed selection.
                    case _ProgramsGroupName:
                        PopulatePrograms();
                        SetChartModel();
                        break;
                    // Only updates the selection marks instead of rebuilding, since the list of
                    // programs is unchanged.
                    case nameof(RegionContext.CurrentProgram):
                        SelectCurrentProgram();
                        SetChartModel();
                        break;
                }
            }
        }

        /// <summary>
        /// Set Chart model
        /// </summary>
        public void SetChartModel()
        {
            // The chart model of the current program may still be null.
            BaseChartModel ChartModel = RegionContext?.CurrentProgram?.UseTimePerProgramPerEnvChartModel;
            if (ChartModel != null)
            {
                // The properties are assigned one by one, each raising its own change, and
                // ChartModelChanged follows once all of them hold the new model.
                this.ChartType = ChartModel.ChartType;
                this.ChartSeries = ChartModel.Series;
                this.Categories = ChartModel.Categories;
                this.YAxis = ChartModel.YAxis;
                this.XAxis = ChartModel.XAxis;
                this.Title = ChartModel.Title;
                OnChartModelChanged();
            }
        }

        private void ADLViewModel_DataChanged(object sender, EventArgs e)
        {
            PopulatePrograms();
            SetChartModel();
        }

        /// <summary>
        /// The segmented control is created once and then reused: later calls clear its items and
        /// refill them from the context.
        /// </summary>
        private void PopulatePrograms()
        {
            if (Programs == null)
            {
                Programs = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
                // The selection command is attached only when the control is created, so it
                // survives later rebuilds.
                Programs.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<Program>>(SetCurrentProgram);
            }
            else
            {
                Programs.ItemsSource.Clear();
            }

            RegionContext?.Programs.ForEach(program =>
            {
                // Filters out programs above MaxClassifierProgramIndex; for example, indexes 0 to
                // 4 are listed and 5 is skipped.
                if (program.Index <= ADLViewModel.MaxClassifierProgramIndex)
                {
                    var segmentedItemViewModel = _ControlsExtendedFactory.CreateSegmentedItemViewModel<Program>();
                    segmentedItemViewModel.DisplayContent = new ObjectName { StringValue = program.Name };
                    segmentedItemViewModel.Content = program;
                    // Selection is by instance equality with CurrentProgram, so a program with the
                    // same name but a different instance is not marked.
                    segmentedItemViewModel.IsSelected = program == RegionContext.CurrentProgram;
                    Programs.AddItem(segmentedItemViewModel);
                }
            });
        }

        /// <summary>
        /// Writes the picked program back to the context; a null item clears CurrentProgram. The
        /// resulting CurrentProgram change returns through ADLViewModel_PropertyChanged to update
        /// marks and the chart.
        /// </summary>
        private void SetCurrentProgram(ISegmentedItemViewModel<Program> program)
        {
            if (RegionContext != null)
            {
                RegionContext.CurrentProgram = program?.Content;
            }
        }

        private void SelectCurrentProgram()
        {
            if (Programs?.ItemsSource != null)
            {
                foreach (ISegmentedItemViewModel<Program> program in Programs.ItemsSource)
                {
                    // Selection is matched on Content, as set by PopulatePrograms; items
                    // whose Content is not a Program are left as they are.
                    if (program.Content is Program value)
                    {
                        program.IsSelected = RegionContext?.CurrentProgram == value;
                    }
                }
            }
        }

        /// <summary>
        /// Always true, so navigation reuses this existing instance instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        /// <summary>
        /// Rebuilds the list and chart on every arrival, so data that changed while the view was
        /// away is shown.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            PopulatePrograms();
            SetChartModel();
        }

        protected virtual void OnChartModelChanged()
        {
            // Listeners get null event args and read the chart properties from this view model.
            ChartModelChanged?.Invoke(this, null);
        }
    }
}
