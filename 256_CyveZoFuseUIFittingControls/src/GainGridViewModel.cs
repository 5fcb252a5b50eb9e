using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.GainGridControl;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.FittingControls
{
    /// <summary>
    /// One ear's gain grid: the current program's response, CR and MPO curves at the selected
    /// handle layout's frequencies as cells, the cells selected, and the gain changes made on them.
    /// </summary>
    public class GainGridViewModel : BaseNotifyViewModel
    {
        private static class LocalConstants
        {
            public const string Gain = "Gain";
            public const string CurrentProgram = "CurrentProgram";
            public const string MinNumber = "MinNumber";
            public const string MidNumber = "MidNumber";
            public const string MaxNumber = "MaxNumber";
            public static readonly string[] GridCurveProperties = { "Responses", "SatisfyCurrentResponses", "Outputs", "SatisfyCurrentOutputs", "MPO", "CR" };
        }

        private readonly ISession _Session;
        private ActiveProduct _Product;
        private IProgram _Program;
        private CurveCollection _Curves = new CurveCollection();
        private ObservableCollection<IGainCell> _GainCells = new ObservableCollection<IGainCell>();
        private IList<IGainCell> _SelectedCells = new List<IGainCell>();
        private ReadOnlyCollection<double> _SelectedFrequencies = new List<double>().AsReadOnly();
        private List<double> _Frequencies = new List<double>();
        private int _Columns;
        private int _Rows;
        private GainHandleTypes _SelectedHandleType;
        private bool _IsDisplayingCR;
        private bool _IsDisplayingMPO;
        private bool _IsInOutputMode;
        private bool _IsInSatisfyCurrentMode;

        public event Action<GainGridViewModel> CompressionModeChanged;
        public event Action<GainGridViewModel> HandleChanged;
        public event Action<GainGridViewModel> SatisfyChanged;
        public event Action<GainGridViewModel> CrMpoToggled;

        /// <summary>
        /// Without a session the grid holds the nine-handle design data.
        /// </summary>
        public GainGridViewModel(ISession session, IStringServiceManager stringService, EarSide side, bool canToggleCRandMPO)
            : base(stringService)
        {
            _Session = session;
            Side = side;
            CanToggleCRandMPO = canToggleCRandMPO;
            // With the toggle, CR and MPO share one row: MPO shows first.
            _IsDisplayingCR = !canToggleCRandMPO;
            _IsDisplayingMPO = true;

            if (session == null)
            {
                var properties = new GainGridPropertyGenerator().GetGainGridDesignTimeProperty(HandlesConstants.NineHandleFrequencies.Count());
                GainCells = CellCollectionMaker.GetDesignTimeData(properties);
                Columns = properties.ColumnsCount;
                Rows = properties.RowsCount;
                return;
            }

            SatisfyVM = new SatisfyViewModel(session, stringService, side);
            SatisfyVM.SatisfyStateChanged += OnSatisfyStateChanged;
            _IsInSatisfyCurrentMode = GetIsInSatisfyCurrentMode();
            _Product = session.GetActiveProduct(side);
            if (_Product != null)
            {
                _Product.PropertyChanged += OnProductPropertyChanged;
            }
            InitializeHandles();
            AssignProgram(_Product?.CurrentProgram);
            RefreshData(false);
        }

        public EarSide Side { get; private set; }

        public bool CanToggleCRandMPO { get; private set; }

        public SatisfyViewModel SatisfyVM { get; private set; }

        /// <summary>
        /// The handle sizes the product offers, by handle type.
        /// </summary>
        public Dictionary<GainHandleTypes, GainHandleSizes> HandlesSet { get; private set; } = new Dictionary<GainHandleTypes, GainHandleSizes>();

        public GainHandleTypes SelectedHandleType
        {
            get => _SelectedHandleType;
            private set => ChangeAndNotifyPropertyChanged(ref _SelectedHandleType, value, () => SelectedHandleType);
        }

        /// <summary>
        /// The number of handles shown; nine when the product names none.
        /// </summary>
        public int SelectedHandleSize =>
            HandlesSet.TryGetValue(SelectedHandleType, out var size) && size != GainHandleSizes.Undefined
                ? (int)size : HandlesConstants.NineHandleFrequencies.Count();

        public List<double> Frequencies
        {
            get => _Frequencies;
            private set => ChangeAndNotifyPropertyChanged(ref _Frequencies, value, () => Frequencies);
        }

        public ObservableCollection<IGainCell> GainCells
        {
            get => _GainCells;
            private set => ChangeAndNotifyPropertyChanged(ref _GainCells, value, () => GainCells);
        }

        public int Columns
        {
            get => _Columns;
            private set => ChangeAndNotifyPropertyChanged(ref _Columns, value, () => Columns);
        }

        public int Rows
        {
            get => _Rows;
            private set => ChangeAndNotifyPropertyChanged(ref _Rows, value, () => Rows);
        }

        /// <summary>
        /// The cells the grid has selected; setting them gives the frequencies selected.
        /// </summary>
        public IList<IGainCell> SelectedCells
        {
            get => _SelectedCells;
            set
            {
                _SelectedCells = value ?? new List<IGainCell>();
                _SelectedFrequencies = _SelectedCells.OfType<GainCellViewModel>()
                    .Where(c => !c.IsHeader && c.BoundPoint != null)
                    .Select(c => c.BoundPoint.Frequency).Distinct().OrderBy(f => f).ToList().AsReadOnly();
                RaisePropertyChanged(nameof(SelectedFrequencies));
                RaisePropertyChanged(nameof(SelectedCells));
            }
        }

        public ReadOnlyCollection<double> SelectedFrequencies => _SelectedFrequencies;

        public bool IsDisplayingCR
        {
            get => _IsDisplayingCR;
            set => ChangeAndNotifyPropertyChanged(ref _IsDisplayingCR, value, () => IsDisplayingCR);
        }

        public bool IsDisplayingMPO
        {
            get => _IsDisplayingMPO;
            set => ChangeAndNotifyPropertyChanged(ref _IsDisplayingMPO, value, () => IsDisplayingMPO);
        }

        /// <summary>
        /// Output (dB SPL) rather than response (gain) rows.
        /// </summary>
        public bool IsInOutputMode
        {
            get => _IsInOutputMode;
            set
            {
                if (ChangeAndNotifyPropertyChanged(ref _IsInOutputMode, value, () => IsInOutputMode))
                {
                    RefreshData(false);
                }
            }
        }

        /// <summary>
        /// Satisfy on and its current gains shown: the grid edits the satisfy current gains.
        /// </summary>
        public bool IsInSatisfyCurrentMode
        {
            get => _IsInSatisfyCurrentMode;
            private set => ChangeAndNotifyPropertyChanged(ref _IsInSatisfyCurrentMode, value, () => IsInSatisfyCurrentMode);
        }

        /// <summary>
        /// Changes the selected cells' gains (or MPO) by the given dB in the program.
        /// </summary>
        public void ModifyGains(double changeValue)
        {
            var cells = SelectedCells.OfType<GainCellViewModel>().Where(c => !c.IsHeader && c.IsEnabled && !c.IsReadOnly).ToList();
            if (_Program == null || changeValue == 0 || cells.Count == 0)
            {
                return;
            }
            if (cells.Count != SelectedCells.Count)
            {
                SelectedCells = cells.Cast<IGainCell>().ToList();
            }
            var synchronizer = new GridWithDomainSynchronizer(_Session, _Program, this);
            synchronizer.ModifyDomainCurvesValues(changeValue, IsInSatisfyCurrentMode);
            UpdateGridFromDomain(LocalConstants.GridCurveProperties);
        }

        public void ClearSelectedCells()
        {
            foreach (var cell in GainCells.Where(c => c != null && c.IsSelected))
            {
                cell.IsSelected = false;
            }
            SelectedCells = new List<IGainCell>();
        }

        /// <summary>
        /// Takes the cells marked selected as the selection, so the grid highlights them.
        /// </summary>
        public void RefreshSelectedCellToHighlight()
        {
            SelectedCells = GainCells.Where(c => c != null && c.IsSelected).ToList();
        }

        /// <summary>
        /// Shows the handle layout of the given type; a type the product does not offer is ignored.
        /// </summary>
        public void SetHandleByType(GainHandleTypes handleType)
        {
            SetHandleByType(handleType, true);
        }

        private void SetHandleByType(GainHandleTypes handleType, bool notify)
        {
            if (!HandlesSet.ContainsKey(handleType) || handleType == SelectedHandleType)
            {
                return;
            }
            SelectedHandleType = handleType;
            SaveHandlePreference();
            RefreshData(false);
            if (notify)
            {
                HandleChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Rebuilds the cells from the current program.
        /// </summary>
        public void RefreshData(bool isCrMpoToggled)
        {
            if (_Session == null)
            {
                return;
            }
            Frequencies = GainGridPropertyGenerator.GetFrequencyList(SelectedHandleSize);
            _Curves = _Program == null
                ? new CurveCollection()
                : new CurveCollectionMaker(_Session, _Program).GetInterpolatedProgramCurveCollection(Frequencies, IsInSatisfyCurrentMode, IsInOutputMode);
            var properties = GetProperties();
            if (!_Curves.Any())
            {
                GainCells.Clear();
            }
            new CellCollectionMaker(StringService, properties, _Curves).SetRunTimeData(GainCells, isCrMpoToggled);
            Columns = properties.ColumnsCount;
            Rows = properties.RowsCount;
            SelectedCells = new List<IGainCell>();
        }

        private GainGridProperties GetProperties()
        {
            var levels = _Curves.Where(c => c.Type == CurveTypes.Response).Select(c => c.SoundInputLevel).Distinct().OrderBy(l => l).ToList();
            bool isLinear = _Program != null && _Program.CurrentCompressionMode == CurveCompressionMode.Linear;
            var rowTitles = isLinear && !IsInOutputMode
                ? new List<string> { LocalConstants.Gain }
                : levels.Select(l => ((int)l).ToString()).ToList();
            if (IsDisplayingCR) rowTitles.Add("CR");
            if (IsDisplayingMPO) rowTitles.Add("MPO");
            return new GainGridProperties
            {
                HasCR = IsDisplayingCR,
                HasMPO = IsDisplayingMPO,
                IsSatisfy = IsInSatisfyCurrentMode,
                IsLinear = isLinear,
                IsOutputView = IsInOutputMode,
                Frequencies = Frequencies,
                InputLevels = levels,
                RowTitles = rowTitles,
                Side = Side,
                HasMidInputLevel = levels.Contains(InputLevels.DB65) || levels.Contains(InputLevels.DB70),
                HandleSize = SelectedHandleSize,
                IsDisplayingMinHandle = SelectedHandleType == GainHandleTypes.Min,
            };
        }

        /// <summary>
        /// Shows the other of the CR and MPO rows, where the grid toggles them.
        /// </summary>
        public void ToggleCrMpo()
        {
            if (!CanToggleCRandMPO)
            {
                return;
            }
            IsDisplayingCR = !IsDisplayingCR;
            IsDisplayingMPO = !IsDisplayingCR;
            RefreshData(true);
            CrMpoToggled?.Invoke(this);
        }

        /// <summary>
        /// The product's minimum, middle and maximum handle sizes; the one shown is the side's saved
        /// choice, else the middle, else the last offered.
        /// </summary>
        private void InitializeHandles()
        {
            HandlesSet.Clear();
            var product = _Product?.ProductStore;
            if (product != null)
            {
                if (product.GainHandleMin != GainHandleSizes.Undefined) HandlesSet[GainHandleTypes.Min] = product.GainHandleMin;
                if (product.GainHandleMid != GainHandleSizes.Undefined) HandlesSet[GainHandleTypes.Mid] = product.GainHandleMid;
                if (product.GainHandleMax != GainHandleSizes.Undefined) HandlesSet[GainHandleTypes.Max] = product.GainHandleMax;
            }
            var saved = GetHandlePreference()?.Value as string;
            var type = saved == LocalConstants.MinNumber ? GainHandleTypes.Min
                : saved == LocalConstants.MidNumber ? GainHandleTypes.Mid
                : saved == LocalConstants.MaxNumber ? GainHandleTypes.Max : GainHandleTypes.Undefined;
            if (!HandlesSet.ContainsKey(type))
            {
                type = HandlesSet.ContainsKey(GainHandleTypes.Mid) ? GainHandleTypes.Mid : HandlesSet.Keys.LastOrDefault();
            }
            _SelectedHandleType = type;
        }

        private Preference GetHandlePreference()
        {
            string id = Side == EarSide.LEFT_EAR ? PreferenceIDs.LeftGainToggle : PreferenceIDs.RightGainToggle;
            return _Session?.Preferences?.Find(p => p.ID == id);
        }

        private void SaveHandlePreference()
        {
            var value = SelectedHandleType == GainHandleTypes.Min ? LocalConstants.MinNumber
                : SelectedHandleType == GainHandleTypes.Max ? LocalConstants.MaxNumber : LocalConstants.MidNumber;
            GetHandlePreference()?.SetValue(value);
        }

        private bool GetIsInSatisfyCurrentMode()
        {
            return SatisfyVM != null && SatisfyVM.IsSatisfyEnabled && SatisfyVM.SelectedSatisfyDisplay == SatisfySelectedDisplayCurves.Current;
        }

        private void AssignProgram(IProgram program)
        {
            if (_Program != null)
            {
                _Program.PropertyChanged -= OnProgramPropertyChanged;
            }
            _Program = program;
            if (_Program != null)
            {
                _Program.PropertyChanged += OnProgramPropertyChanged;
            }
        }

        private void UpdateGridFromDomain(IEnumerable<string> propertyNames)
        {
            if (_Program != null && _Curves.Any())
            {
                var synchronizer = new GridWithDomainSynchronizer(_Session, _Program, this);
                foreach (var name in propertyNames)
                {
                    synchronizer.UpdateGridCurvesByDomain(_Curves, IsInSatisfyCurrentMode, IsInOutputMode, name);
                }
            }
            RaisePropertyChanged(LocalConstants.Gain);
        }

        private void OnProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IProgram.CurrentCompressionMode))
            {
                RefreshData(false);
                CompressionModeChanged?.Invoke(this);
            }
            else if (LocalConstants.GridCurveProperties.Contains(e.PropertyName))
            {
                UpdateGridFromDomain(new[] { e.PropertyName });
            }
        }

        private void OnProductPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LocalConstants.CurrentProgram)
            {
                AssignProgram(_Product.CurrentProgram);
                RefreshData(false);
            }
        }

        private void OnSatisfyStateChanged(string propertyName)
        {
            IsInSatisfyCurrentMode = GetIsInSatisfyCurrentMode();
            RefreshData(false);
            if (SatisfyVM.CanNotifySatisfyChanged)
            {
                SatisfyChanged?.Invoke(this);
            }
        }

        protected override void ClearResourses()
        {
            base.ClearResourses();
            AssignProgram(null);
            if (_Product != null)
            {
                _Product.PropertyChanged -= OnProductPropertyChanged;
            }
            if (SatisfyVM != null)
            {
                SatisfyVM.SatisfyStateChanged -= OnSatisfyStateChanged;
                SatisfyVM.Dispose();
            }
            foreach (var cell in GainCells.OfType<GainCellViewModel>())
            {
                cell.Dispose();
            }
        }
    }
}
