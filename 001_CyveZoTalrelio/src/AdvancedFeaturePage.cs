/*
 * Handles edits made on bound feature controls for each ear and keeps a surround icon and the
 * page's view model up to date. OnSourceUpdated picks an Update helper by control type. Each edit
 * runs inside an UndoRedo transaction: the value is recorded, feature restrictions and special
 * cases run, and the change is copied to the opposite ear when CanChangeOtherEarFeature allows it.
 * RefreshSideData rebuilds the combined feature list and recomputes the surround icon. Load,
 * calculation, undo/redo, autorelate, reconnect and IsE2EEnabled events all trigger it.
 * Subscriptions are made in OnPageLoaded and removed in OnPageUnloaded and Dispose, and the
 * IsEventHandled flag is shared between the combo-box update path and the drop-down open/close
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.Services;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.FittingControls.ViewModels;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for AdvancedFeaturePage.xaml
    /// </summary>
    public partial class AdvancedFeaturePage : FittingSubPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Resource IDs passed to the string service. AddLocalStrings resolves each one into
        /// _LocalStrings under the matching PropertyNames key.
        /// </summary>
        public static class LocalStringIDs
        {
            public const string SurroundToolTip = "6162";
        }

        /// <summary>
        /// These strings must match the public property names exactly, because WPF bindings and
        /// OnCombinedFeaturesChanged compare them as plain text.
        /// </summary>
        public static class PropertyNames
        {
            public const string SurroundIconVisibility = "SurroundIconVisibility";
            public const string SurroundToolTip = "SurroundToolTip";
            public const string IsE2EEnabled = "IsE2EEnabled";
        }

        private ISession _Session;
        private IConfigMan _ConfigMan;
        /// <summary>
        /// Shared, immutable event args that every SurroundIconVisibility set reuses, so raising
        /// the notification allocates nothing.
        /// </summary>
        private static readonly PropertyChangedEventArgs _SurroundVisibilityArgs = new PropertyChangedEventArgs(PropertyNames.SurroundIconVisibility);
        /// <summary>
        /// Kept for the page's lifetime. Each Evaluate call sets IsSurroundSoundSupported, which
        /// RefreshSideData reads right afterwards.
        /// </summary>
        private readonly SurroundSoundEvaluator _SurroundEvaluator = new SurroundSoundEvaluator();
        /// <summary>
        /// Starts Hidden, so the icon stays hidden until the first RefreshSideData in OnPageLoaded
        /// decides otherwise.
        /// </summary>
        private Visibility _SurroundIconVisibility = Visibility.Hidden;
        /// <summary>
        /// Filled once in the constructor and never notified afterwards. Bindings therefore see
        /// only the entries present when InitializeComponent runs.
        /// </summary>
        private readonly Dictionary<string, ObjectName> _LocalStrings = new Dictionary<string, ObjectName>();
        /// <summary>
        /// Reset to false when a drop-down opens. Set to true once the NoiseTracker PerEnv case has
        /// been handled, so the dialog appears at most once per open/close cycle.
        /// </summary>
        private bool _IsEventHandled;

        /// <summary>
        /// Null until the first CombinedFeatures change arrives, which is why every helper that
        /// uses ViewModel checks for null first.
        /// </summary>
        AdvancedFeaturePageViewModel _ViewModel;

        public AdvancedFeaturePage()
        {
            _Session = CyveZo.Fuse.Domain.Session.Instance;
            _ConfigMan = ConfigMan.Instance;
            // Bindings in the XAML, including ViewModel.SideBySideFeatures and the tooltip, resolve against
            // this page.
            DataContext = this;
            // Must run before InitializeComponent, because the dictionary raises no change
            // notification and a tooltip binding evaluated earlier would never see the string.
            AddLocalStrings();
            InitializeComponent();
            // Subscriptions to session and undo events are made per load rather than here, so a
            // page that is unloaded and reloaded holds them only while shown.
            Loaded += OnPageLoaded;
            Unloaded += OnPageUnloaded;
        }

        #region Properties
        public Visibility SurroundIconVisibility
        {
            get { return _SurroundIconVisibility; }
            // The setter raises the notification even when the value is unchanged, so every
            // RefreshSideData call re-notifies bindings.
            set
            {
                _SurroundIconVisibility = value;
                NotifyChange(_SurroundVisibilityArgs);
            }
        }

        public Dictionary<string, ObjectName> LocalStrings
        {
            get { return _LocalStrings; }
        }

        /// <summary>
        /// Plain flag with no change notification; only the drop-down handlers and UpdateComboBox
        /// read or write it.
        /// </summary>
        public bool IsEventHandled
        {
            get { return _IsEventHandled; }
            set { _IsEventHandled = value; }
        }

        public AdvancedFeaturePageViewModel ViewModel
        {
            get { return _ViewModel; }
            // Raising "ViewModel" makes bindings on ViewModel.* re-resolve against the new
            // instance, including when it is set to null in Dispose.
            set
            {
                _ViewModel = value;
                this.NotifyChange(new PropertyChangedEventArgs("ViewModel"));
            }
        }
        #endregion

        #region Helper Methods
        private void AddLocalStrings()
        {
            _LocalStrings[PropertyNames.SurroundToolTip] = _ConfigMan.StrServiceManager.GetString(LocalStringIDs.SurroundToolTip);
        }

        /// <summary>
        /// Attached to the bass controller's calculate event in OnPageLoaded; after a calculation
        /// it just rebuilds the side data.
        /// </summary>
        private void OnCalculateEventHandler(object sender, EventArgs e)
        {
            RefreshSideData();
        }

        /// <summary>
        /// Only these four property names trigger a refresh, and EarSide.NO_EARS is ignored. PNR is
        /// synced to EVFT before the rebuild, so the rebuilt list sees the synced environment.
        /// </summary>
        public override void RefreshSide(EarSide side, string property)
        {
            if (side == EarSide.NO_EARS)
                return;

            if (property != "ActiveProduct" && property != "CurrentProgram"
                && property != "Environment" && property != "IsFitted")
                return;

            // When no current program exists for that side, the sync step is skipped but the
            // refresh still runs.
            var program = RetrieveCurrentProgram(side);
            if (program != null)
            {
                EVFT2AndPNRManager.SyncPNRWithEVFT(program.Environment);
            }

            RefreshSideData();
        }

        /// <summary>
        /// Rebuilds the combined feature list first and then evaluates surround support against it,
        /// so the icon always reflects the list just built. Any exception is passed to
        /// ExceptionHandler rather than thrown, because this is called from many event handlers.
        /// </summary>
        public void RefreshSideData()
        {
            try
            {
                if ((WinSession.Instance.CombinedFeatureManager != null))
                {
                    WinSession.Instance.CombinedFeatureManager.BuildFeaturesList();
                }
                // A missing preference, or one that is not a PreferenceBool, gives null, and null
                // counts as "show". Only an explicit false value hides the icon without
                // evaluating.
                PreferenceBool pref = CyveZo.Fuse.Domain.Session.Instance.FindPreference("ShowSurroundSound") as PreferenceBool;

                if (WinSession.Instance.CombinedFeatureManager != null && (pref == null || pref.Value))
                {
                    _SurroundEvaluator.Evaluate(WinSession.Instance.CombinedFeatureManager.CombinedFeatures);
                    SurroundIconVisibility = _SurroundEvaluator.IsSurroundSoundSupported ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    SurroundIconVisibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Copies each grid column's actual width onto the MainView column with the same index.
        /// Example: a grid with 4 columns and MainView with 3 copies widths 0 to 2 and ignores
        /// column 3.
        /// </summary>
        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid grid = sender as Grid;
            for (int i = 0; i < grid.ColumnDefinitions.Count(); i++)
            {
                if (MainView.Columns.Count() > i)
                {
                    MainView.Columns[i].Width = grid.ColumnDefinitions[i].ActualWidth;
                }
            }
        }

        /// <summary>
        /// Relies on the group box sitting directly inside a Grid, because OnGridSizeChanged casts
        /// the sender it receives to Grid.
        /// </summary>
        private void OnGroupBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            GroupBox groupBox = sender as GroupBox;
            OnGridSizeChanged(groupBox.Parent, e);
        }

        private void OnProCounselClick(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.LaunchProCounsel();
        }

        /// <summary>
        /// Looks up the side-by-side pair for a view model. Returns false while no ViewModel has
        /// been built yet.
        /// </summary>
        private bool CanChangeOtherEarFeature(AbsractFeatureViewModel featureViewModel)
        {
            if (ViewModel != null)
            {
                var sxsfvm = ViewModel.FindSideBySideFeatureViewModel(featureViewModel);
                return CanChaneSideBySideFeature(sxsfvm);
            }
            return false;
        }

        private bool CanChangeOtherEarFeature(string featureID)
        {
            if (ViewModel != null)
            {
                var sxsfvm = ViewModel.FindSideBySideFeatureViewModelByFeatureId(featureID);

                // The two directionality IDs stand in for each other. If the pair for one ID is
                // not listed, the pair for the other ID decides whether mirroring is allowed.
                if (sxsfvm == null)
                {
                    if (featureID == "NaturalDirectionality")
                    {
                        sxsfvm = ViewModel.FindSideBySideFeatureViewModelByFeatureId("AdaptiveDirectionality");
                    }
                    else if (featureID == "AdaptiveDirectionality")
                    {
                        sxsfvm = ViewModel.FindSideBySideFeatureViewModelByFeatureId("NaturalDirectionality");
                    }
                }

                return CanChaneSideBySideFeature(sxsfvm);
            }
            return false;
        }

        /// <summary>
        /// Mirroring needs both sides of the pair present and enabled, and the session must not be
        /// in the one-side-connected, one-side-simulated state for both ears.
        /// </summary>
        private bool CanChaneSideBySideFeature(SideBySideFeaturesViewModel sxsfvm)
        {
            return sxsfvm != null && sxsfvm.RightFeature != null && sxsfvm.RightFeature.Enabled &&
                    sxsfvm.LeftFeature != null && sxsfvm.LeftFeature.Enabled &&
                    !_Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// True only for a NaturalDirectionality feature whose value is a FeatureValue with
        /// NeedsBinaural set; every other ID returns false.
        /// </summary>
        public bool IsFeatureBassValue(IFeature feature)
        {
            if (feature == null || feature.ID != "NaturalDirectionality" || feature.Value == null)
            {
                return false;
            }
            FeatureValue fv = feature.Value as FeatureValue;
            return fv != null && fv.NeedsBinaural;
        }

        /// <summary>
        /// Copies the edited value to the opposite ear's feature of the same combined pair. It
        /// returns early if there is no feature, if the feature holds a NeedsBinaural value, if
        /// either ear lacks an active product or program, if a DFS feature lacks an MSGCurve on
        /// either side, or if there is no combined manager.
        /// </summary>
        private void ChangeOtherEarFeature(IFeature feature, EarSide side, bool undoTransactionStarted)
        {
            if (feature == null)
                return;

            if (IsFeatureBassValue(feature))
            {
                return;
            }

            if (_Session.ActiveProductLeft == null || _Session.ActiveProductLeft.CurrentProgram == null) return;
            if (_Session.ActiveProductRight == null || _Session.ActiveProductRight.CurrentProgram == null) return;

            // Both DFS-related IDs need an MSGCurve on both current programs before anything is
            // copied.
            if(feature.ID == "DFS" || feature.ID == "AfxdfsInitFree")
            {
                if (_Session.ActiveProductLeft.CurrentProgram.MSGCurve == null || _Session.ActiveProductRight.CurrentProgram.MSGCurve == null)
                    return;
            }

            if (WinSession.Instance.CombinedFeatureManager == null)
                return;
            var cf = WinSession.Instance.CombinedFeatureManager.CombinedFeatures.FirstOrDefault(c => c.ID == feature.ID);

            // Same directionality fallback as CanChangeOtherEarFeature, so the lookup and the
            // permission check agree on which pair is used.
            if(cf == null)
            {
                if(feature.ID == "NaturalDirectionality")
                {
                    cf = WinSession.Instance.CombinedFeatureManager.CombinedFeatures.FirstOrDefault(w => w.ID == "AdaptiveDirectionality");
                }
                else if (feature.ID == "AdaptiveDirectionality")
                {
                    cf = WinSession.Instance.CombinedFeatureManager.CombinedFeatures.FirstOrDefault(w => w.ID == "NaturalDirectionality");
                }
            }

            if (cf != null && cf.LeftFeature != null && cf.RightFeature != null)
            {
                // When the UI is not linked, the copy goes ahead only if either side of the pair
                // holds a NeedsBinaural directionality value; otherwise each ear keeps its own
                // value.
                if (!WinSession.Instance.IsUILinked && (!IsFeatureBassValue(cf.RightFeature) && !IsFeatureBassValue(cf.LeftFeature)))
                {
                    return;
                }
                // A pair that is already identical needs no copy, and returning here avoids
                // recording an empty undo step.
                if (cf.IsIdentical)
                {
                    return;
                }
                // The copy goes from the edited side to the other side, and only when the edited
                // feature equals the pair's feature on that side.
                if ((EarSide.LEFT_EAR == side) && (cf.LeftFeature.Equals(feature)))
                {
                    var feat = cf.RightFeature;
                    // A hidden target feature is left unchanged.
                    if (!feat.IsVisible) return;
                    var featSyncValue = cf.LeftFeature;
                    // The target's old value is recorded only inside a transaction this edit
                    // started, so undo reverts the edit and the mirrored copy together.
                    if (undoTransactionStarted)
                        UndoRedo.Record(feat, "Value");
                    feat.Value = featSyncValue.Value;

                    // Passes the source feature together with the target side, so the EVFT mode
                    // sync is applied on the ear that just received the copy.
                    WinSession.Instance.CombinedFeatureManager.SyncEVFTMode(feature, EarSide.RIGHT_EAR);
                }
                else if ((EarSide.RIGHT_EAR == side) && (cf.RightFeature.Equals(feature)))
                {
                    var feat = cf.LeftFeature;
                    if (!feat.IsVisible) return;
                    var featSyncValue = cf.RightFeature;
                    if (undoTransactionStarted)
                        UndoRedo.Record(feat, "Value");
                    feat.Value = featSyncValue.Value;

                    WinSession.Instance.CombinedFeatureManager.SyncEVFTMode(feature, EarSide.LEFT_EAR);
                }
            }
        }

        /// <summary>
        /// Records the change through Update, then handles two special cases. NoiseTracker set to
        /// PerEnv refreshes the side data and may show the EVFT/PNR dialog. A directionality change
        /// refreshes while audiogram drawing is suspended.
        /// </summary>
        private void UpdateComboBox(ComboBox sender, ComboBox original)
        {
            BasicFeatureViewModel vm = sender.DataContext as BasicFeatureViewModel;
            if (vm == null || !vm.IsValid()) return;
            IFeature feature = vm.Feature;
            if (feature is Feature)
            {
                FeatureValue value = feature.Value as FeatureValue;

                if (value != null && original != null)
                {
                    // The originating control's SelectedValue is what Update records through
                    // UndoRedo.Record.
                    Update(vm, original.SelectedValue);

                    if (feature.ID == "NoiseTracker")
                    {
                        // Marked as handled for any NoiseTracker change, so a later
                        // OnDropDownClose in the same open/close cycle does not show the dialog
                        // again.
                        _IsEventHandled = true;
                        if (value.FeatureValueId == "PerEnv")
                        {
                            // Refreshes before the environments are inspected, so the rebuilt list
                            // reflects the new NoiseTracker value.
                            RefreshSideData();

                            Program leftProgram = RetrieveCurrentProgram(EarSide.RIGHT_EAR);
                            Program rightProgram = RetrieveCurrentProgram(EarSide.LEFT_EAR);

                            CyveZo.Fuse.Domain.Environment leftEnv = leftProgram == null ? null : leftProgram.Environment;
                            CyveZo.Fuse.Domain.Environment rightEnv = rightProgram == null ? null : rightProgram.Environment;

                            // The dialog appears if either ear's current environment contains an
                            // EVFT.Mode feature.
                            if ((leftEnv != null && leftEnv.Features.ContainsKey("EVFT.Mode")) ||
                                    ((rightEnv != null && rightEnv.Features.ContainsKey("EVFT.Mode"))))
                            {
                                WinSession.Instance.ShowEVFTPNRDialog();
                            }
                        }
                    }
                }
            }


            // Runs whether or not the value is a FeatureValue. Audiogram drawing for both ears is
            // suspended during the refresh and resumed afterwards.
            if (feature.ID == "AdaptiveDirectionality" || feature.ID == "NaturalDirectionality")
            {
                WinSession.Instance.OnSuspendAudiogramDraw(true, EarSide.BOTH_EARS);

                RefreshSideData();

                WinSession.Instance.OnSuspendAudiogramDraw(false, EarSide.BOTH_EARS);
            }
        }

        private void UpdateRadioButton(RadioButton sender, RadioButton original)
        {
            BasicFeatureViewModel vm = sender.DataContext as BasicFeatureViewModel;
            if (vm != null && vm.IsValid() && original != null)
            {
                Update(vm, original.IsChecked);
            }
        }

        private void UpdateOnOffSlider(OnOffSlider sender, OnOffSlider original)
        {
            BasicFeatureViewModel vm = sender.DataContext as BasicFeatureViewModel;
            if (vm != null && vm.IsValid() && original != null)
            {
                Update(vm, original.Value);
            }
        }

        /// <summary>
        /// A single-range slider edits one basic feature. A dual-range slider edits the mic balance
        /// group of mic level, input level and mic mute together.
        /// </summary>
        private void UpdateAccessorySlider(AccessorySlider sender, AccessorySlider original)
        {
            if (!sender.IsDualRange)
            {
                BasicFeatureViewModel vm = sender.DataContext as BasicFeatureViewModel;
                if (vm != null && vm.IsValid() && original != null)
                {
                    Update(vm, original.Value);

                    return;
                }
            }
            else
            {
                MicBalanceFeaturesViewModel micBalanceVM = sender.DataContext as MicBalanceFeaturesViewModel;
                if (micBalanceVM != null && micBalanceVM.IsValid() && original != null)
                {
                    Update(micBalanceVM, original);

                    return;
                }
            }
        }

        /// <summary>
        /// StartTransaction reports whether this call opened the transaction, and that flag is
        /// passed down so nested records and EndTransaction act on it. Append mode groups this edit
        /// and any mirrored copy into one undo step, and the finally block restores Create mode and
        /// ends the transaction even if an update throws.
        /// </summary>
        private void Update(BasicFeatureViewModel featureViewModel, object oldValue)
        {
            bool undoTransactionStarted = UndoRedo.StartTransaction("Feature change from Advanced Features");
            try
            {
                UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Append;
                Update(featureViewModel.Feature, featureViewModel.Side, oldValue, undoTransactionStarted);

                if (featureViewModel.Feature != null)
                {
                    // Mirroring is checked per feature ID, so the directionality fallback in
                    // CanChangeOtherEarFeature applies.
                    if (CanChangeOtherEarFeature(featureViewModel.Feature.ID))
                        ChangeOtherEarFeature(featureViewModel.Feature, featureViewModel.Side, undoTransactionStarted);
                }
            }
            finally
            {
                UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Create;
                UndoRedo.EndTransaction(undoTransactionStarted);
            }
        }

        private void Update(MicBalanceFeaturesViewModel featureViewModel, AccessorySlider original)
        {
            bool undoTransactionStarted = UndoRedo.StartTransaction("Feature change from Advanced Features");
            try
            {
                // The update order depends on the left thumb. At its maximum, MicLevel is updated
                // before InputLevel; otherwise InputLevel goes first. MicMute always comes last
                // and takes the slider's IsRightOff state.
                if (original.LeftValue == original.LeftMaximum)
                {
                    Update(featureViewModel.MicLevel.Feature, featureViewModel.Side, original.LeftValue, undoTransactionStarted);
                    Update(featureViewModel.InputLevel.Feature, featureViewModel.Side, original.RightValue, undoTransactionStarted);
                    Update(featureViewModel.MicMute.Feature, featureViewModel.Side, original.IsRightOff, undoTransactionStarted);

                }
                else
                {
                    Update(featureViewModel.InputLevel.Feature, featureViewModel.Side, original.RightValue, undoTransactionStarted);
                    Update(featureViewModel.MicLevel.Feature, featureViewModel.Side, original.LeftValue, undoTransactionStarted);
                    Update(featureViewModel.MicMute.Feature, featureViewModel.Side, original.IsRightOff, undoTransactionStarted);
                }

                // Permission is checked once for the whole group, then each of the three features
                // is mirrored separately through ChangeOtherEarFeature.
                if (CanChangeOtherEarFeature(featureViewModel))
                {
                    ChangeOtherEarFeature(featureViewModel.MicLevel.Feature, featureViewModel.Side, undoTransactionStarted);
                    ChangeOtherEarFeature(featureViewModel.InputLevel.Feature, featureViewModel.Side, undoTransactionStarted);
                    ChangeOtherEarFeature(featureViewModel.MicMute.Feature, featureViewModel.Side, undoTransactionStarted);
                }
            }
            finally
            {
                UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Create;
                UndoRedo.EndTransaction(undoTransactionStarted);
            }
        }

        /// <summary>
        /// Core per-feature step: record the value, apply restrictions, then handle InitFree and
        /// NoiseTracker. Restrictions run before the InitFree handling, so the InitFree error check
        /// sees the new value before it is applied to the active product.
        /// </summary>
        private void Update(IFeature feature, EarSide side, object oldValue, bool undoTransactionStarted)
        {
            UndoRedo.Record(feature, "Value", oldValue);
            ProcessFeatureRestrictions(feature, side);

            if (feature.ID == "AfxdfsInitFree")
            {
                HandleInitFreeFeatureValueChange(side, feature, undoTransactionStarted);
            }

            if (WinSession.Instance.CombinedFeatureManager != null)
            {
                if (feature.ID == "NoiseTracker")
                    WinSession.Instance.CombinedFeatureManager.SyncEVFTMode(feature, side);
            }
        }

        private void ProcessFeatureRestrictions(IFeature feature, EarSide side)
        {
            if (feature != null && feature.Value != null)
            {
                // Each check runs only when the feature moves to a non-off value. For example,
                // WindNoiseReduction.Mode set to anything other than "Off" calls
                // CheckForErrorInWNR for that side, while "Off" skips it.
                FeatureValue f = feature.Value as FeatureValue;
                //Do not let WNR Off if Wind trace is ON or FL Off if PFS is on
                switch (feature.ID)
                {
                    case "WindNoiseReduction.Mode":
                        if (!(f.FeatureValueId.Equals("Off")))
                        {
                            WNRAndTSGManager.CheckForErrorInWNR(_Session, side);
                        }
                        break;
                    case "FreqLow.Level":
                        if (!(f.FeatureValueId.Equals("LevelOff")))
                        {
                            WNRAndTSGManager.CheckForErrorInFrequencyLowering(_Session, side);
                        }
                        break;
                    case "AfxdfsInitFree":
                        // For this ID the value is unboxed directly as bool, and only true
                        // triggers the check.
                        bool value = (bool)feature.Value;
                        if (value)
                            WNRAndTSGManager.CheckForErrorInInitFree(_Session, side);
                        break;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate is not needed here because handlers are only added and removed on
        /// the UI thread that raises the event.
        /// </summary>
        private void NotifyChange(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, args);
            }
        }

        /// <summary>
        /// Removes every subscription made in OnPageLoaded and disposes the view model. Setting
        /// ViewModel to null also raises a change, so bindings drop their references to it.
        /// </summary>
        public override void Dispose()
        {
            Loaded -= OnPageLoaded;
            Unloaded -= OnPageUnloaded;
            if (WinSession.Instance.CombinedFeatureManager != null)
            {
                WinSession.Instance.CombinedFeatureManager.PropertyChanged -= OnCombinedFeaturesChanged;
            }
            _Session.BassController.CalculateEventHandler -= OnCalculateEventHandler;
            UndoRedo.Instance.UndoRedoInitiatedChange -= OnUndoRedoInitiatedChange;
            WinSession.Instance.ReconnectSelectionCompleted -= this.OnReconnectSelectionCompleted;

            //Memory Leak.
            if (ViewModel != null)
            {
                ViewModel.Dispose();
                ViewModel = null;
            }
            base.Dispose();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Covers the case where the drop-down closes without a source update. Example: the user
        /// opens the list, which sets the flag to false, then closes it with NoiseTracker already
        /// PerEnv and an EVFT.Mode feature in either ear's environment, and the dialog appears. If
        /// UpdateComboBox already ran during that cycle, the flag is true and nothing happens.
        /// </summary>
        private void OnDropDownClose(object sender, EventArgs e)
        {
            AbsractFeatureViewModel featureViewModel = (sender as ComboBox).DataContext as AbsractFeatureViewModel;

            if (featureViewModel != null && featureViewModel is BasicFeatureViewModel)
            {
                IFeature feature = (((BasicFeatureViewModel)featureViewModel).Feature);

                if (feature != null && feature.Value != null && feature.ID == "NoiseTracker")
                {
                    if (IsEventHandled == false && ((FeatureValue)feature.Value).FeatureValueId == "PerEnv")
                    {
                        Program leftProgram = RetrieveCurrentProgram(EarSide.RIGHT_EAR);
                        Program rightProgram = RetrieveCurrentProgram(EarSide.LEFT_EAR);

                        CyveZo.Fuse.Domain.Environment leftEnv = leftProgram == null ? null : leftProgram.Environment;
                        CyveZo.Fuse.Domain.Environment rightEnv = rightProgram == null ? null : rightProgram.Environment;

                        // The features are fetched only to test whether either one exists; both
                        // are null when neither environment holds EVFT.Mode.
                        Feature leftFeature = null;
                        Feature rightFeature = null;
                        if (leftEnv != null && leftEnv.Features != null && leftEnv.Features.ContainsKey("EVFT.Mode"))
                        {
                            leftFeature = leftEnv.Features["EVFT.Mode"];
                        }

                        if (rightEnv != null && rightEnv.Features != null && rightEnv.Features.ContainsKey("EVFT.Mode"))
                        {
                            rightFeature = rightEnv.Features["EVFT.Mode"];
                        }

                        if (leftFeature != null || rightFeature != null)
                        {
                            WinSession.Instance.ShowEVFTPNRDialog();
                        }

                        // Set after the PerEnv check whether or not the dialog was shown, so a
                        // later close in the same cycle does nothing.
                        IsEventHandled = true;
                    }
                }
            }
        }

        private void OnDropDownOpen(object sender, EventArgs e)
        {
            IsEventHandled = false;
        }

        /// <summary>
        /// Both sender and OriginalSource must be non-null; the matching control type then picks
        /// the Update helper. Radio buttons also run the special-feature handling after their
        /// update.
        /// </summary>
        private void OnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (sender != null && e.OriginalSource != null)
            {
                if (sender is ComboBox)
                {
                    UpdateComboBox(sender as ComboBox, e.OriginalSource as ComboBox);
                }
                else if (sender is RadioButton)
                {

                    UpdateRadioButton(sender as RadioButton, e.OriginalSource as RadioButton);
                    HandleSpecialRadioButtonFeatures(sender as RadioButton);
                }
                else if (sender is OnOffSlider)
                {
                    UpdateOnOffSlider(sender as OnOffSlider, e.OriginalSource as OnOffSlider);
                }
                else if (sender is AccessorySlider)
                {
                    UpdateAccessorySlider(sender as AccessorySlider, e.OriginalSource as AccessorySlider);
                }
            }
        }

        /// <summary>
        /// Only a bool value is acted on. The value is applied to the active product for the side,
        /// and when it is true, frequency lowering is turned off on every program of that side.
        /// </summary>
        private void HandleInitFreeFeatureValueChange(EarSide side, IFeature feature, bool undoTransactionStarted)
        {
            CyveZo.Fuse.Domain.Interfaces.ISession session = CyveZo.Fuse.Domain.Session.Instance;

            // set Init/Free on the active product
            if (session != null)
                if (feature.Value is bool)
                {
                    CyveZo.Fuse.Domain.Interfaces.IActiveProduct activeProduct = session.GetActiveProduct(side);

                    if (activeProduct != null)
                        activeProduct.SetInitFree((bool)feature.Value, undoTransactionStarted);

                    // set Frequency lowering off if Init/Free is on
                    if ((bool)feature.Value)
                        CyveZo.Fuse.Domain.WNRAndTSGManager.SetFrequencyLoweringOffOnAllPrograms(_Session, side, true);
                }
        }

        /// <summary>
        /// For the synchronized autosteering feature, the button's checked state is passed on, and
        /// a null IsChecked counts as false.
        /// </summary>
        private void HandleSpecialRadioButtonFeatures(RadioButton button)
        {
            if (button != null && button.DataContext != null)
            {
                BasicFeatureViewModel vm = button.DataContext as BasicFeatureViewModel;
                IFeature feature = vm != null ? vm.Feature : null;

                if (feature != null)
                {
                    if (feature.ID == "E2E.SynchronizedAutosteering")
                    {
                        WirelessSyncFeatureManager.ProcessSyncFeaturePair("E2E.SynchronizedAutosteering", (button.IsChecked.HasValue) && (button.IsChecked.Value));
                    }
                }
            }
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription, even when the page is loaded
            // more than once without being unloaded.
            _Session.BassController.CalculateEventHandler -= OnCalculateEventHandler;
            _Session.BassController.CalculateEventHandler += OnCalculateEventHandler;
            UndoRedo.Instance.UndoRedoInitiatedChange -= OnUndoRedoInitiatedChange;
            UndoRedo.Instance.UndoRedoInitiatedChange += OnUndoRedoInitiatedChange;

            WinSession.Instance.ReconnectSelectionCompleted -= this.OnReconnectSelectionCompleted;
            WinSession.Instance.ReconnectSelectionCompleted += this.OnReconnectSelectionCompleted;

            #region Wireless Sync Feature
            // this is here to enforce LTSC autosteering feature value across both ears based on the value in AS feature on the other ear.
            Feature AutosteeringLeftMic = null;
            Feature AutosteeringRightMic = null;
            // The right ear is preferred. The left ear is consulted only when the right side has
            // no current program or environment, not when the right environment merely lacks the
            // autosteering feature. Both branches need more than one feature in the environment.
            if (RetrieveCurrentProgram(EarSide.RIGHT_EAR) != null && RetrieveCurrentProgram(EarSide.RIGHT_EAR).Environment != null)
            {
                if (RetrieveCurrentProgram(EarSide.RIGHT_EAR).Environment.Features.ToList().Count() > 1)
                {
                    if (RetrieveCurrentProgram(EarSide.RIGHT_EAR).Environment.Features.Values.ToList().Find(p => p.ID == "E2E.SynchronizedAutosteering") != null)
                    {
                        AutosteeringRightMic = (RetrieveCurrentProgram(EarSide.RIGHT_EAR).Environment.Features["E2E.SynchronizedAutosteering"]);
                        if (AutosteeringRightMic != null)
                        {
                            WirelessSyncFeatureManager.ProcessSyncFeaturePair("E2E.SynchronizedAutosteering", (bool)AutosteeringRightMic.Value);
                        }
                    }
                }
            }
            else if (RetrieveCurrentProgram(EarSide.LEFT_EAR) != null && RetrieveCurrentProgram(EarSide.LEFT_EAR).Environment != null && RetrieveCurrentProgram(EarSide.LEFT_EAR).Environment.Features.ToList().Count() > 1)
            {
                if (RetrieveCurrentProgram(EarSide.LEFT_EAR).Environment.Features.Values.ToList().Find(p => p.ID == "E2E.SynchronizedAutosteering") != null)
                {
                    AutosteeringLeftMic = (RetrieveCurrentProgram(EarSide.LEFT_EAR).Environment.Features["E2E.SynchronizedAutosteering"]);
                    if (AutosteeringLeftMic != null)
                    {
                        WirelessSyncFeatureManager.ProcessSyncFeaturePair("E2E.SynchronizedAutosteering", (bool)AutosteeringLeftMic.Value);
                    }
                }
            }
            #endregion
            // Same remove-then-add pattern for the combined manager. AutorelateCompleted reuses
            // the undo handler because both only need a refresh.
            if (WinSession.Instance.CombinedFeatureManager != null)
            {
                WinSession.Instance.CombinedFeatureManager.PropertyChanged -= OnCombinedFeaturesChanged;
                WinSession.Instance.CombinedFeatureManager.PropertyChanged += OnCombinedFeaturesChanged;
            }
            if (_Session != null)
            {
                _Session.AutorelateCompleted -= OnUndoRedoInitiatedChange;
                _Session.AutorelateCompleted += OnUndoRedoInitiatedChange;
            }

            // Initial refresh, so the surround icon reflects the state present when the page
            // appears.
            RefreshSideData();
        }

        private void OnReconnectSelectionCompleted(object sender, EventArgs e)
        {
            RefreshSideData();
        }

        private void OnCombinedFeaturesChanged(object sender, PropertyChangedEventArgs e)
        {
            // A rebuilt CombinedFeatures list gets a fresh view model. The return skips the
            // IsE2EEnabled check, because the two property names are handled separately.
            if (e.PropertyName == "CombinedFeatures")
            {
                // The old view model is disposed so that it does not leak.
                if (this.ViewModel != null)
                {
                    this.ViewModel.Dispose();
                }

                ViewModel = new AdvancedFeaturePageViewModel(_ConfigMan.StrServiceManager,
                    WinSession.Instance.CombinedFeatureManager);
                return;
            }

            if (e.PropertyName == PropertyNames.IsE2EEnabled)
            {
                RefreshSideData();
            }
        }

        private void OnUndoRedoInitiatedChange(object sender, EventArgs e)
        {
            RefreshSideData();
        }

        /// <summary>
        /// Mirrors OnPageLoaded. ReconnectSelectionCompleted is removed again at the end, so it is
        /// detached even when no combined manager exists; removing a handler that is not attached
        /// has no effect.
        /// </summary>
        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            _Session.BassController.CalculateEventHandler -= OnCalculateEventHandler;
            UndoRedo.Instance.UndoRedoInitiatedChange -= OnUndoRedoInitiatedChange;
            if (WinSession.Instance.CombinedFeatureManager != null)
            {
                WinSession.Instance.CombinedFeatureManager.PropertyChanged -= OnCombinedFeaturesChanged;
                WinSession.Instance.ReconnectSelectionCompleted -= this.OnReconnectSelectionCompleted;
            }

            if (_Session != null)
            {
                _Session.AutorelateCompleted -= OnUndoRedoInitiatedChange;
            }

            WinSession.Instance.ReconnectSelectionCompleted -= this.OnReconnectSelectionCompleted;
        }
        #endregion

    }
}
