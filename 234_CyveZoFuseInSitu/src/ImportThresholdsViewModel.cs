/*
 * View model for a dialog that lets the user choose, for each ear, where thresholds are imported
 * from: none, the conventional audiogram or a previous in-situ curve. The constructor stores the
 * session and the caller's working in-situ curves and loads strings. Initialize then builds each
 * side's option list, preselects the first option and derives the curves, visibility flags,
 * starred frequencies and button label. Changing either selection re-derives the flags, starred
 * frequencies and label for both ears. The import command folds both selections into
 * InsituWarningDialogResults flags and closes the window, and Dispose detaches from the session's
 * PropertyChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;


namespace CyveZo.Fuse.InSitu
{
    public partial class ImportThresholdsViewModel : BaseViewModel, INotifyPropertyChanged, IDisposable
    {

        #region fields
        /// <summary>
        /// Session used for the active products and for change notifications, cleared in Dispose.
        /// The static curve helpers read Session.Instance instead of this field.
        /// </summary>
        private ISession _Session;
        private bool _EnableLeftSide;
        private bool _EnableRightSide;
        private ImportThresholdsOptionItem _SelectedLeftOption;
        private ImportThresholdsOptionItem _SelectedRightOption;
        private string _ImportAndFitButtonString;
        /// <summary>
        /// Frequencies that the chosen source offers but the working in-situ curve lacks, rebuilt
        /// as a new list on each recalculation.
        /// </summary>
        private List<int> _RightStarredFrequencies;
        private List<int> _LeftStarredFrequencies;
        private bool _ShowConventionalACCurveRight;
        private bool _ShowConventionalACCurveLeft;
        private bool _ShowInsituACCurveRight;
        private bool _ShowInsituACCurveLeft;
        private SysCurve _LeftEarConventionalCurve;
        private SysCurve _RightEarConventionalCurve;
        private SysCurve _LeftEarInsituCurve;
        private SysCurve _RightEarInsituCurve;
        /// <summary>
        /// Working in-situ curves supplied by the caller. The constructor replaces a null argument
        /// with an empty air-conduction curve, so option building can read AssignedFrequencies
        /// without a null check.
        /// </summary>
        private SysCurve _LeftEarWorkingInsituCurve;
        private SysCurve _RightEarWorkingInsituCurve;
        /// <summary>
        /// True only when that side's option list has more than one entry, so a single forced
        /// choice is shown but cannot be changed.
        /// </summary>
        private bool _LeftOptionsEnabled;
        private bool _RightOptionsEnabled;
        #endregion fields
        #region constructors

        /// <summary>
        /// Parameterless constructor that uses the shared session with no string service, no
        /// working curves and no close command.
        /// </summary>
        public ImportThresholdsViewModel() : this(Session.Instance, null, null, null, null) { }

        public ImportThresholdsViewModel(ISession session, IStringServiceManager strSvcMgr, SysCurve workingRightInsitu, SysCurve workingLeftInsitu, DelegateCommand closeCommand)
            : base(strSvcMgr, closeCommand)
        {
            if (session == null)
            {
                throw new ArgumentNullException("You must provide an ISession instance.");
            }

            _Session = session;

            // The working curves must be set before Initialize runs, because InitializeOptionsList
            // reads their AssignedFrequencies.
            LeftEarWorkingInsituCurve = workingLeftInsitu != null ? workingLeftInsitu : new SysCurve(CurveTypes.AirConduction);
            RightEarWorkingInsituCurve = workingRightInsitu != null ? workingRightInsitu : new SysCurve(CurveTypes.AirConduction);

            // Strings are added before Initialize, because the option captions and the button
            // label are fetched with GetString during it.
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }

            InitializeCommands();
            Initialize();

            // Subscribing last means no session notification reaches the handler before the fields
            // are set up. Dispose removes this handler.
            _Session.PropertyChanged += Session_PropertyChanged;

        }

        #endregion constructors
        #region events
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. Every setter below calls this
        /// without comparing old and new values, so assigning an equal value still notifies.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, eventArgs);
            }
        }

        #endregion events
        #region properties

        /// <summary>
        /// Bound command that runs OnImportThresoldSelection.
        /// </summary>
        public DelegateCommand ImportThresoldSelectionCommand { get; private set; }
        /// <summary>
        /// Each property keeps one static event-args instance, and its name string must match the
        /// property name for bindings to update.
        /// </summary>
        private static readonly PropertyChangedEventArgs _EnableLeftSideEventArgs = new PropertyChangedEventArgs("EnableLeftSide");
        public bool EnableLeftSide
        {
            get { return _EnableLeftSide; }
            set
            {
                _EnableLeftSide = value;
                this.OnPropertyChanged(_EnableLeftSideEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _EnableRightSideEventArgs = new PropertyChangedEventArgs("EnableRightSide");
        public bool EnableRightSide
        {
            get { return _EnableRightSide; }
            set
            {
                _EnableRightSide = value;
                this.OnPropertyChanged(_EnableRightSideEventArgs);
            }
        }

        /// <summary>
        /// Created once and refilled in place by InitializeOptionsList, so bound views keep the
        /// same collection instance.
        /// </summary>
        private ObservableCollection<ImportThresholdsOptionItem> _LeftOptions
                        = new ObservableCollection<ImportThresholdsOptionItem>();
        private static readonly PropertyChangedEventArgs _LeftOptionsEventArgs = new PropertyChangedEventArgs("LeftOptions");
        public ObservableCollection<ImportThresholdsOptionItem> LeftOptions
        {
            get { return _LeftOptions; }
            private set
            {
                _LeftOptions = value;
                this.OnPropertyChanged(_LeftOptionsEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _SelectedLeftOptionEventArgs = new PropertyChangedEventArgs("SelectedLeftOption");
        /// <summary>
        /// Setting a selection recomputes the visibility flags, starred frequencies and button
        /// label for both ears. During InitializeOptionsList this runs before the other side has a
        /// selection, and the null checks in those helpers allow for that.
        /// </summary>
        public ImportThresholdsOptionItem SelectedLeftOption
        {
            get { return _SelectedLeftOption; }
            set
            {
                _SelectedLeftOption = value;
                this.OnPropertyChanged(_SelectedLeftOptionEventArgs);
                GetShowProperties();
                GetStarrredFrequencies();
                GetFitButtonString();
            }
        }

        private ObservableCollection<ImportThresholdsOptionItem> _RightOptions
                        = new ObservableCollection<ImportThresholdsOptionItem>();
        private static readonly PropertyChangedEventArgs _RightOptionsEventArgs = new PropertyChangedEventArgs("RightOptions");
        public ObservableCollection<ImportThresholdsOptionItem> RightOptions
        {
            get { return _RightOptions; }
            private set
            {
                _RightOptions = value;
                this.OnPropertyChanged(_RightOptionsEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _SelectedRightOptionEventArgs = new PropertyChangedEventArgs("SelectedRightOption");
        /// <summary>
        /// Mirrors SelectedLeftOption. The right side is filled first during Initialize, so its
        /// first run sees a null left selection.
        /// </summary>
        public ImportThresholdsOptionItem SelectedRightOption
        {
            get { return _SelectedRightOption; }
            set
            {
                _SelectedRightOption = value;
                this.OnPropertyChanged(_SelectedRightOptionEventArgs);
                GetShowProperties();
                GetStarrredFrequencies();
                GetFitButtonString();
            }
        }

        private static readonly PropertyChangedEventArgs _ImportAndFitButtonStringEventArgs = new PropertyChangedEventArgs("ImportAndFitButtonString");
        /// <summary>
        /// Label for the import button, set by GetFitButtonString to either the Fit or the
        /// ImportAndFit string.
        /// </summary>
        public string ImportAndFitButtonString
        {
            get { return _ImportAndFitButtonString; }
            set
            {
                _ImportAndFitButtonString = value;
                this.OnPropertyChanged(_ImportAndFitButtonStringEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _RightStarredFrequenciesEventArgs = new PropertyChangedEventArgs("RightStarredFrequencies");
        /// <summary>
        /// Whole-number frequencies replaced as a whole rather than modified, so each recalculation
        /// raises one change notification.
        /// </summary>
        public List<int> RightStarredFrequencies
        {
            get { return _RightStarredFrequencies; }
            set
            {
                _RightStarredFrequencies = value;
                this.OnPropertyChanged(_RightStarredFrequenciesEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _LeftStarredFrequenciesEventArgs = new PropertyChangedEventArgs("LeftStarredFrequencies");
        public List<int> LeftStarredFrequencies
        {
            get { return _LeftStarredFrequencies; }
            set
            {
                _LeftStarredFrequencies = value;
                this.OnPropertyChanged(_LeftStarredFrequenciesEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _ShowConventionalACCurveRightEventArgs = new PropertyChangedEventArgs("ShowConventionalACCurveRight");
        /// <summary>
        /// True only while the right selection is Conventional. It and ShowInsituACCurveRight are
        /// never both true after GetShowProperties runs.
        /// </summary>
        public bool ShowConventionalACCurveRight
        {
            get { return _ShowConventionalACCurveRight; }
            set
            {
                _ShowConventionalACCurveRight = value;
                this.OnPropertyChanged(_ShowConventionalACCurveRightEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _ShowConventionalACCurveLeftEventArgs = new PropertyChangedEventArgs("ShowConventionalACCurveLeft");
        public bool ShowConventionalACCurveLeft
        {
            get { return _ShowConventionalACCurveLeft; }
            set
            {
                _ShowConventionalACCurveLeft = value;
                this.OnPropertyChanged(_ShowConventionalACCurveLeftEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _ShowInsituACCurveRightEventArgs = new PropertyChangedEventArgs("ShowInsituACCurveRight");
        public bool ShowInsituACCurveRight
        {
            get { return _ShowInsituACCurveRight; }
            set
            {
                _ShowInsituACCurveRight = value;
                this.OnPropertyChanged(_ShowInsituACCurveRightEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _ShowInsituACCurveLeftEventArgs = new PropertyChangedEventArgs("ShowInsituACCurveLeft");
        public bool ShowInsituACCurveLeft
        {
            get { return _ShowInsituACCurveLeft; }
            set
            {
                _ShowInsituACCurveLeft = value;
                this.OnPropertyChanged(_ShowInsituACCurveLeftEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _LeftEarConventionalCurveEventArgs = new PropertyChangedEventArgs("LeftEarConventionalCurve");
        public SysCurve LeftEarConventionalCurve
        {
            get { return _LeftEarConventionalCurve; }
            set
            {
                _LeftEarConventionalCurve = value;
                this.OnPropertyChanged(_LeftEarConventionalCurveEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _RightEarConventionalCurveEventArgs = new PropertyChangedEventArgs("RightEarConventionalCurve");
        public SysCurve RightEarConventionalCurve
        {
            get { return _RightEarConventionalCurve; }
            set
            {
                _RightEarConventionalCurve = value;
                this.OnPropertyChanged(_RightEarConventionalCurveEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _LeftEarInsituCurveEventArgs = new PropertyChangedEventArgs("LeftEarInsituCurve");
        public SysCurve LeftEarInsituCurve
        {
            get { return _LeftEarInsituCurve; }
            set
            {
                _LeftEarInsituCurve = value;
                this.OnPropertyChanged(_LeftEarInsituCurveEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _RightEarInsituCurveEventArgs = new PropertyChangedEventArgs("RightEarInsituCurve");
        public SysCurve RightEarInsituCurve
        {
            get { return _RightEarInsituCurve; }
            set
            {
                _RightEarInsituCurve = value;
                this.OnPropertyChanged(_RightEarInsituCurveEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _LeftEarWorkingInsituCurveEventArgs = new PropertyChangedEventArgs("LeftEarWorkingInsituCurve");
        /// <summary>
        /// Set from the constructor argument. A later assignment notifies but does not rebuild the
        /// options or starred frequencies.
        /// </summary>
        public SysCurve LeftEarWorkingInsituCurve
        {
            get { return _LeftEarWorkingInsituCurve; }
            set
            {
                _LeftEarWorkingInsituCurve = value;
                this.OnPropertyChanged(_LeftEarWorkingInsituCurveEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _RightEarWorkingInsituCurveEventArgs = new PropertyChangedEventArgs("RightEarWorkingInsituCurve");
        public SysCurve RightEarWorkingInsituCurve
        {
            get { return _RightEarWorkingInsituCurve; }
            set
            {
                _RightEarWorkingInsituCurve = value;
                this.OnPropertyChanged(_RightEarWorkingInsituCurveEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _LeftOptionsEnabledEventArgs = new PropertyChangedEventArgs("LeftOptionsEnabled");
        public bool LeftOptionsEnabled
        {
            get { return _LeftOptionsEnabled; }
            set
            {
                _LeftOptionsEnabled = value;
                this.OnPropertyChanged(_LeftOptionsEnabledEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _RightOptionsEnabledEventArgs = new PropertyChangedEventArgs("RightOptionsEnabled");
        public bool RightOptionsEnabled
        {
            get { return _RightOptionsEnabled; }
            set
            {
                _RightOptionsEnabled = value;
                this.OnPropertyChanged(_RightOptionsEnabledEventArgs);
            }
        }

        #endregion properties
        #region methods

        private void InitializeCommands()
        {
            // The command parameter is ignored, so the result depends only on the current
            // selections and active products.
            ImportThresoldSelectionCommand = new DelegateCommand((c) => OnImportThresoldSelection());
        }

        /// <summary>
        /// Builds a flags value. For each ear that has an active product and a non-None selection,
        /// Conventional adds that ear's conventional flag and any other option adds its
        /// previous-in-situ flag. For example, left Conventional and right PreviousInSitu give
        /// ImportThresoldsLeftUsingConventional | ImportThresoldsRightUsingPreviousInsitu, and both
        /// None give None.
        /// </summary>
        private void OnImportThresoldSelection()
        {
            var results = InsituWarningDialogResults.None;

            if (_Session.ActiveProductLeft != null && this.SelectedLeftOption != null &&
                this.SelectedLeftOption.Option != ImportThresholdsOptions.None)
            {
                results |= this.SelectedLeftOption.Option == ImportThresholdsOptions.Conventional ? InsituWarningDialogResults.ImportThresoldsLeftUsingConventional : InsituWarningDialogResults.ImportThresoldsLeftUsingPreviousInsitu;

            }


            if (_Session.ActiveProductRight != null && this.SelectedRightOption != null &&
                this.SelectedRightOption.Option != ImportThresholdsOptions.None)
            {
                results |=  this.SelectedRightOption.Option == ImportThresholdsOptions.Conventional ? InsituWarningDialogResults.ImportThresoldsRightUsingConventional : InsituWarningDialogResults.ImportThresoldsRightUsingPreviousInsitu;
            }

            // CloseWindow comes from the base view model and receives the combined flags.
            this.CloseWindow(results);
        }

        /// <summary>
        /// Options come first, because their selection setters already trigger the show flags,
        /// starred frequencies and label. GetCurves fills the displayed curves, and the later calls
        /// recompute with both sides now selected.
        /// </summary>
        private void Initialize()
        {
            InitializeOptionsList();
            GetFitButtonString();
            GetCurves();
            GetShowProperties();
            GetEnabledValues();
            GetStarrredFrequencies();
        }

        private void InitializeOptionsList()
        {
            // Right is built before left, so the right selection's setter first runs with no left
            // selection.
            InitializeOptionsList(EarSide.RIGHT_EAR);
            InitializeOptionsList(EarSide.LEFT_EAR);
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// Rebuilds one ear's option list in a fixed order: None, then Conventional, then
        /// PreviousInSitu, each added only if its condition holds. Sides other than left or right
        /// leave both lists untouched.
        /// </summary>
        private void InitializeOptionsList(EarSide side)
        {
            if (EarSide.BOTH_EARS == side || side == EarSide.NO_EARS)
            {
                return;
            }

            ObservableCollection<ImportThresholdsOptionItem> options = EarSide.RIGHT_EAR == side ? this.RightOptions : this.LeftOptions;
            options.Clear();

            // None is offered only when the active product's store has in-situ enabled and the
            // working curve already has at least one assigned frequency. A missing product or
            // store counts as not enabled.
            bool insituEnabled = false;
            ActiveProduct product = _Session.GetActiveProduct(side);
            if(product != null && product.ProductStore != null)
            {
                insituEnabled = product.ProductStore.InSituEnabled;
            }

            if (insituEnabled)
            {
                if (side == EarSide.LEFT_EAR && _LeftEarWorkingInsituCurve.AssignedFrequencies.Count > 0)
                {
                    options.Add(new ImportThresholdsOptionItem(this.GetString(RunTimeStringIDs.NoAudiogram), ImportThresholdsOptions.None));
                }
                if(side == EarSide.RIGHT_EAR && _RightEarWorkingInsituCurve.AssignedFrequencies.Count > 0)
                {
                    options.Add(new ImportThresholdsOptionItem(this.GetString(RunTimeStringIDs.NoAudiogram), ImportThresholdsOptions.None));
                }
            }
            
            // The conventional curve comes from Session.Instance through GetConventionalCurve, not
            // from the session passed to the constructor.
            if(CyveZo.Fuse.DomainSupport.CurveExtension.HasData(GetConventionalCurve(side)))
            {
                options.Add(new ImportThresholdsOptionItem(this.GetString(RunTimeStringIDs.ConventionalNOAH), ImportThresholdsOptions.Conventional));
            }

            // A previous in-situ curve is offered only if it has data and AreSameAudiogramCurves
            // finds that it differs from the working curve.
            var inSituCurve = GetInSituACCurve(side);
            if(CyveZo.Fuse.DomainSupport.CurveExtension.HasData(inSituCurve) && !AreSameAudiogramCurves(side, inSituCurve))
            {
                options.Add(new ImportThresholdsOptionItem(this.GetString(RunTimeStringIDs.PreviousInsitu), ImportThresholdsOptions.PreviousInSitu));
            }
            
            // The first entry becomes the selection, so None is preselected whenever it is
            // offered. With no options, the selection and the enabled flag keep their earlier
            // values.
            if (options.Count > 0)
            {
                if (EarSide.RIGHT_EAR == side)
                {
                    this.SelectedRightOption = options[0];
                    this.RightOptionsEnabled = options.Count > 1;
                }

                if (EarSide.LEFT_EAR == side)
                {
                    this.SelectedLeftOption = options[0];
                    this.LeftOptionsEnabled = options.Count > 1;
                }
            }
        }

        /// <summary>
        /// Each side is enabled only while the session has an active product for it. This also
        /// reruns from Session_PropertyChanged.
        /// </summary>
        private void GetEnabledValues()
        {
            EnableLeftSide = _Session.ActiveProductLeft != null;
            EnableRightSide = _Session.ActiveProductRight != null;
        }

        /// <summary>
        /// A null selection leaves that side's flags unchanged rather than clearing them, and None
        /// sets both flags to false.
        /// </summary>
        private void GetShowProperties()
        {
            if (SelectedLeftOption != null)
            {
                ShowConventionalACCurveLeft = SelectedLeftOption.Option == ImportThresholdsOptions.Conventional;
                ShowInsituACCurveLeft = SelectedLeftOption.Option == ImportThresholdsOptions.PreviousInSitu;
            }

            if (SelectedRightOption != null)
            {
                ShowConventionalACCurveRight = SelectedRightOption.Option == ImportThresholdsOptions.Conventional;
                ShowInsituACCurveRight = SelectedRightOption.Option == ImportThresholdsOptions.PreviousInSitu;
            }
        }

        /// <summary>
        /// Fetches the curves once during Initialize, and later selection changes do not refetch
        /// them.
        /// </summary>
        private void GetCurves()
        {
            LeftEarConventionalCurve = GetConventionalCurve(EarSide.LEFT_EAR);
            LeftEarInsituCurve = GetInSituACCurve(EarSide.LEFT_EAR);

            RightEarConventionalCurve = GetConventionalCurve(EarSide.RIGHT_EAR);
            RightEarInsituCurve = GetInSituACCurve(EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// Returns true only when the working in-situ curve has the same number of assigned
        /// frequencies as curve and equal values at each of them. For example, working {500: 20,
        /// 1000: 30} against {500: 20, 1000: 35} differs at 1000 and returns false. A null curve or
        /// a side that is not a single ear returns false.
        /// </summary>
        private bool AreSameAudiogramCurves(EarSide side, SysCurve curve)
        {
            if (curve == null || side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                return false;

            SysCurve workingInsitu = (side == EarSide.LEFT_EAR) ? _LeftEarWorkingInsituCurve : _RightEarWorkingInsituCurve;
            if (workingInsitu == null)
                return false;

            List<double> workingInsituFrequencies = workingInsitu.AssignedFrequencies;
            
            // Differing counts return false early, so the loop only walks the working curve's
            // frequencies.
            if(workingInsituFrequencies.Count != curve.AssignedFrequencies.Count)
                return false;

            foreach (var freq in workingInsituFrequencies)
            {
                if (workingInsitu[freq] != curve[freq])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the ear's audiogram from Session.Instance. Returns null for NO_EARS or BOTH_EARS,
        /// or when that side has no audiogram.
        /// </summary>
        public static SysCurve GetConventionalCurve(EarSide side)
        {
            if (side == EarSide.NO_EARS || EarSide.BOTH_EARS == side)
                return null;

            Audiogram ag = Session.Instance.Audiograms[side];
            if (ag != null)
                return ag.GetConventionalACCurve();

            return null;
        }

        /// <summary>
        /// Same lookup as GetConventionalCurve, but returns the audiogram's in-situ air-conduction
        /// curve.
        /// </summary>
        public static SysCurve GetInSituACCurve(EarSide side)
        {
            if (side == EarSide.NO_EARS || EarSide.BOTH_EARS == side)
                return null;

            Audiogram ag = Session.Instance.Audiograms[side];
            if (ag != null)
                return ag.GetInSituACCurve();

            return null;
        }

        /// <summary>
        /// Shows the Fit label only when both ears have None selected, and a null selection on
        /// either side counts as not None. For example, left None and right null give the
        /// ImportAndFit label.
        /// </summary>
        private void GetFitButtonString()
        {
            bool left = (SelectedLeftOption != null && SelectedLeftOption.Option == ImportThresholdsOptions.None);
            bool right = (SelectedRightOption != null && SelectedRightOption.Option == ImportThresholdsOptions.None);
            if(left && right)
            {
                ImportAndFitButtonString = this.GetString(RunTimeStringIDs.Fit).ToString();
            }
            else
            {
                ImportAndFitButtonString = this.GetString(RunTimeStringIDs.ImportAndFit).ToString();
            }
        }

        private void GetStarrredFrequencies()
        {
            GetRightStarredFrequencies();
            GetLeftStarredFrequencies();
        }

        /// <summary>
        /// Collects, as whole numbers, the frequencies of the selected source curve that the
        /// working in-situ curve lacks. For example, a source with 500, 1000 and 2000 against a
        /// working curve with 500 and 1000 gives [2000]. A None selection yields an empty list.
        /// </summary>
        private void GetRightStarredFrequencies()
        {
            List<int> frequencies = new List<int>();

            SysCurve curve = null;

            // With no selection the method returns before assigning, so the previous list, null at
            // the start, stays in place.
            if (SelectedRightOption == null)
                return;

            switch (SelectedRightOption.Option)
            {
                case ImportThresholdsOptions.Conventional:
                    curve = GetConventionalCurve(EarSide.RIGHT_EAR);
                    if (curve != null)
                    {
                        foreach (var frequency in curve.AssignedFrequencies)
                        {
                            // A null working curve adds nothing, which leaves the list empty.
                            if (_RightEarWorkingInsituCurve != null && !_RightEarWorkingInsituCurve.AssignedFrequencies.Contains(frequency))
                            {
                                // The cast truncates any fractional frequency toward zero.
                                frequencies.Add((int)frequency);
                            }
                        }
                    }

                    break;
                case ImportThresholdsOptions.PreviousInSitu:
                    curve = GetInSituACCurve(EarSide.RIGHT_EAR);
                    if (curve != null)
                    {
                        foreach (var frequency in curve.AssignedFrequencies)
                        {
                            if (_RightEarWorkingInsituCurve != null && !_RightEarWorkingInsituCurve.AssignedFrequencies.Contains(frequency))
                            {
                                frequencies.Add((int)frequency);
                            }
                        }
                    }

                    break;
                default:
                    break;
            }

            RightStarredFrequencies = frequencies;
        }

        /// <summary>
        /// Left-ear counterpart of GetRightStarredFrequencies, comparing against the left working
        /// curve.
        /// </summary>
        private void GetLeftStarredFrequencies()
        {
            List<int> frequencies = new List<int>();

            SysCurve curve = null;

            if (SelectedLeftOption == null)
                return;

            switch (SelectedLeftOption.Option)
            {
                case ImportThresholdsOptions.Conventional:
                    curve = GetConventionalCurve(EarSide.LEFT_EAR);
                    if (curve != null)
                    {
                        foreach (var frequency in curve.AssignedFrequencies)
                        {
                            if (_LeftEarWorkingInsituCurve != null && !_LeftEarWorkingInsituCurve.AssignedFrequencies.Contains(frequency))
                            {
                                frequencies.Add((int)frequency);
                            }
                        }
                    }

                    break;
                case ImportThresholdsOptions.PreviousInSitu:
                    curve = GetInSituACCurve(EarSide.LEFT_EAR);
                    if (curve != null)
                    {
                        foreach (var frequency in curve.AssignedFrequencies)
                        {
                            if (_LeftEarWorkingInsituCurve != null && !_LeftEarWorkingInsituCurve.AssignedFrequencies.Contains(frequency))
                            {
                                frequencies.Add((int)frequency);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            LeftStarredFrequencies = frequencies;
        }
        #endregion methods
        #region session
        /// <summary>
        /// Handles product changes only, and refreshes only the enable flags. The option lists are
        /// not rebuilt when a product appears or goes away.
        /// </summary>
        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveProductLeft" || e.PropertyName == "ActiveProductRight")
            {
                GetEnabledValues();
            }
        }

        /// <summary>
        /// Unsubscribes so the session no longer references this view model through the handler,
        /// then drops the session reference.
        /// </summary>
        public void Dispose()
        {
            _Session.PropertyChanged -= Session_PropertyChanged;

            _Session = null;
        }
        #endregion session
    }
}
