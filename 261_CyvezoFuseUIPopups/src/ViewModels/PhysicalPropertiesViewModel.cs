/*
 * Backs a popup where the physical-property features of the right and left ear are edited side by
 * side, each side held in its own SinglePhysicalProperties. At run time, opening the popup
 * refreshes vent visibility for each ear's active product and then snapshots each side's feature
 * values, keyed by feature ID, into two dictionaries. The Copy command mirrors one ear's
 * selections onto the other by position, and the OK command compares the current values with the
 * snapshots to decide whether to report a calibration result. Cancel and RevertChanges write the
 * snapshots back. The snapshots and the session's active products are the state shared by all of
 * these steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Popups.Models.PhysicalProperties;
using Cyvezo.Fuse.UI.Popups.ViewModels;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Popups.ViewModels
{
    public class PhysicalPropertiesViewModel : PopupBaseViewModel
    {
        /// <summary>
        /// Each bindable value is a dependency property, so WPF bindings in the view see every
        /// assignment made here, including the nulls set during Dispose.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(PhysicalPropertiesViewModel));
        public static readonly DependencyProperty IsCalibrateEnabledProperty = DependencyProperty.Register("IsCalibrateEnabled", typeof(bool), typeof(PhysicalPropertiesViewModel));
        public static readonly DependencyProperty IsCalibrateProperty = DependencyProperty.Register("IsCalibrate", typeof(bool), typeof(PhysicalPropertiesViewModel));
        public static readonly DependencyProperty RightSinglePhysicalPropertiesProperty = DependencyProperty.Register("RightSinglePhysicalProperties", typeof(SinglePhysicalProperties), typeof(PhysicalPropertiesViewModel));
        public static readonly DependencyProperty LeftSinglePhysicalPropertiesProperty = DependencyProperty.Register("LeftSinglePhysicalProperties", typeof(SinglePhysicalProperties), typeof(PhysicalPropertiesViewModel));
        public static readonly DependencyProperty OKCommandProperty = DependencyProperty.Register("OKCommand", typeof(DelegateCommand), typeof(PhysicalPropertiesViewModel));
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(DelegateCommand), typeof(PhysicalPropertiesViewModel));
        public static readonly DependencyProperty CopyCommandProperty = DependencyProperty.Register("CopyCommand", typeof(DelegateCommand<EarSide>), typeof(PhysicalPropertiesViewModel));

        private readonly ISession _Session;
        /// <summary>
        /// Snapshot of the right ear's feature values, keyed by feature ID and taken once at
        /// run-time start. DetectSideChanges and RestoreCachedSideFeatures read it; nothing updates
        /// it afterwards.
        /// </summary>
        private Dictionary<string, object> _RightFeatureValueCache;
        /// <summary>
        /// Left-ear counterpart of _RightFeatureValueCache, filled and read the same way.
        /// </summary>
        private Dictionary<string, object> _LeftFeatureValueCache;
        private ConfigMan _ConfigManInstance;
        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        public bool IsCalibrateEnabled
        {
            get { return (bool)GetValue(IsCalibrateEnabledProperty); }
            set { SetValue(IsCalibrateEnabledProperty, value); }
        }

        public bool IsCalibrate
        {
            get { return (bool)GetValue(IsCalibrateProperty); }
            set { SetValue(IsCalibrateProperty, value); }
        }

        public SinglePhysicalProperties RightSinglePhysicalProperties
        {
            get { return (SinglePhysicalProperties)GetValue(RightSinglePhysicalPropertiesProperty); }
            set { SetValue(RightSinglePhysicalPropertiesProperty, value); }
        }

        public SinglePhysicalProperties LeftSinglePhysicalProperties
        {
            get { return (SinglePhysicalProperties)GetValue(LeftSinglePhysicalPropertiesProperty); }
            set { SetValue(LeftSinglePhysicalPropertiesProperty, value); }
        }

        public DelegateCommand OKCommand
        {
            get { return (DelegateCommand)GetValue(OKCommandProperty); }
            set { SetValue(OKCommandProperty, value); }
        }

        public DelegateCommand CancelCommand
        {
            get { return (DelegateCommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public DelegateCommand<EarSide> CopyCommand
        {
            get { return (DelegateCommand<EarSide>)GetValue(CopyCommandProperty); }
            set { SetValue(CopyCommandProperty, value); }
        }

        /// <summary>
        /// Chains to the full constructor with every argument null, so a designer can build the
        /// view model without a session or products.
        /// </summary>
        public PhysicalPropertiesViewModel()
            : this(null, null, null, null, null, null)
        {

        }

        /// <summary>
        /// Commands are created before the side models. Both side models are built before the mode
        /// check, and the design-time branch then replaces them with models that have no product.
        /// </summary>
        public PhysicalPropertiesViewModel(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand, Product rightProduct, Product leftProduct, ConfigMan configManInstance)
            : base(stringService, closeCommand)
        {
            _Session = session;
            this._ConfigManInstance = configManInstance;
            InitializeCommands();
            RightSinglePhysicalProperties = new SinglePhysicalProperties(_Session, stringService, EarSide.RIGHT_EAR, rightProduct);
            LeftSinglePhysicalProperties = new SinglePhysicalProperties(_Session, stringService, EarSide.LEFT_EAR, leftProduct);
            if (IsInDesignMode)
            {
                InitializeDesignFields(session, stringService, closeCommand);
            }
            else
            {
                InitializeRunTimeFields(session, stringService, closeCommand);
            }
        }

        /// <summary>
        /// Calibration is enabled and pre-checked when at least one ear has a connected active
        /// product. Vent visibility is refreshed before the snapshots are taken, so Cancel and
        /// change detection compare against the state that held right after opening. A side whose
        /// model is null gets an empty snapshot.
        /// </summary>
        private void InitializeRunTimeFields(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand)
        {
            AddStrings(typeof(RunTimeStringIDs));
            WindowTitle = GetString(RunTimeStringIDs.Title);
            bool isCalibrate = IsConnected(EarSide.RIGHT_EAR) || IsConnected(EarSide.LEFT_EAR);
            IsCalibrateEnabled = isCalibrate;
            IsCalibrate = isCalibrate;
            RefreshSide(EarSide.BOTH_EARS);
            _LeftFeatureValueCache = CacheCurrentFeatureValues(EarSide.LEFT_EAR, LeftSinglePhysicalProperties != null ? LeftSinglePhysicalProperties.FeatureCollection : null);
            _RightFeatureValueCache = CacheCurrentFeatureValues(EarSide.RIGHT_EAR, RightSinglePhysicalProperties != null ? RightSinglePhysicalProperties.FeatureCollection : null);
        }

        /// <summary>
        /// Design-time setup needs no session data. It enables the calibrate option without
        /// checking it and takes no snapshots, so the caches stay null.
        /// </summary>
        private void InitializeDesignFields(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand)
        {
            AddStrings(typeof(DesignTimeStringIDs));
            WindowTitle = GetString(RunTimeStringIDs.Title);
            RightSinglePhysicalProperties = new SinglePhysicalProperties(session, stringService, EarSide.RIGHT_EAR, null);
            LeftSinglePhysicalProperties = new SinglePhysicalProperties(session, stringService, EarSide.LEFT_EAR, null);
            IsCalibrateEnabled = true;
        }

        /// <summary>
        /// CanCopy is attached to the Copy command. InvalidateRequerySuggested asks WPF to re-run
        /// the CanExecute checks, so bound buttons pick up the initial state.
        /// </summary>
        private void InitializeCommands()
        {
            OKCommand = new DelegateCommand((c) => { ExecuteOK(); });
            CancelCommand = new DelegateCommand((c) => { ExecuteCancel(); });
            CopyCommand = new DelegateCommand<EarSide>((c) => { ExecuteCopy(c); }, (c) => { return CanCopy(c); });
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// BOTH_EARS recurses once per ear, and NO_EARS or a missing session does nothing. For a
        /// single ear, VentFeatureVisibility is applied to that ear's active product in the
        /// session.
        /// </summary>
        private void RefreshSide(EarSide side)
        {
            if (side != EarSide.NO_EARS && _Session != null)
            {
                if (side == EarSide.BOTH_EARS)
                {
                    RefreshSide(EarSide.RIGHT_EAR);
                    RefreshSide(EarSide.LEFT_EAR);
                }
                else
                {
                    VentFeatureVisibility.SetVisibility(_Session.GetActiveProduct(side));
                }
            }
        }

        /// <summary>
        /// Each value is stored through Utils.Clone so that later edits to the live feature do not
        /// change the snapshot. Only RIGHT_EAR or LEFT_EAR with a non-null collection fill the
        /// dictionary; any other input returns it empty. Feature IDs must be unique, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<string, object> CacheCurrentFeatureValues(EarSide side, IEnumerable<Feature> featureCollection)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            if (featureCollection != null)
            {
                if (side == EarSide.RIGHT_EAR || side == EarSide.LEFT_EAR)
                {
                    foreach (var feature in featureCollection)
                    {
                        ret.Add(feature.ID, Utils.Clone(feature.Value));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The side argument is not used. Copying in either direction is allowed only when both
        /// ears hold the same product.
        /// </summary>
        private bool CanCopy(EarSide side)
        {
            return IsSameProduct();
        }

        /// <summary>
        /// Features are paired by position, so the copy runs only when both sides have the same
        /// number of features. For each source feature, the position of its selected value within
        /// its option list is found, and the destination is given its own option at that same
        /// position. For example, if the source options are [A, B, C] and B is selected, the index
        /// is 1, and the destination's option at index 1 is assigned. Features with no FeatureValue
        /// selected, or whose index falls outside the destination's list, are left unchanged.
        /// </summary>
        private void ExecuteCopy(EarSide side)
        {
            if (RightSinglePhysicalProperties != null && RightSinglePhysicalProperties.FeatureCollection != null
                && LeftSinglePhysicalProperties != null && LeftSinglePhysicalProperties.FeatureCollection != null &&
                RightSinglePhysicalProperties.FeatureCollection.Count == LeftSinglePhysicalProperties.FeatureCollection.Count)
            {
                ObservableCollection<Feature> source = null;
                ObservableCollection<Feature> destination = null;
                // RIGHT_EAR copies right to left; any other side value, BOTH_EARS included, copies
                // left to right.
                if (side == EarSide.RIGHT_EAR)
                {
                    source = RightSinglePhysicalProperties.FeatureCollection;
                    destination = LeftSinglePhysicalProperties.FeatureCollection;
                }
                else
                {
                    source = LeftSinglePhysicalProperties.FeatureCollection;
                    destination = RightSinglePhysicalProperties.FeatureCollection;
                }
                for (int i = 0; i < source.Count; i++)
                {
                    // int.MinValue marks "not found" and fails the later index >= 0 check, so an
                    // unmatched selection copies nothing.
                    int indexOfSourceElement = int.MinValue;
                    var sourceFeatureValue = source[i].Value as FeatureValue;
                    if (sourceFeatureValue != null)
                    {
                        var sourceValues = source[i].Values.Values.Cast<FeatureValue>().ToList();
                        if (sourceValues != null)
                        {
                            for (int j = 0; j < sourceValues.Count; j++)
                            {
                                if (sourceValues[j].FeatureValueId.Equals(sourceFeatureValue.FeatureValueId))
                                {
                                    indexOfSourceElement = j;
                                    break;
                                }
                            }
                        }

                        var destinationValues = destination[i].Values.Values.Cast<FeatureValue>().ToList();
                        if (destinationValues != null && indexOfSourceElement >= 0 && indexOfSourceElement < destinationValues.Count)
                        {
                            var copyValue = destinationValues[indexOfSourceElement];
                            if (copyValue != null)
                            {
                                destination[i].Value = copyValue;
                                // The notification is raised explicitly after the assignment so
                                // that bindings on the destination feature refresh.
                                destination[i].ForcePropertyNotifyPropertyChanged("Value");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calibrate is the result used when calibration is requested, an ear is connected and some
        /// ear changed since the snapshot.
        /// </summary>
        private void ExecuteOK()
        {
            // The connection check runs first, so DetectAnyChange and the calibrate flag are
            // consulted only when an ear is connected.
            if (IsConnected(EarSide.RIGHT_EAR) || IsConnected(EarSide.LEFT_EAR))
            {
                if (IsCalibrate && DetectAnyChange())
                {
                    CloseWindow(PopUpDialogResults.Calibrate);
                }
            }
            CloseWindow(PopUpDialogResults.OK);
        }

        /// <summary>
        /// The snapshot is restored before the window closes, so the features hold their opening
        /// values by the time the Cancel result is delivered.
        /// </summary>
        private void ExecuteCancel()
        {
            RestoreCachedFeatures();
            CloseWindow(PopUpDialogResults.Cancel);
        }

        /// <summary>
        /// The right side is checked first, and the left side is checked only when the right side
        /// shows no change.
        /// </summary>
        private bool DetectAnyChange()
        {
            if (!DetectSideChanges(RightSinglePhysicalProperties != null ? RightSinglePhysicalProperties.FeatureCollection : null, _RightFeatureValueCache))
            {
                return DetectSideChanges(LeftSinglePhysicalProperties != null ? LeftSinglePhysicalProperties.FeatureCollection : null, _LeftFeatureValueCache);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A feature counts as changed only when it is present in the snapshot and both its current
        /// and cached values are FeatureValue objects with different FeatureValueIds. Features
        /// missing from the snapshot, values of other types and null inputs are all treated as
        /// unchanged. The method returns at the first difference.
        /// </summary>
        private bool DetectSideChanges(IEnumerable<Feature> currentFeatures, Dictionary<string, object> cachedFeatures)
        {
            if (currentFeatures != null && cachedFeatures != null)
            {
                foreach (Feature feature in currentFeatures)
                {
                    if (cachedFeatures.ContainsKey(feature.ID))
                    {
                        FeatureValue currentValue = feature.Value as FeatureValue;
                        FeatureValue cachedValue = cachedFeatures[feature.ID] as FeatureValue;
                        if (currentValue != null && cachedValue != null && !currentValue.FeatureValueId.Equals(cachedValue.FeatureValueId))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both sides are restored from their own snapshots. Each call also resets the session's
        /// physical-properties cache when one exists.
        /// </summary>
        private void RestoreCachedFeatures()
        {
            RestoreCachedSideFeatures(RightSinglePhysicalProperties != null ? RightSinglePhysicalProperties.FeatureCollection : null, _RightFeatureValueCache);
            RestoreCachedSideFeatures(LeftSinglePhysicalProperties != null ? LeftSinglePhysicalProperties.FeatureCollection : null, _LeftFeatureValueCache);
        }

        /// <summary>
        /// Each snapshotted feature receives a fresh clone of its cached value, so a later restore
        /// still starts from an untouched copy. Features absent from the snapshot keep their
        /// current values.
        /// </summary>
        private void RestoreCachedSideFeatures(IEnumerable<Feature> currentFeatures, Dictionary<string, object> cachedFeatures)
        {
            if (currentFeatures != null && cachedFeatures != null)
            {
                foreach (Feature feature in currentFeatures)
                {
                    if (cachedFeatures.ContainsKey(feature.ID))
                    {
                        FeatureValue cachedValue = cachedFeatures[feature.ID] as FeatureValue;
                        feature.Value = Utils.Clone(cachedValue);
                    }
                }
            }
            // The session cache is reset only when it already exists. This runs once per side, so
            // a single restore can reset it twice.
            if (_Session.CachedPhysicalPropertiesFeatures != null)
            {
                _Session.ClearAndInitializePhysicalPropertiesCache();
            }
        }

        /// <summary>
        /// BOTH_EARS is true only if both ears are connected, and NO_EARS is always false. A single
        /// ear counts as connected when the session has an active product for that side and the
        /// product reports IsConnected.
        /// </summary>
        private bool IsConnected(EarSide side)
        {
            if (side == EarSide.NO_EARS)
            {
                return false;
            }
            else if (side == EarSide.BOTH_EARS)
            {
                return IsConnected(EarSide.RIGHT_EAR) && IsConnected(EarSide.LEFT_EAR);
            }
            else
            {
                IActiveProduct activeProduct = _Session.GetActiveProduct(side);
                return activeProduct != null && activeProduct.IsConnected;
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the check has two alternatives. The first is
        /// true when the session's right and left active products share a ProductStore.ProductID.
        /// The second is true when the two side models carry products with equal ProductIDs. Either
        /// one alone is enough.
        /// </summary>
        private bool IsSameProduct()
        {
            return (_Session != null) && (_Session.ActiveProductRight != null) && (_Session.ActiveProductLeft != null) && (_Session.ActiveProductRight.ProductStore.ProductID == _Session.ActiveProductLeft.ProductStore.ProductID) ||
                    (LeftSinglePhysicalProperties != null && RightSinglePhysicalProperties != null &&
                     LeftSinglePhysicalProperties.Product != null && RightSinglePhysicalProperties.Product != null &&
                     LeftSinglePhysicalProperties.Product.ProductID == RightSinglePhysicalProperties.Product.ProductID);
        }

        /// <summary>
        /// Reverting uses the same snapshot restore as Cancel but does not close the window.
        /// </summary>
        public override void RevertChanges()
        {
            RestoreCachedFeatures();
        }

        /// <summary>
        /// Each side model is disposed and its property cleared, so bindings see null. The commands
        /// are then released and the run-time string set is removed.
        /// </summary>
        public override void Dispose()
        {
            if (RightSinglePhysicalProperties != null)
            {
                RightSinglePhysicalProperties.Dispose();
                RightSinglePhysicalProperties = null;
            }
            if (LeftSinglePhysicalProperties != null)
            {
                LeftSinglePhysicalProperties.Dispose();
                LeftSinglePhysicalProperties = null;
            }
            DisposeCommands();
            RemoveStrings(typeof(RunTimeStringIDs));
        }

        private void DisposeCommands()
        {
            OKCommand = null;
            CancelCommand = null;
            CopyCommand = null;
        }

        /// <summary>
        /// Each entry pairs a key name with an ObjectName holding id -1 and display text, and is
        /// registered through AddStrings at design time.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>(nameof(Title), new ObjectName(-1, "Physical Properties"));

            public static readonly Tuple<string, ObjectName> Message = new Tuple<string, ObjectName>(nameof(Message), new ObjectName(-1, "Choose vent, dome, and tube sizes."));

            public static readonly Tuple<string, ObjectName> CalibrateDFS = new Tuple<string, ObjectName>(nameof(CalibrateDFS), new ObjectName(-1, "Calibrate DFS"));

            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>(nameof(RightEar), new ObjectName(-1, "Right Ear"));

            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>(nameof(LeftEar), new ObjectName(-1, "Left Ear"));

            public static readonly Tuple<string, ObjectName> Copy = new Tuple<string, ObjectName>(nameof(Copy), new ObjectName(-1, "Copy"));

            public static readonly Tuple<string, ObjectName> OK = new Tuple<string, ObjectName>(nameof(OK), new ObjectName(-1, "OK"));

            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>(nameof(Cancel), new ObjectName(-1, "Cancel"));

            public static readonly Tuple<string, ObjectName> PhysicalPropertiesInfo = new Tuple<string, ObjectName>(nameof(PhysicalPropertiesInfo), new ObjectName(-1, "Selecting a vent or dome option does not change the acoustic performance of the instrument receiver. The vent effect shown in the gain screen is an estimate of the output in the ear."));
        }

        /// <summary>
        /// String IDs that GetString looks up at run time. Each name matches a key in
        /// DesignTimeStringIDs.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Title = "3052";

            public const string Message = "2916";

            public const string CalibrateDFS = "2957";

            public const string RightEar = "2913";

            public const string LeftEar = "2914";

            public const string Copy = "2915";

            public const string OK = "2197";

            public const string Cancel = "2190";

            public const string PhysicalPropertiesInfo = "8730";
        }
    }
}
