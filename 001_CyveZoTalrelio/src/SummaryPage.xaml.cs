/*
 * Code-behind for a summary page that shows per-ear program lists, lets the user choose where to
 * save the fitting (host, instrument or both), and offers print preview and exit. The constructor
 * subscribes to session and WinSession events. Those events and the page's Loaded event refresh
 * the program row binders and vent visibility, or work out again which save options are allowed.
 * EvaluateCanSave sets the three CanSave flags and preselects a radio button, then calls
 * UpdateIsSaveEnabled, which combines those flags with the session's dirty state. Dispose detaches
 * the handlers and disposes the row binders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainServices;
using System.Windows.Input;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.Support.Adapters;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse.Support;
using System.ComponentModel;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.Library.StringService;
using System.Linq;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for SummaryPage.xaml
    /// </summary>
    public partial class SummaryPage : Page, INotifyPropertyChanged, IDisposable
    {
        #region notifypropertychange

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region setup
        /// <summary>
        /// Taken from the Session singleton in the constructor; the page subscribes to its
        /// PropertyChanged and HostLoaded events and unsubscribes in Dispose.
        /// </summary>
        private readonly ISession _Session;
        private readonly IConfigMan _ConfigMan;
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// OnStateChanged compares these property names with PropertyChangedEventArgs.PropertyName,
        /// and icPhysical_Loaded uses the feature category to filter features.
        /// </summary>
        private static class LocalConstants
        {
            public const string PhysicalPropertyFeature = "PhysicalPropertyFeature";
            public const string ActiveProductLeft = "ActiveProductLeft";
            public const string ActiveProductRight = "ActiveProductRight";
            public const string IsHIDirty = "IsHIDirty";
            public const string IsHostDirty = "IsHostDirty";
            public const string CanConnect = "CanConnect";
            public const string Mode = "Mode";
        }

        /// <summary>
        /// String IDs registered with WinSession under "SummaryPage" in the constructor; the two
        /// NOAH entries supply the radio-button labels when the host is a NoahHost.
        /// </summary>
        private static class LocalStrings
        {
            public const string VolumeReserveGain = "3015";
            public const string AcceptanceManager = "3016";
            public const string SessionComments = "3017";
            public const string SaveOptionsHeader = "3018";
            public const string DatabaseAndHearingInstruments = "3019";
            public const string DatabaseAndHearingInstrumentsNOAH = "5582";
            public const string HearingInstrumentsOnly = "3020";
            public const string DatabaseOnly = "3021";
            public const string DatabaseOnlyNOAH = "5583";
            public const string SerialNo = "3103";
            public const string TechnicalInfo = "3319";
            public const string NoInstrument = "3369";
        }

        /// <summary>
        /// These three have no metadata, so they read as false until EvaluateCanSave first sets
        /// them.
        /// </summary>
        public static DependencyProperty CanSaveToDatabaseProperty = DependencyProperty.Register("CanSaveToDatabase", typeof(Boolean), typeof(SummaryPage));
        public static DependencyProperty CanSaveToInstrumentProperty = DependencyProperty.Register("CanSaveToInstrument", typeof(Boolean), typeof(SummaryPage));
        public static DependencyProperty CanSaveToInstrumentAndDatabaseProperty = DependencyProperty.Register("CanSaveToInstrumentAndDatabase", typeof(Boolean), typeof(SummaryPage));

        /// <summary>
        /// Recomputed by UpdateIsSaveEnabled whenever dirty state, save options or the radio
        /// selection change.
        /// </summary>
        public static readonly DependencyProperty IsSaveEnabledProperty = DependencyProperty.Register("IsSaveEnabled", typeof(Boolean), typeof(SummaryPage), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Stays null until SeedBindingObjects runs on Loaded; the left and right entries at the
        /// same index share one HeaderBuilder.
        /// </summary>
        public static readonly DependencyProperty ProgramDataListRightProperty = DependencyProperty.Register("ProgramDataListRight", typeof(List<ProgramRowBinder>), typeof(SummaryPage));
        public static readonly DependencyProperty ProgramDataListLeftProperty = DependencyProperty.Register("ProgramDataListLeft", typeof(List<ProgramRowBinder>), typeof(SummaryPage));


        /// <summary>
        /// Handlers are attached before InitializeComponent, and DataContext is set to the page so
        /// the XAML binds to the dependency properties declared here.
        /// </summary>
        public SummaryPage(IStringServiceManager strManager)
        {
            if (strManager == null) throw new ArgumentNullException("strManager", "String Manager cannot be null");
            _Session = Session.Instance;
            _ConfigMan = ConfigMan.Instance;

            _StringServiceManager = strManager;
            WinSession.Instance.AddStrings("SummaryPage", typeof(LocalStrings));
            _Session.PropertyChanged += OnStateChanged;
            _Session.HostLoaded -= OnHostLoaded;
            _Session.HostLoaded += OnHostLoaded;
            WinSession.Instance.ReadCompleted -= OnReadHICompletedHandler;
            WinSession.Instance.ReadCompleted += OnReadHICompletedHandler;
            WinSession.Instance.InitialFitCompleted -= OnInitialFitCompleteHandler;
            WinSession.Instance.InitialFitCompleted += OnInitialFitCompleteHandler;

            InitializeComponent();
            this.DataContext = this;

            this.Loaded += SummaryPage_Loaded;

            // For a NOAH host, the host-only and both radio buttons get the NOAH-specific labels;
            // otherwise this code leaves their content unchanged.
            if (_Session.Host is Fuse.Hosts.NoahHost)
            {
                this.rdoSaveDB.Content = strManager.GetString(LocalStrings.DatabaseOnlyNOAH);
                this.rdoSaveBoth.Content = strManager.GetString(LocalStrings.DatabaseAndHearingInstrumentsNOAH);
            }
        }

        public bool CanSaveToDatabase
        {
            get { return (bool)GetValue(CanSaveToDatabaseProperty); }
            set { SetValue(CanSaveToDatabaseProperty, value); }
        }

        public bool CanSaveToInstrument
        {
            get { return (bool)GetValue(CanSaveToInstrumentProperty); }
            set { SetValue(CanSaveToInstrumentProperty, value); }
        }

        public bool CanSaveToInstrumentAndDatabase
        {
            get { return (bool)GetValue(CanSaveToInstrumentAndDatabaseProperty); }
            set { SetValue(CanSaveToInstrumentAndDatabaseProperty, value); }
        }

        public bool IsSaveEnabled
        {
            get { return (bool)GetValue(IsSaveEnabledProperty); }
            set { SetValue(IsSaveEnabledProperty, value); }
        }

        public List<ProgramRowBinder> ProgramDataListRight
        {
            get { return (List<ProgramRowBinder>)GetValue(ProgramDataListRightProperty); }
            set { SetValue(ProgramDataListRightProperty, value); }
        }

        public List<ProgramRowBinder> ProgramDataListLeft
        {
            get { return (List<ProgramRowBinder>)GetValue(ProgramDataListLeftProperty); }
            set { SetValue(ProgramDataListLeftProperty, value); }
        }

        /// <summary>
        /// Detaches the constructor's handlers, and the product handlers from the products active
        /// right now, then disposes each row binder and sets both lists to null.
        /// </summary>
        public void Dispose()
        {
            _Session.PropertyChanged -= OnStateChanged;
            _Session.HostLoaded -= OnHostLoaded;
            WinSession.Instance.ReadCompleted -= OnReadHICompletedHandler;
            WinSession.Instance.InitialFitCompleted -= OnInitialFitCompleteHandler;
            Loaded -= SummaryPage_Loaded;

            if (_Session.ActiveProductLeft != null) _Session.ActiveProductLeft.PropertyChanged -= OnProductPropertyChanged;
            if (_Session.ActiveProductRight != null) _Session.ActiveProductRight.PropertyChanged -= OnProductPropertyChanged;
            if (ProgramDataListLeft != null)
            {
                // Left and right binders at an index share one HeaderBuilder, so each builder is
                // reached from both lists.
                ProgramDataListLeft.ForEach(p => { p.Dispose(); });
                ProgramDataListLeft.Clear();
                ProgramDataListLeft = null;
            }
            if (ProgramDataListRight != null)
            {
                ProgramDataListRight.ForEach(p => { p.Dispose(); });
                ProgramDataListRight.Clear();
                ProgramDataListRight = null;
            }
        }

        private void RefreshVentFeatureVisibility()
        {
            VentFeatureVisibility.SetVisibility(_Session.ActiveProductRight);
            VentFeatureVisibility.SetVisibility(_Session.ActiveProductLeft);
        }

        /// <summary>
        /// Refreshes each row's header builder, then makes the ListView read its items again,
        /// because ProgramRowBinder raises no change notifications. Before SeedBindingObjects has
        /// run, both lists are null and nothing happens.
        /// </summary>
        private void RefreshProgramList()
        {
            if (ProgramDataListLeft != null)
            {
                RefreshList(ProgramDataListLeft);
                RefreshListViewItems(lvLeftPrograms);
            }
            if (ProgramDataListRight != null)
            {
                RefreshList(ProgramDataListRight);
                RefreshListViewItems(lvRightPrograms);
            }
        }

        private void RefreshListViewItems(ListView listView)
        {
            if (listView != null && listView.Items != null)
            {
                listView.Items.Refresh();
            }
        }

        /// <summary>
        /// Null entries are skipped; a null list throws. Because a row's builder is shared, each
        /// builder is refreshed once from each list.
        /// </summary>
        private static void RefreshList(IEnumerable<ProgramRowBinder> list)
        {
            if (list == null) throw new ArgumentNullException("list", "Cannot refresh null list");

            foreach (var item in list)
            {
                if (item != null)
                {
                    item.Refresh();
                }
            }
        }

        /// <summary>
        /// This little method builds the binding objects for the program list views.
        /// </summary>
        private void SeedBindingObjects()
        {
            // Each Loaded event creates both lists anew, so rows always match the program counts
            // at the time the page loads.
            ProgramDataListLeft = new List<ProgramRowBinder>();
            ProgramDataListRight = new List<ProgramRowBinder>();

            // The row count is the larger of the two ears' program counts. For example, 4 programs
            // on the left and 2 on the right give 4 rows, and rows P3 and P4 get a null right slot
            // from GetSlot.
            for (int i = 0; i < Math.Max(GetSlotsCount(EarSide.LEFT_EAR), GetSlotsCount(EarSide.RIGHT_EAR)); i++)
            {
                HeaderSide leftSide = new HeaderSide(GetSlot(EarSide.LEFT_EAR, i));
                HeaderSide rightSide = new HeaderSide(GetSlot(EarSide.RIGHT_EAR, i));
                // One builder per row, shared by the left and right binder; the binders differ
                // only in the ear they ask the builder to name.
                HeaderBuilder header = new HeaderBuilder(leftSide, rightSide, _ConfigMan.StrServiceManager);
                // Location is 1-based, so index 0 gives "P1:".
                ProgramDataListLeft.Add(new ProgramRowBinder(header, EarSide.LEFT_EAR) { Location = string.Format("P{0}:", i + 1) });
                ProgramDataListRight.Add(new ProgramRowBinder(header, EarSide.RIGHT_EAR) { Location = string.Format("P{0}:", i + 1) });
            }
        }

        /// <summary>
        /// Returns 0 when the ear has no active product or no program list, so a missing ear adds
        /// no rows of its own.
        /// </summary>
        private int GetSlotsCount(EarSide ear)
        {
            var product = _Session.GetActiveProduct(ear);
            if (product != null && product.AvailablePrograms != null)
            {
                return product.AvailablePrograms.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns null for an index past this ear's program count, which gives HeaderSide an empty
        /// slot for the shorter side.
        /// </summary>
        private ProgramSlot GetSlot(EarSide ear, int index)
        {
            var product = _Session.GetActiveProduct(ear);
            if (product != null && product.AvailablePrograms != null && index < product.AvailablePrograms.Count)
            {
                return product.AvailablePrograms[index];
            }
            return null;
        }

        /// <summary>
        /// Makes the same null checks as GetSlotsCount, as a boolean.
        /// </summary>
        private bool IsAvailableProgramsValid(EarSide ear)
        {
            var product = _Session.GetActiveProduct(ear);
            return product != null && product.AvailablePrograms != null;
        }

        /// <summary>
        /// Runs before the toggle changes state. Only a button that is currently checked can be
        /// blocked, by marking the event handled; a null IsChecked counts as unchecked.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (button == null) { return; }

            if (button.IsChecked.HasValue ? button.IsChecked.Value : false)
            {
                e.Handled = IsUserPreventedFromTogglingMute(button.DataContext as ActiveProduct);
            }
        }

        /// <summary>
        /// Blocks the toggle only while wireless is disabled for the current program and the
        /// product is connected, and then expands the notifier if it is collapsed.
        /// </summary>
        private bool IsUserPreventedFromTogglingMute(ActiveProduct product)
        {
            if (product == null) { return false; }

            if (product.WirelessIsDisabledForCurrentProgram() && product.IsConnected)
            {
                if (notifier.Collapsed) { notifier.Collapsed = false; }
                return true;
            }
            return false;
        }

        private void OnTelWirelessDisabled(object sender, EventArgs e)
        {
            notifier.Collapsed = false;
        }

        /// <summary>
        /// Any exception while seeding or refreshing goes to ExceptionHandler and the page carries
        /// on; save options and vent visibility are still evaluated afterwards.
        /// </summary>
        void SummaryPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                lvLeftPrograms.DataContext = this;
                lvRightPrograms.DataContext = this;
                SeedBindingObjects();
                RefreshProgramList();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(new DFuseException("Summary screen: Itemsource error: " + ex.Message, ExceptionSeverity.Intermediate, 0, ex));
            }

            EvaluateCanSave();
            RefreshVentFeatureVisibility();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// The save target follows the checked radio button: both calls Save with no option,
        /// host-only passes DeviceSaveOptions.Host, instrument-only passes Instrument. If none is
        /// checked, nothing is saved.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (rdoSaveBoth.IsChecked == true)
                WinSession.Instance.Save();
            else if (rdoSaveDB.IsChecked == true)
                WinSession.Instance.Save(DeviceSaveOptions.Host);
            else if (rdoSaveHI.IsChecked == true)
                WinSession.Instance.Save(DeviceSaveOptions.Instrument);

        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintPreview(_StringServiceManager);
        }

        /// <summary>
        /// The print preview of the fitting (the summary page's Print, and the File menu's).
        /// </summary>
        public static void PrintPreview(IStringServiceManager stringServiceManager)
        {
            // Static, so the File menu can call it without a page instance. The object name stays
            // null, and the 50, 65 and 80 dB inputs are mapped as soft, medium and loud to the
            // matching SeriesNames keys.
            PrintManager printer = new PrintManager("Machine.pref");
            ObjectName name = null;
            ChartBrandCustomization levels = new ChartBrandCustomization()
            {
                SoftLevel = InputLevels.DB50,
                MediumLevel = InputLevels.DB65,
                LoudLevel = InputLevels.DB80,

                SoftResponseString = SeriesNames.DB50Response,
                MediumResponseString = SeriesNames.DB65Response,
                LoudResponseString = SeriesNames.DB80Response,

                SoftTargetString = SeriesNames.DB50Target,
                MediumTargetString = SeriesNames.DB65Target,
                LoudTargetString = SeriesNames.DB80Target,

                SoftSatisfyCurrentResponseString = SeriesNames.DB50SatisfyCurrentResponse,
                MediumSatisfyCurrentResponseString = SeriesNames.DB65SatisfyCurrentResponse,
                LoudSatisfyCurrentResponseString = SeriesNames.DB80SatisfyCurrentResponse
            };
            DAIRenamer renamer = new DAIRenamer(stringServiceManager);

            printer.PrintPreview(name, renamer, WinSession.Instance.FrameWorkControllerInstance, levels);
        }

        /// <summary>
        /// Shows only the product's HI features in the physical-property category. A DataContext
        /// that is not an ActiveProduct, or an exception while building the query, leaves the
        /// control with no items. The Where query is lazy, so the catch does not cover its later
        /// enumeration by the control.
        /// </summary>
        private void icPhysical_Loaded(object sender, RoutedEventArgs e)
        {
            var icPhysical = sender as ItemsControl;

            try
            {
                ActiveProduct product = icPhysical.DataContext as ActiveProduct;
                if (product != null)
                {
                    icPhysical.ItemsSource = product.HIFeatures.Values.Where(v => v.UICategory == LocalConstants.PhysicalPropertyFeature);
                }
                else
                {
                    icPhysical.ItemsSource = null;
                }
            }
            catch
            {
                icPhysical.ItemsSource = null;
            }
        }

        private void OnSpecClicked(object sender, RoutedEventArgs e)
        {
            // A DataContext that is not a Product is passed on as null.
            var ap = (sender as Button).DataContext as Product;
            WinSession.Instance.ShowProductSpecifications(ap);
        }

        #endregion

        private void SaveOptionClick(object sender, RoutedEventArgs e)
        {
            UpdateIsSaveEnabled();
        }

        /// <summary>
        /// This handler and the two read/fit handlers below only refresh the existing rows; the row
        /// count set by SeedBindingObjects is not rebuilt here.
        /// </summary>
        private void OnHostLoaded(object sender, EventArgs e)
        {
            RefreshProgramList();
            RefreshVentFeatureVisibility();
        }

        private void OnReadHICompletedHandler(object sender, Fuse.Common.EventArgs<CommunicationStatusMessage> e)
        {
            RefreshProgramList();
            RefreshVentFeatureVisibility();
        }

        private void OnInitialFitCompleteHandler(object sender, Fuse.Common.EventArgs<CommunicationStatusMessage> e)
        {
            RefreshProgramList();
            RefreshVentFeatureVisibility();
        }

        private void OnStateChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;

            if (string.IsNullOrEmpty(propertyName)) { return; }

            switch (propertyName)
            {
                // A change on either side re-hooks both products; since ActiveProductChanged runs
                // twice, EvaluateCanSave and the refreshes also run twice.
                case LocalConstants.ActiveProductLeft:
                case LocalConstants.ActiveProductRight:
                    ActiveProductChanged(_Session.ActiveProductLeft);
                    ActiveProductChanged(_Session.ActiveProductRight);
                    break;
                // Dirty-state changes leave the allowed options as they are and only recompute
                // IsSaveEnabled.
                case LocalConstants.IsHIDirty:
                case LocalConstants.IsHostDirty:
                    UpdateIsSaveEnabled();
                    break;
                // A Mode or CanConnect change clears all three radio buttons before
                // EvaluateCanSave preselects one again.
                case LocalConstants.Mode:
                case LocalConstants.CanConnect:
                    ClearRadioButtons();
                    EvaluateCanSave();
                    break;
                default:
                    break;
            }

        }

        private void ClearRadioButtons()
        {
            rdoSaveBoth.IsChecked = false;
            rdoSaveHI.IsChecked = false;
            rdoSaveDB.IsChecked = false;
        }

        private delegate void OnActiveProductChanged(ActiveProduct product);

        /// <summary>
        /// Removing before adding keeps at most one handler on a product however often this runs. A
        /// null product still triggers the re-evaluation and refreshes.
        /// </summary>
        private void ActiveProductChanged(ActiveProduct product)
        {
            if (product != null)
            {
                product.PropertyChanged -= OnProductPropertyChanged;
                product.PropertyChanged += OnProductPropertyChanged;
            }
            EvaluateCanSave();
            RefreshProgramList();
            RefreshVentFeatureVisibility();
        }

        private void OnProductPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Wow... when the product is modified... we need to change the save options to the default. 
            if (e.PropertyName == "State")
            {
                // EvaluateCanSave then checks the default button for the current mode again.
                rdoSaveDB.IsChecked = false;
                EvaluateCanSave();
            }
        }

        #region Utility
        /// <summary>
        /// Keys for the 50, 65 and 80 dB response, target, output and satisfy-current-response
        /// series. PrintPreview maps the response, target and satisfy-current-response keys to its
        /// soft, medium and loud levels.
        /// </summary>
        public static class SeriesNames
        {
            public const string DB50Response = "DB50Response";
            public const string DB65Response = "DB65Response";
            public const string DB80Response = "DB80Response";

            public const string DB50Target = "DB50Target";
            public const string DB65Target = "DB65Target";
            public const string DB80Target = "DB80Target";

            public const string DB50Output = "DB50Output";
            public const string DB65Output = "DB65Output";
            public const string DB80Output = "DB80Output";

            public const string DB50SatisfyCurrentResponse = "DB50SatisfyCurrentResponse";
            public const string DB65SatisfyCurrentResponse = "DB65SatisfyCurrentResponse";
            public const string DB80SatisfyCurrentResponse = "DB80SatisfyCurrentResponse";
        }
        #endregion

        /// <summary>
        /// Three cases, checked in order. One side connected and one simulated allows instrument
        /// and both, but not host-only (rdoSaveDB), and preselects both. Otherwise, any mode other
        /// than programming allows host-only alone and preselects it. Programming mode allows all
        /// three and preselects both.
        /// </summary>
        private void EvaluateCanSave()
        {
            //SHIP-5275
            if (_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
            {
                CanSaveToDatabase = false;
                CanSaveToInstrument = true;
                CanSaveToInstrumentAndDatabase = true;
                rdoSaveBoth.IsChecked = true;
            }
            else
                //SHIP-5286
                if (_Session.Mode != FittingMode.ProgrammingMode)
                {
                    CanSaveToDatabase = true;
                    CanSaveToInstrument = false;
                    CanSaveToInstrumentAndDatabase = false;
                    rdoSaveDB.IsChecked = true;
                }
                else
                {
                    CanSaveToDatabase = true;
                    CanSaveToInstrument = true;
                    CanSaveToInstrumentAndDatabase = true;
                    rdoSaveBoth.IsChecked = true;
                }

            // Always ends by recomputing IsSaveEnabled from the flags just set.
            UpdateIsSaveEnabled();
        }

        private void UpdateIsSaveEnabled()
        {
            // Instrument changes count only in programming mode. For example, in a non-programming
            // mode with IsHIDirty true and IsHostDirty false, Save stays disabled.
            bool isHIDirty = _Session.IsHIDirty && _Session.Mode == FittingMode.ProgrammingMode;
            bool isHostDirty = _Session.IsHostDirty;

            // The branches follow the flag patterns EvaluateCanSave produces. With both-save off
            // (the non-programming case), either dirty flag enables Save. With host-only off (the
            // mixed connected/simulated case), only host changes do. With instrument-only off,
            // only instrument changes do. Otherwise either does. For example, in programming mode
            // with all flags true, IsHIDirty true and IsHostDirty false, Save is enabled.
            if (!CanSaveToInstrumentAndDatabase)
            {
                IsSaveEnabled = isHIDirty || isHostDirty;
            }
            else if (!CanSaveToDatabase)
            {
                IsSaveEnabled = isHostDirty;
            }
            else if (!CanSaveToInstrument)
            {
                IsSaveEnabled = isHIDirty;
            }
            else
            {
                IsSaveEnabled = isHIDirty || isHostDirty;
            }
        }

    }
}
