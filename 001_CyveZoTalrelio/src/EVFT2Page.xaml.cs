/*
 * Shows and edits per-ear classifier sliders built from the "EVFT.Volume.GainDepths" feature of
 * each ear's current program environment, and offers per-ear reset combos. On load, each ear's
 * undo stack is cleared, its classifier handles are cached and the PNR state is synchronized;
 * RefreshSide then rebuilds the left and right collections and updates the PNR flag and the
 * enablement of the reset combos. Slider moves are recorded as undoable changes and, when the UI
 * is linked, copied to matching classifiers on the other ear. Resets to defaults or zeros run
 * inside one transaction and can also reach the other ear. Dispose disposes every classifier item.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.ADLDataManager;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.FittingControls.Views;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for EVFT2.xaml
    /// </summary>
    public partial class EVFT2Page : FittingSubPage
    {
        #region Constants
        /// <summary>
        /// ResetValues selects this stack before it resets, and InitializeEVFTMode clears it for
        /// each ear on load.
        /// </summary>
        private const string _UndoStackName = "Evft Reset";
        /// <summary>
        /// Shared by slider changes and resets, so either kind of change is grouped under this
        /// transaction name.
        /// </summary>
        private const string _TransactionName = "Change EVFT2";
        /// <summary>
        /// Item indices of the reset combos. Index 0 is the resting selection that both handlers
        /// restore after every pick, so selecting it does nothing.
        /// </summary>
        private const int INDEX_RESETTO = 0;
        private const int INDEX_DEFAULTS = 1;
        private const int INDEX_ZEROS = 2;

        /// <summary>
        /// Registered with WinSession under "EVFT2Page" in the constructor. The values are string
        /// IDs and are passed on unchanged.
        /// </summary>
        private static class LocalStringIDs
        {
            public const string Max = "3735";
            public const string Min = "3737";
            public const string AdjustNoiseReduction = "3736";
        }

        /// <summary>
        /// These names match the names given to the dependency property registrations below.
        /// </summary>
        public static class PropertyNameKeys
        {
            public const string LeftClassifiers = "LeftClassifiers";
            public const string RightClassifiers = "RightClassifiers";
            public const string EnablePNR = "EnablePNR";
        }
        #endregion

        #region Properties

        /// <summary>
        /// The default collection in the metadata is one instance shared by every page, which is
        /// why the constructor assigns a new collection to each page.
        /// </summary>
        public static readonly DependencyProperty LeftClassifiersProperty = DependencyProperty.Register("LeftClassifiers", typeof (ObservableCollection<ClassifierData>), typeof (EVFT2Page), new PropertyMetadata(new ObservableCollection<ClassifierData>()));

        public ObservableCollection<ClassifierData> LeftClassifiers
        {
            get { return (ObservableCollection<ClassifierData>) GetValue(LeftClassifiersProperty); }
            set { SetValue(LeftClassifiersProperty, value); }
        }

        public static readonly DependencyProperty RightClassifiersProperty = DependencyProperty.Register("RightClassifiers", typeof (ObservableCollection<ClassifierData>), typeof (EVFT2Page), new PropertyMetadata(new ObservableCollection<ClassifierData>()));

        public ObservableCollection<ClassifierData> RightClassifiers
        {
            get { return (ObservableCollection<ClassifierData>) GetValue(RightClassifiersProperty); }
            set { SetValue(RightClassifiersProperty, value); }
        }

        /// <summary>
        /// Stays true until the first EvaluatePNR call replaces it.
        /// </summary>
        public static readonly DependencyProperty EnablePNRProperty = DependencyProperty.Register("EnablePNR", typeof(bool), typeof(EVFT2Page), new PropertyMetadata(true));

        public bool EnablePNR
        {
            get { return (bool)GetValue(EnablePNRProperty); }
            set { SetValue(EnablePNRProperty, value); }
        }

        /// <summary>
        /// Cached per ear by SetHandles. Used to build classifier data and to reset to defaults,
        /// and left unchanged when the ear has no active product or store.
        /// </summary>
        private ClassifierHandleTypes RightHandles { get; set; }
        private ClassifierHandleTypes LeftHandles { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// True only while ResetToDefaults runs its helper. ValueChanged then ignores slider
        /// events, so they create no undo records and are not mirrored.
        /// </summary>
        private bool _IsSettingToDefaultValue = false;

        #endregion
        
        #region Constructors

        /// <summary>
        /// The collections are assigned before InitializeComponent, so the XAML bindings see this
        /// page's own instances and not the shared defaults.
        /// </summary>
        public EVFT2Page()
        {
            WinSession.Instance.AddStrings("EVFT2Page", typeof(LocalStringIDs));
            LeftClassifiers = new ObservableCollection<ClassifierData>();
            RightClassifiers = new ObservableCollection<ClassifierData>();
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        #endregion
         
        #region Event Handlers

        /// <summary>
        /// "ActiveProductRight" is one of the names RefreshSide accepts, and BOTH_EARS makes it
        /// rebuild the right ear and then the left.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeEVFTMode(EarSide.BOTH_EARS);
            RefreshSide(EarSide.BOTH_EARS, "ActiveProductRight");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// BOTH_EARS recurses right then left, which clears the undo stack once per ear. PNR is
        /// synchronized only when the environment holds a non-null "EVFT.Mode" entry.
        /// </summary>
        private void InitializeEVFTMode(EarSide side)
        {
            if(side == EarSide.NO_EARS) return;
            if (side == EarSide.BOTH_EARS)
            {
                InitializeEVFTMode(EarSide.RIGHT_EAR);
                InitializeEVFTMode(EarSide.LEFT_EAR);
                return;
            }
            UndoRedo.ClearStack(_UndoStackName);
            SetHandles(side);
            var program = RetrieveCurrentProgram(side);
            if (null == program) return;
            if (null == program.Environment) return;
            if (null == program.Environment.Features) return;

            if (false == program.Environment.Features.ContainsKey("EVFT.Mode")) return;

            var f = program.Environment.Features["EVFT.Mode"];

            if(null == f) return;

            EVFTDataHelper.SynchronizeEVFTPnr(program.Environment, false);
        }

        private void SetHandles(EarSide side)
        {
           // Callers must split BOTH_EARS into single ears before they call this method.
           if(side == EarSide.NO_EARS || side == EarSide.BOTH_EARS ) throw new ArgumentException("EVFT2Page SetHandles only Supports Left or Right Earside");
            var product = Session.Instance.GetActiveProduct(side);
            if (null == product) return;
            if (null == product.ProductStore) return;
            if (side == EarSide.RIGHT_EAR)
            {
                RightHandles = product.ProductStore.ClassifierHandles;
            }
            else
            {
                LeftHandles = product.ProductStore.ClassifierHandles;
            }
        }

        /// <summary>
        /// Only the five listed property names cause work; any other name returns at once. For
        /// BOTH_EARS, each single-ear call does its own rebuild, PNR check and combo update. For
        /// example, "Environment" with BOTH_EARS rebuilds the right ear first and then the left.
        /// </summary>
        public override void RefreshSide(EarSide side, string property)
        {
            switch (property)
            {
                case "ActiveProductLeft":
                case "ActiveProductRight":
                case "Environment":
                case "CurrentProgram":
                case "IsFitted":
                    break;
                default:
                    return;
            }

            switch (side)
            {
                case EarSide.NO_EARS:
                    return;
                case EarSide.BOTH_EARS:
                    RefreshSide(EarSide.RIGHT_EAR, property);
                    RefreshSide(EarSide.LEFT_EAR, property);
                    return;
                case EarSide.LEFT_EAR:
                case EarSide.RIGHT_EAR :
                    CreateClasifierData(side);
                    break;
            }
            EvaluatePNR();
            SetNoDataResetVisibility(side);
        }

        private void EvaluatePNR()
        {
            // This checks both ears whatever side was refreshed, so PNR is enabled if either ear
            // qualifies.
            EnablePNR = HasPerEnvironmentValue(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// Rebuilds one ear's collection. The old items are disposed first, so stale sliders
        /// disappear even when the program lacks the feature.
        /// </summary>
        private void CreateClasifierData(EarSide side)
        {
            if(side == EarSide.NO_EARS || side == EarSide.BOTH_EARS) throw new ArgumentException();

            ObservableCollection<ClassifierData> classifiers = null;
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    classifiers = LeftClassifiers;
                    break;
                case EarSide.RIGHT_EAR:
                    classifiers = RightClassifiers;
                    break;
            }
            
            if(null == classifiers)return;
           ClearClassifiers(side); 

            var program = RetrieveCurrentProgram(side);
            if (null == program) return;
            if (null == program.Environment) return;
            if (false == program.Environment.Features.ContainsKey("EVFT.Volume.GainDepths")) return;
            
            try
            {
                // The handles are refreshed so the helper receives the handles of the current
                // active product.
                SetHandles(side);
                var handleType = side == EarSide.RIGHT_EAR ? RightHandles : LeftHandles;

                var allClassifiers = EVFTDataHelper.GetClassifierData(program.Environment, handleType, ConfigMan.Instance.StrServiceManager, "EVFT.Volume.GainDepths", side);

                foreach (var classifier in allClassifiers)
                {
                    // ValueChanged records the undo entry for slider moves itself.
                    classifier.RecordUndoTransaction = false;
                    classifiers.Add(classifier);
                }
            }
            catch
            {
                // Any failure is logged and swallowed. Items already added stay in the collection.
                Logger.LogData("Unable To Create Classifier Data for [" + side +"]", false);
            }
        }

        /// <summary>
        /// The collection is copied with ToList before the items are disposed, then it is cleared.
        /// NO_EARS matches no case and does nothing.
        /// </summary>
        private void ClearClassifiers(EarSide side)
        {
            ObservableCollection<ClassifierData> classifiers = null;
            switch (side)
            {
                case EarSide.BOTH_EARS:
                    ClearClassifiers(EarSide.LEFT_EAR);
                    ClearClassifiers(EarSide.RIGHT_EAR);
                    return;
                case EarSide.LEFT_EAR:
                    classifiers = LeftClassifiers;
                    break;
                case EarSide.RIGHT_EAR:
                    classifiers = RightClassifiers;
                    break;
            }

            if (null != classifiers)
            {
                classifiers.ToList().ForEach(c=>c.Dispose());
                classifiers.Clear();
            }
        }

        /// <summary>
        /// Mirrors a changed value only when the UI is linked and the other ear has at least one
        /// enabled classifier. A destination item is updated when it shares any ID with the source.
        /// </summary>
        private void ChangeOtherEarFeature(EarSide otherSide, ClassifierData source)
        {
            if(false == WinSession.Instance.IsUILinked)return;
            if(false == AreSideSlidersEnabled(otherSide)) return;
            switch (otherSide)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    return;
                default:
                    if (null == source) return;
                    break;
            }
            ObservableCollection<ClassifierData> classifiers = null;
            switch (otherSide)
            {
                case EarSide.LEFT_EAR:
                    classifiers = LeftClassifiers;
                    break;
                case EarSide.RIGHT_EAR:
                    classifiers = RightClassifiers;
                    break;
            }

            if (null == classifiers || classifiers.Count == 0) return;

            foreach (var dest in classifiers)
            {
                // For example, with source IDs {3,5}, a destination with {5,7} has a match count
                // of 1 and takes the value, while one with {7} has a count of 0 and is skipped.
                var match = dest.IDs.Count(id => source.IDs.Contains(id));
                if(match > 0) dest.Value = source.Value;
            }
        }

        /// <summary>
        /// For a single ear, every condition must hold: the "EVFT.Mode", "EVFT.PNR.GainDepths" and
        /// "NoiseTracker" features exist, and NoiseTracker is enabled and has a "PerEnv" value.
        /// </summary>
        private bool HasPerEnvironmentValue(EarSide curSide)
        {
            if(EarSide.NO_EARS == curSide) return false;
            if(EarSide.BOTH_EARS == curSide)
                return HasPerEnvironmentValue(EarSide.LEFT_EAR) || HasPerEnvironmentValue(EarSide.RIGHT_EAR);
            var currentProgram = RetrieveCurrentProgram(curSide);
            if (null != currentProgram &&
                 null != currentProgram.Environment &&
                 null != currentProgram.Environment.Features &&
                 currentProgram.Environment.Features.ContainsKey("EVFT.Mode") &&
                 currentProgram.Environment.Features.ContainsKey("EVFT.PNR.GainDepths") &&
                 currentProgram.Environment.Features.ContainsKey("NoiseTracker") &&
                 currentProgram.Environment.Features["NoiseTracker"].Values != null &&
                currentProgram.Environment.Features["NoiseTracker"].Values.ContainsKey("PerEnv") &&
                 currentProgram.Environment.Features["NoiseTracker"].Enabled )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables an ear's reset combo only when at least one of its bound classifiers is enabled.
        /// The data is read from the list control's ItemsSource, so if that source is not a
        /// ClassifierData collection the combo is left as it is.
        /// </summary>
        private void SetNoDataResetVisibility(EarSide side)
        {
            ItemsControl items = null;
            ComboBox box = null;
            switch (side)
            {
                case EarSide.NO_EARS:
                    return;
                case EarSide.BOTH_EARS:
                    SetNoDataResetVisibility(EarSide.RIGHT_EAR);
                    SetNoDataResetVisibility(EarSide.LEFT_EAR);
                    // After the recursion, items stays null, so the checks below return.
                    break;
                case EarSide.LEFT_EAR:
                    items = leftClassifiersList;
                    box = cboResetLeft;
                    break;
                case EarSide.RIGHT_EAR:
                    items = rightClassifiersList;
                    box = cboResetRight;
                    break;
            }

            if (null == items) return;
            if (null == box) return;

            var classifiers = items.ItemsSource as ObservableCollection<ClassifierData>;
            if (null != classifiers)
            {
                box.IsEnabled = classifiers.Any(classifier => classifier.Enabled);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Applies a user or programmatic slider move to its classifier inside an undo transaction.
        /// </summary>
        private void ValueChanged(object sender, DiscreteChangeEventArgs e)
        {
            var slider = sender as DiscreteSlider;
            if(null == slider)return;
            var classifier = slider.DataContext as ClassifierData;
            if(null == classifier)return;
            var program = RetrieveCurrentProgram(classifier.Side);
            bool valuesChanging = true;
            
            // With no EVFT classifier list, valuesChanging stays true. Otherwise it is true when
            // any of those classifiers reports IsCombinedEVFTValueChanging as false.
            if (classifier.EVFT != null && classifier.EVFT.Classifiers != null)
                valuesChanging = classifier.EVFT.Classifiers.Any(classifier1 => classifier1.IsCombinedEVFTValueChanging == false);


            // Events during an initial fit, during a defaults reset, or while every EVFT
            // classifier is combined-changing are ignored.
            if (null == program || program.IsInitialFitInProgess || _IsSettingToDefaultValue || !valuesChanging) return;

            var IsInTransaction = false;
            // A transaction is started only when none is open. IsInTransaction therefore marks
            // whether this handler owns it, and that flag is passed to EndTransaction.
            if (!UndoRedo.HasCurrentTransaction)
                IsInTransaction = UndoRedo.StartTransaction(_TransactionName);

            // The old value is recorded before the new value is assigned, so undo can restore it.
            UndoRedo.Record(classifier, "Value",e.OldValue);

            classifier.Value = slider.Value;
            // Only user moves are mirrored to the other ear.
            if (e.IsUserChange)
                ChangeOtherEarFeature(classifier.Side.GetOppositeSide(), classifier);
            
            UndoRedo.EndTransaction(IsInTransaction);
        }

        /// <summary>
        /// Ignored before load, so selections set while the XAML loads trigger no reset. Setting
        /// the index back to 0 raises this handler again, and EvaluateResetComboBox treats index 0
        /// as a no-op.
        /// </summary>
        private void cboResetRight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(false == IsLoaded) return;
            var source = sender as ComboBox;
            if(-1 == source.SelectedIndex) throw new Exception("Invalid Combo. SelectedItem is empty");
            EvaluateResetComboBox(source.SelectedIndex, EarSide.RIGHT_EAR);
            source.SelectedIndex = (int)INDEX_RESETTO;
        }

        /// <summary>
        /// Left-ear twin of the right handler, with the same load guard and return to index 0.
        /// </summary>
        private void cboResetLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == IsLoaded) return;
            var source = sender as ComboBox;
            if (-1 == source.SelectedIndex) throw new Exception("Invalid Combo. SelectedItem is empty");
            EvaluateResetComboBox(source.SelectedIndex, EarSide.LEFT_EAR);
            source.SelectedIndex = (int)INDEX_RESETTO;
        }

        private void OnPNRClicked(object sender, RoutedEventArgs e)
        {
       
            // The dialog is modal and uses the current session and string service.
            var dlg = new PNRDialog(Session.Instance, ConfigMan.Instance.StrServiceManager);
            dlg.ShowDialog();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Index 1 resets to defaults, index 2 resets to zeros, index 0 does nothing, and any other
        /// index throws.
        /// </summary>
        private void EvaluateResetComboBox(int selectedIndex, EarSide side)
        {
            switch (selectedIndex)
            {
                case (int) INDEX_DEFAULTS:
                    ResetValues(side, ResetType.Defaults);
                    break;
                case (int) INDEX_ZEROS:
                    ResetValues(side, ResetType.Zeros);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
             case INDEX_RESETTO:
                    
                    break;
            }
        }

        /// <summary>
        /// Dispatches one ear, or both, to the matching reset; an unknown type throws.
        /// </summary>
        private void EvaluateResetType(EarSide side, ResetType resetType)
        {
            switch (resetType)
            {
                case ResetType.Defaults:
                    ResetToDefaults(side);
                    break;
                case ResetType.Zeros:
                    ResetToZeros(side);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Resets one ear and, when linked, the other ear if it has enabled sliders, all within one
        /// transaction. The finally block ends the transaction even when a reset throws.
        /// </summary>
        private void ResetValues(EarSide side, ResetType resetType)
        {
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS) throw new ArgumentException();
            UndoRedo.StackName = _UndoStackName;
            var inTransaction = false;
            try
            {
                inTransaction = UndoRedo.StartTransaction(_TransactionName);

                EvaluateResetType(side, resetType);

                if (WinSession.Instance.IsUILinked)
                {
                    var otherSide = side.GetOppositeSide();
                    if (AreSideSlidersEnabled(otherSide))
                        EvaluateResetType(otherSide, resetType);
                }
            }
            finally
            {
                UndoRedo.EndTransaction(inTransaction);
            }
        }

        /// <summary>
        /// Same dispatch as EvaluateResetType with the arguments in the other order.
        /// </summary>
        private void ProcessReset(ResetType type, EarSide side)
        {
            switch (type)
            {
                case ResetType.Defaults:
                    ResetToDefaults(side);
                    break;
                case ResetType.Zeros:
                    ResetToZeros(side);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// BOTH_EARS zeros the right ear and then the left, and NO_EARS does nothing.
        /// </summary>
        private void ResetToZeros(EarSide side)
        {
            switch (side)
            {
                case EarSide.RIGHT_EAR:
                    EVFTDataHelper.ResetClassifiersToZero(RightClassifiers);
                    break;
                case EarSide.LEFT_EAR:
                    EVFTDataHelper.ResetClassifiersToZero(LeftClassifiers);
                    break;
                case EarSide.BOTH_EARS:
                    ResetToZeros(EarSide.RIGHT_EAR);
                    ResetToZeros(EarSide.LEFT_EAR);
                    break;
                case EarSide.NO_EARS:
                    break;
            }
        }

        /// <summary>
        /// A single ear needs its program, the audiogram for that side and an environment. The log
        /// line is written whenever any of these is missing or the helper returns false.
        /// </summary>
        private void ResetToDefaults(EarSide side)
        {
            switch (side)
            {
                case EarSide.BOTH_EARS:
                    ResetToDefaults(EarSide.RIGHT_EAR);
                    ResetToDefaults(EarSide.LEFT_EAR);
                    break;
                case EarSide.NO_EARS:
                    break;
                default:
                    var program = RetrieveCurrentProgram(side);
                    Audiogram aChart = Session.Instance.Audiograms[side];
                     if (null != program && null != aChart)
                    {
                        var env = program.Environment;
                        if (null != env)
                        {
                            // The flag covers only the helper call, so slider events raised by the
                            // reset are skipped in ValueChanged.
                            _IsSettingToDefaultValue = true;
                            var handleList = (side == EarSide.RIGHT_EAR) ? RightHandles : LeftHandles;
                            var isReset = EVFTDataHelper.ResetVolClassifiersToDefault(aChart, env, "EVFT.Volume.GainDepths", handleList);
                            _IsSettingToDefaultValue = false;
                            if(isReset)
                            {
                                return;
                            }
                        }
                    }
                    Logger.LogData("EVFT.Volume.GainDepths feature not found!", false);
                    break;
            }
        }

        /// <summary>
        /// NO_EARS and BOTH_EARS select no collection and return false.
        /// </summary>
        private bool AreSideSlidersEnabled(EarSide side)
        {
            ObservableCollection<ClassifierData> classifiers = null;
            if (EarSide.RIGHT_EAR == side)
                classifiers = RightClassifiers;
            else if (EarSide.LEFT_EAR == side)
                classifiers = LeftClassifiers;
            if (null != classifiers)
                return classifiers.Any(classifier => classifier.Enabled);
            return false;
        }

        #endregion
         
        /// <summary>
        /// These values are not combo indices; EvaluateResetComboBox maps the indices to them.
        /// </summary>
        private enum ResetType
        {
            Defaults = 1,
            Zeros = 2
        }

        /// <summary>
        /// Unsubscribes the load handler and disposes the classifier items of both ears before the
        /// base class disposes.
        /// </summary>
        public override void Dispose()
        {
            Loaded -= OnLoaded;
            ClearClassifiers(EarSide.BOTH_EARS);
            base.Dispose();
        }
    }
}
