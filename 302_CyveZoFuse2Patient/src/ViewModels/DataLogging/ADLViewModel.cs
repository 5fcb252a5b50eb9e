/*
 * Holds the shared data-logging state that the other view models in this document take as their
 * region context. That state covers one DataLoggingBase per ear side, the program list with its
 * selected program, history items, charts, bass figures, beam-forming values and the NoData
 * message. Each side's PropertyChanged is forwarded, so the combined IsDataValid and
 * IsBothSidesConnected properties are re-announced when either side changes. Most other properties
 * are stored values that callers set. DataChanged, LoadingStart and LoadingComplete fire only
 * through Refresh, LoadStart and LoadComplete. Initialize creates the collections and NoData
 * before use, and Dispose unsubscribes from and disposes both sides.
 */
using Prism.Mvvm;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.Common;
using System;
using System.ComponentModel;
using System.Linq;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    /// <summary>
    /// Data Logging View Model
    /// </summary>


    public class ADLViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised by Refresh; listeners rebuild their displays from this model's current values
        /// rather than from event data, since the args are null.
        /// </summary>
        public event EventHandler DataChanged;
        protected virtual void OnDataChanged()
        {
            DataChanged?.Invoke(this, null);
        }

        public event EventHandler LoadingComplete;
        protected virtual void OnLoadingComplete()
        {
            LoadingComplete?.Invoke(this, null);
        }

        /// <summary>
        /// Raised by LoadStart and paired with LoadingComplete, so listeners can bracket a load.
        /// </summary>
        public event EventHandler LoadingStart;
        protected virtual void OnLoadingStart()
        {
            LoadingStart?.Invoke(this, null);
        }

        /// <summary>
        /// Defaults to ADLSourceType.HI until a caller sets another source.
        /// </summary>
        private ADLSourceType _DataLoggingSource = ADLSourceType.HI;

        public ADLSourceType DataLoggingSource
        {
            get
            {
                return _DataLoggingSource;
            }
            set
            {
                // The extra notifications are only raised when SetProperty reports that the value
                // actually changed, so setting the same source again stays silent.
                if (SetProperty(ref _DataLoggingSource, value, nameof(DataLoggingSource)))
                {
                    RaisePropertyChanged(nameof(DataLoggingSource));
                    RaisePropertyChanged(nameof(AreObservationsAvailable));
                }
            }
        }

        public ObservationsCollection Observations 
        {
            get
            {
                return _Observations;
            }

            set
            {
                SetProperty(ref _Observations, value, nameof(Observations));
            }
        }

        public Observation CurrentObservation
        {
            get
            {
                return _CurrentObservation;
            }

            set
            {
                SetProperty(ref _CurrentObservation, value, nameof(CurrentObservation));
            }
        }

        /// <summary>
        /// The right side's data-logging model; the setter moves the PropertyChanged subscription
        /// from the old instance to the new one so only the current side is listened to.
        /// </summary>
        public DataLoggingBase DataLoggingRight
        {
            get
            {
                return _DataLoggingRight;
            }
            set
            {
                // Skipping equal values avoids unsubscribing and resubscribing the same handler,
                // which would otherwise be harmless but pointless work.
                if (_DataLoggingRight != value)
                {
                    if (_DataLoggingRight != null)
                    {
                        _DataLoggingRight.PropertyChanged -= DataLoggingBase_PropertyChanged;
                    }

                    SetProperty(ref _DataLoggingRight, value, nameof(DataLoggingRight));

                    if (_DataLoggingRight != null)
                    {
                        _DataLoggingRight.PropertyChanged += DataLoggingBase_PropertyChanged;
                    }

                    // IsDataValid is derived from both sides, so replacing either side can change
                    // it even though no side raised an event.
                    RaisePropertyChanged(nameof(IsDataValid));
                }
            }
        }

        /// <summary>
        /// Mirrors DataLoggingRight for the left side, with the same unsubscribe, set, subscribe
        /// and re-announce order.
        /// </summary>
        public DataLoggingBase DataLoggingLeft
        {
            get
            {
                return _DataLoggingLeft;
            }
            set
            {
                if (_DataLoggingLeft != value)
                {
                    if (_DataLoggingLeft != null)
                    {
                        _DataLoggingLeft.PropertyChanged -= DataLoggingBase_PropertyChanged;
                    }

                    SetProperty(ref _DataLoggingLeft, value, nameof(DataLoggingLeft));

                    if (_DataLoggingLeft != null)
                    {
                        _DataLoggingLeft.PropertyChanged += DataLoggingBase_PropertyChanged;
                    }

                    RaisePropertyChanged(nameof(IsDataValid));
                }
            }
        }

        /// <summary>
        /// Shared handler for both sides; it does not check which side raised the change because
        /// both derived properties read the two sides anew.
        /// </summary>
        private void DataLoggingBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDataValid":
                    RaisePropertyChanged(nameof(IsDataValid));
                    break;
                case "IsConnected":
                    // IsConnected on either side feeds IsBothSidesConnected, which
                    // BinauralProcessingViewModel listens for by name.
                    RaisePropertyChanged(nameof(IsBothSidesConnected));
                    break;
            }
        }
         

        public HistoricItemsCollection History
        {
            get;
            set;
        }

        /// <summary>
        /// Null items are ignored, and History is created on first use if Initialize has not run
        /// yet. HasHistory is not re-announced here; Refresh does that.
        /// </summary>
        public void AddHistoryItem(HistoricItem item)
        {
            if (item != null)
            {
                if (History == null)
                {
                    History = new HistoricItemsCollection();
                }
                History.Add(item);
            }
        }

        public HistoricItem CurrentHistoricItem
        {
            get { return _CurrentHistoricItem; }
            set { SetProperty(ref _CurrentHistoricItem, value, nameof(CurrentHistoricItem)); }
        }

        public bool IsCloudEnabled
        {
            get
            {
                return _IsCloudEnabled;
            }
            set
            {
                SetProperty(ref _IsCloudEnabled, value, nameof(IsCloudEnabled));
            }
        }

        public bool IsCloudAvailable
        {
            get
            {
                return _IsCloudAvailable;
            }
            set
            {
                SetProperty(ref _IsCloudAvailable, value, nameof(IsCloudAvailable));
            }
        }

        public bool IsCrosEnabled
        {
            get
            {
                return _IsCrosEnabled;
            }
            set
            {
                SetProperty(ref _IsCrosEnabled, value, nameof(IsCrosEnabled));
            }
        }

        public EarSide TxSide
        {
            get
            {
                return _TxSide;
            }
            set
            {
                SetProperty(ref _TxSide, value, nameof(TxSide));
            }
        }

        /// <summary>
        /// Needs at least two entries: null History or one item gives false, and two items give
        /// true.
        /// </summary>
        public bool HasHistory
        {
            get
            {
                return History?.Count > 1;
            }
        }

        public ObjectName NoData
        {
            get
            {
                return _NoData;
            }
            set
            {
                SetProperty(ref _NoData, value, nameof(NoData));
            }
        }

        public bool AreObservationsAvailable
        {
            get
            {
                return _AreObservationsAvailable;
            }
            set
            {
                SetProperty(ref _AreObservationsAvailable, value, nameof(AreObservationsAvailable));
            }
        }


        public ChartsDictionary Charts
        {
            get;
            set;
        }

        public bool IsBassDataValid
        {
            get
            {
                return _IsBassDataValid;
            }
            set
            {
                SetProperty(ref _IsBassDataValid, value, nameof(IsBassDataValid));
            }
        }

        /// <summary>
        /// True if either side reports valid data, so one connected side with valid data is enough.
        /// Null sides count as invalid.
        /// </summary>
        public bool IsDataValid
        {
            get
            {
                return DataLoggingRight?.IsDataValid == true || DataLoggingLeft?.IsDataValid == true;
            }
        }

        /// <summary>
        /// Unlike IsDataValid, this requires both sides to be present and connected.
        /// </summary>
        public bool IsBothSidesConnected
        {
            get
            {
                return DataLoggingLeft?.IsConnected == true && DataLoggingRight?.IsConnected == true;
            }
        }

        public double TotalBassUseTime
        {
            get
            {
                return _TotalBassUseTime;
            }
            set
            {
                SetProperty(ref _TotalBassUseTime, value, nameof(TotalBassUseTime));
            }
        }

        public BaseChartModel CurrentPrimaryChart
        {
            get
            {
                return _CurrentPrimaryChart;
            }
            set
            {
                SetProperty(ref _CurrentPrimaryChart, value, nameof(CurrentPrimaryChart));
            }
        }

        public double DirDirVal
        {
            set
            {
                SetProperty(ref _DirDirVal, value, nameof(DirDirVal));
            }
            get
            {
                return _DirDirVal;
            }
        }

        public double OmniDirVal
        {
            set
            {
                SetProperty(ref _OmniDirVal, value, nameof(OmniDirVal));
            }
            get
            {
                return _OmniDirVal;
            }
        }
        public double OmniOmniVal
        {
            set
            {
                SetProperty(ref _OmniOmniVal, value, nameof(OmniOmniVal));
            }
            get
            {
                return _OmniOmniVal;
            }
        }
        public double DirOmniVal
        {
            set
            {
                SetProperty(ref _DirOmniVal, value, nameof(DirOmniVal));
            }
            get
            {
                return _DirOmniVal;
            }
        }

        /// <summary>
        /// Replacing the collection tries to keep the same program selected by matching on Name
        /// rather than on the instance.
        /// </summary>
        public ProgramsCollection Programs
        {
            get
            {
                return _Programs;
            }
            set
            {
                if (_Programs != value)
                {
                    var currentProgramName = CurrentProgram?.Name;
                    SetProperty(ref _Programs, value, nameof(Programs));
                    Program current = null;
                    // A null or empty new collection leaves CurrentProgram as it was, even though
                    // it no longer belongs to the list.
                    if (_Programs?.Count > 0)
                    {
                        //try to preserve selected program
                        if (!string.IsNullOrWhiteSpace(currentProgramName))
                        {
                            // Example: if "Music" was selected and the new list also has a program
                            // named "Music", that new instance becomes current; otherwise the
                            // first program is chosen.
                            current = _Programs.Find(p => p?.Name == currentProgramName);
                        }
                        if (current == null)
                        {
                            current = _Programs[0];
                        }
                        // Setting CurrentProgram raises its own change, which
                        // ChartsPerEnvViewModel uses to reselect and redraw.
                        CurrentProgram = current;
                    }
                }
            }
        }

        public Program CurrentProgram
        {
            get
            {
                return _CurrentProgram;
            }
            set
            {
                SetProperty(ref _CurrentProgram, value, nameof(CurrentProgram));
            }
        }

        public bool ResetBassData
        {
            get
            {
                return _ResetBassData;
            }
            set
            {
                SetProperty(ref _ResetBassData, value, nameof(ResetBassData));
            }
        }

        public ADLViewModel(IStringServiceManager stringService, bool isModesEnabled) : base(stringService)
        {
        }

        public override void Initialize()
        {
            // Repeated calls are ignored once IsInitialized is set.
            if (!IsInitialized)
            {
                base.Initialize();
                this.Observations = new ObservationsCollection();
                // The string table is registered before NoData is looked up from it.
                this.AddStrings(typeof(ADLGlobalStrings));
                this.NoData = this.GetString("4037");
                History = new HistoricItemsCollection();

                this.IsInitialized = true;
            }
        }
        /// <summary>
        /// Upper bound on Program.Index for programs shown in ChartsPerEnvViewModel; for example,
        /// index 4 is listed and index 5 is not.
        /// </summary>
        public static readonly int MaxClassifierProgramIndex = 4;
        public const string ParameterCurrentRegion = "CurrentRegion";
        ObservationsCollection _Observations;
        Observation _CurrentObservation;
        DataLoggingBase _DataLoggingRight;
        DataLoggingBase _DataLoggingLeft;
        HistoricItem _CurrentHistoricItem;
        bool _IsCloudEnabled;
        bool _IsCloudAvailable;
        bool _IsCrosEnabled;
        EarSide _TxSide;
        ObjectName _NoData;
        bool _AreObservationsAvailable;
        bool _IsBassDataValid;
        double _TotalBassUseTime;
        BaseChartModel _CurrentPrimaryChart;

        //Beam Forming values
        double _DirDirVal;
        double _OmniDirVal;
        double _OmniOmniVal;
        double _DirOmniVal;
        private ProgramsCollection _Programs;
        private Program _CurrentProgram;
        private bool _ResetBassData;

        /// <summary>
        /// Maps an ear side to its data-logging model; any side other than Right or Left yields
        /// null.
        /// </summary>
        public DataLoggingBase DataLogging(EarSide side)
        {
            switch (side)
            {
                case EarSide.Right:
                    return DataLoggingRight;
                case EarSide.Left:
                    return DataLoggingLeft;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Notifies DataChanged listeners and re-announces HasHistory, which has no setter of its
        /// own and is otherwise never raised.
        /// </summary>
        public void Refresh()
        {
            OnDataChanged();
            RaisePropertyChanged(nameof(HasHistory));
        }

        public void LoadStart()
        {
            OnLoadingStart();
        }

        public void LoadComplete()
        {
            OnLoadingComplete();
        }

        /// <summary>
        /// Cleanup any resources
        /// </summary>
        public override void Dispose()
        {
            // Clean all Observations:
            _CurrentObservation?.Dispose();
            // The collection is copied with ToList before disposing so the loop does not run over
            // the collection while it is cleared; null entries are skipped.
            if (_Observations?.Any() == true)
            {
                _Observations.ToList().ForEach(i => i?.Dispose());
                _Observations.Clear();
            }

            // Fields are cleared directly rather than through the setters, so no IsDataValid
            // change is raised during disposal. Each handler is removed before its side is
            // disposed.
            if (_DataLoggingLeft != null)
            {
                _DataLoggingLeft.PropertyChanged -= DataLoggingBase_PropertyChanged;
                _DataLoggingLeft.Dispose();
                _DataLoggingLeft = null;
            }
            if (_DataLoggingRight != null)
            {
                _DataLoggingRight.PropertyChanged -= DataLoggingBase_PropertyChanged;
                _DataLoggingRight.Dispose();
                _DataLoggingRight = null;
            }
            // Base cleanup runs last, after this model's own resources are released.
            base.Dispose();
        }
    }
}
