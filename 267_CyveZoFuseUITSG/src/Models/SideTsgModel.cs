/*
 * Wraps one ear's TSG features for the UI. It reads and writes values through the TSG feature
 * service, runs each new value through CorrelationLogic first, and pushes the change to the other
 * ear through the synchronizer when the sides are linked. Initialize must run after construction;
 * until then _ActiveProduct is null and the feature list is empty, so IsVisible, IsEnabled and
 * HasProfile report false. Feature, dirty and product events are funneled into
 * FeaturePropertyChanged and StateChanged, and the session's refresh and loading state gates them.
 * Static flags, shared by the left and right instances, mark when TSG enabling or E2E applying is
 * under way.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.Tsg.BusinessLogic;

namespace CyveZo.Fuse.UI.Tsg.Models
{
    #region Using Statements

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Common.Validation;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.DomainServices;
    using CyveZo.Fuse.DomainServices.InstrumentProgramServicesImpl;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    #endregion Using Statements

    /// <summary>
    /// Model for the TSG.
    /// </summary>
    public class SideTsgModel : IDisposable
    {
        #region Fields

        /// <summary>
        /// Raised with no arguments for any active product event, so listeners must re-read
        /// whatever state they need themselves.
        /// </summary>
        public System.Action StateChanged;
        ITsgFeatureService _FeatureService;
        /// <summary>
        /// Receives (feature ID, property name) pairs. Within this class it is invoked only through
        /// RaiseFeaturePropertyChanged, so it stays silent while UI refresh is disabled or the
        /// session is reconfiguring, loading or reading.
        /// </summary>
        public Action<string, string> FeaturePropertyChanged;
        IFeatureSynchronizer _Synchronizer;
        ISession _Session;
        // ReSharper disable once InconsistentNaming
        internal readonly EarSide _Side;
        /// <summary>
        /// Features for this side, refilled by Initialize. Each entry has OnFeaturePropertyChanged
        /// attached, and the handler is detached again before the list is cleared, so
        /// re-initializing does not double-subscribe.
        /// </summary>
        readonly IList<IFeature> _Features;
        readonly ArgumentValidator _Validator = new ArgumentValidator();
        readonly CorrelationLogic _CorrelationLogic;
        ActiveProduct _ActiveProduct;
        /// <summary>
        /// Set only in Initialize, from the program's InputMode property. It stays false until a
        /// product is found.
        /// </summary>
        bool _IsInputModeStreamer;

        /// <summary>
        /// True if disposed, otherwise False.
        /// </summary>
        bool _IsDisposed;
        /// <summary>
        /// Starts true and is toggled by the session's enable and disable refresh events when they
        /// target this side or both ears.
        /// </summary>
        bool _IsUIRefreshEnabled = true;

        /// <summary>
        /// Static, so one value is shared by the left and right instances. Setting either flag to a
        /// different value resets DialogCounter.
        /// </summary>
        private static bool _bApplyingE2E;
        private static bool _bEnablingTSG;

        /// <summary>
        /// The side that currently holds the enabling slot. NO_EARS means the slot is free, which
        /// is the only state in which StartTSGEnabling succeeds.
        /// </summary>
        private static EarSide _EnablingTSGSide = EarSide.NO_EARS;

        /// <summary>
        /// Set true when the environmental-sync feature turns dirty during a device read or host
        /// load. While it is true and no load or read is running, the IsLinked setter ignores
        /// writes.
        /// </summary>
        private bool _bLodedFromDBorHI = false;

        internal static int DialogCounter { get; set; }

        internal static bool IsEnablingTSG 
        { 
            get 
            { 
                return _bEnablingTSG; 
            } 

            set
            {
                // The early return leaves DialogCounter untouched when the value does not change.
                if (_bEnablingTSG == value)
                    return;

                _bEnablingTSG = value;
                DialogCounter = 0;
            }
        }

        internal static bool IsApplyingE2E
        {
            get
            {
                return _bApplyingE2E;
            }

            set
            {
                if (_bApplyingE2E == value)
                    return;

                _bApplyingE2E = value;
                DialogCounter = 0;
            }
        }

        /// <summary>
        /// A non-reentrant guard shared by both sides. The first caller claims the slot and gets
        /// true, and any later call from either side gets false until the owner calls
        /// EndTSGEnabling. Example: Start(Left) gives true, Start(Right) gives false, End(Right)
        /// does nothing, and End(Left) frees the slot.
        /// </summary>
        internal static bool StartTSGEnabling(EarSide side)
        {
            if (_EnablingTSGSide != EarSide.NO_EARS)
                return false;

            _EnablingTSGSide = side;
            IsEnablingTSG = true;

            return true;
        }

        internal static void EndTSGEnabling(EarSide side)
        {
            // A side that does not hold the slot cannot release it, so an End call after a failed
            // Start leaves the other side's claim in place.
            if (side != _EnablingTSGSide)
                return;

            _EnablingTSGSide = EarSide.NO_EARS;
            IsEnablingTSG = false;
        }

        #endregion Fields

        #region Constructors and Cleanup

        /// <summary>
        /// Initializes a new instance of the <see cref="SideTsgModel"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="featureService">The TSG feature service.</param>
        /// <param name="synchronizer">The feature synchronizer.</param>
        /// <param name="side">The hearing instrument side.</param>
        public SideTsgModel(ISession session, ITsgFeatureService featureService, IFeatureSynchronizer synchronizer, EarSide side)
        {
            // Throws for any null argument before subscribing, so no handlers are attached when
            // construction fails.
            _Validator.VerifyParamsNonNull(session, featureService, synchronizer);

            _Session = session;
            // Each handler is removed before it is added, so there is a single subscription per
            // handler.
            _Session.EnableUIRefreshEvent -= OnEnableRefreshEvent;
            _Session.EnableUIRefreshEvent += OnEnableRefreshEvent;
            _Session.DisableUIRefreshEvent -= OnDisableRefreshEvent;
            _Session.DisableUIRefreshEvent += OnDisableRefreshEvent;
            _FeatureService = featureService;
            // Registers the feature IDs this model watches; OnFeatureDirty special-cases two of
            // them.
            _FeatureService.SubscribeToFeatures("E2E.IsMSPBEnabled", "E2E.TSG.EnvironmentalSynchronized", "TSG.Enabled");
            _FeatureService.FeatureDirty -= OnFeatureDirty;
            _FeatureService.FeatureDirty += OnFeatureDirty;
            _Synchronizer = synchronizer;
            _Side = side;
            _Features = new List<IFeature>();
            // CorrelationLogic receives a back reference to this model. It is initialized later,
            // in Initialize, once the feature list is loaded.
            _CorrelationLogic = new CorrelationLogic(this);
        }

        #endregion Constructors and Cleanup

        #region Properties

        internal CorrelationLogic CorrelationLogic
        {
            get { return _CorrelationLogic; }
        }

        internal ActiveProduct SideActiveProduct
        {
            get
            {
                return _ActiveProduct;
            }
        }

        #region TSG based properties

        /// <summary>
        /// Initializes TSG Model properties such as Features and Dependents.
        /// </summary>
        public void Initialize()
        {
            // With no active product for this side the whole body is skipped. _ActiveProduct
            // becomes null, but the previous features remain in the list.
            _ActiveProduct = _Session.GetActiveProduct(_Side);

            if (_ActiveProduct != null)
            {
                foreach (IFeature feature in _Features)
                {
                    feature.PropertyChanged -= OnFeaturePropertyChanged;
                }

                _Features.Clear();

                foreach (IFeature feature in _FeatureService.GetTsgDomainFeatures(_Side))
                {
                    _Features.Add(feature);
                    feature.PropertyChanged += OnFeaturePropertyChanged;
                }

                var programService = new InstrumentProgramService(_Session);

                if (programService != null)
                {
                    // Any of the three streaming input modes counts as streamer. Any other value,
                    // including null, gives false.
                    var inputMode = programService.GetPropertyObjectValue<string>("InputMode", _Side, "InputMode");
                    _IsInputModeStreamer = inputMode == "DAI" || inputMode == "Telecoil" || inputMode == "ExternalStreaming";
                }

                // Runs after _Features is refilled so that the correlation logic sees the current
                // features.
                _CorrelationLogic.Initialize();

                // Removing before adding prevents a second subscription when Initialize runs again
                // on the same product.
                _ActiveProduct.ActiveProductEvent -= OnActiveProductEvent;
                _ActiveProduct.ActiveProductEvent += OnActiveProductEvent;
              
            }
        }

        private void OnActiveProductEvent(FittingSystemEvents callbackID, EarSide earSide, object args)
        {
            if (StateChanged != null)
                StateChanged();
        }

        /// <summary>
        /// Gets a value indicating whether hearing inbt program has an inbt profile.
        /// </summary>
        /// <value>
        ///   <c>true</c> if hearing inbt program has profile; otherwise, <c>false</c>.
        /// </value>
        public bool HasProfile
        {
            get
            {
                // A presence test only: it is true when the loaded list contains TSG.Profile,
                // whatever that feature's value is.
                return _Features.Any(f => f.ID == "TSG.Profile");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the hearing instrument is configured to import audio signal from Streamer.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the hearing instrument is configured to import audio signal from Streamer; otherwise, <c>false</c>.
        /// </value>
        public bool IsInputModeStreamer
        {
            get
            {
                return _IsInputModeStreamer;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible
        {
            get
            {
                // Visible only when the product supports TSG and the TSG.Enabled feature was
                // loaded for this side.
                if (_ActiveProduct != null && _ActiveProduct.HasTsg)
                {
                    return _Features.Any(f => f.ID == "TSG.Enabled");
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Property Changed events of this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance's Property Changed events is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsPropertyChangedEventEnabled
        {
            get
            {
                // All four conditions must hold. For example, during a host load the events are
                // suppressed even with UI refresh enabled.
                return _IsUIRefreshEnabled && !_Session.IsReconfiguring && !_Session.IsLoadingFromHost && !_Session.IsReadingFromDevice;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is linked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is linked; otherwise, <c>false</c>.
        /// </value>
        public bool IsLinked
        {
            get
            {
                // Stays null when no product or program is loaded, and CanSyncProgram receives it
                // as null.
                int? currentSoloPrograminIndex = null;

                if (_ActiveProduct != null && _ActiveProduct.CurrentProgram != null)
                {
                    currentSoloPrograminIndex = _ActiveProduct.CurrentProgram.ProgramIndex;
                }

                // Reports linked only when the synchronizer is linked and cannot sync the current
                // program. For example, a linked synchronizer with CanSyncProgram(2) true gives
                // false.
                return _Synchronizer.IsLinked && (!_Synchronizer.CanSyncProgram(currentSoloPrograminIndex));
            }

            set
            {
                // Writes are dropped once data has come from the database or the instrument,
                // unless a host load or device read is still running.
                if (!_Session.IsLoadingFromHost && !_Session.IsReadingFromDevice && IsLodedFromDBorHI)
                {
                    return;
                }

                _Synchronizer.IsLinked = value;
            }
        }

        internal void ReSetLinkedStatus()
        {
            // Restores the synchronizer's link flag from the feature service's stored TSG link
            // state, subject to the setter's guard.
            IsLinked = _FeatureService.IsTsgLinked;
        }

        public bool IsLinkable
        {
            get { return _Synchronizer.IsLinkable; }
        }

        public bool CanSync
        {
            get { return _Synchronizer.CanSync; }
        }

        public bool IsSyncSupported
        {
            get { return _Synchronizer.IsSyncSupported; }
        }

        /// <summary>
        /// Hands the sync for the given side straight to the synchronizer.
        /// </summary>
        public void Sync(EarSide side)
        {
            _Synchronizer.Sync(side);
        }

        /// <summary>
        /// Tells listeners that the environmental sync feature changed after a sync finishes. It is
        /// still gated by IsPropertyChangedEventEnabled.
        /// </summary>
        public void OnSyncCompleted()
        {
            RaiseFeaturePropertyChanged("E2E.TSG.EnvironmentalSynchronized", "Value");
        }

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            // Enabled in every product state except Disconnected, and false before Initialize
            // finds a product.
            get { return _ActiveProduct != null && _ActiveProduct.State != ActiveProductState.Disconnected; }
        }

        public bool IsLodedFromDBorHI
        {
            get
            {
                return _bLodedFromDBorHI;
            }
            set
            {
                // Clearing the flag re-reads the link state before the field changes, so
                // ReSetLinkedStatus runs while the IsLinked setter still sees the old value. This
                // also happens when the flag is already false.
                if (false == value)
                {
                    ReSetLinkedStatus();
                }
                if (_bLodedFromDBorHI == value)
                    return;

                _bLodedFromDBorHI = value;
            }
        }
        /// <summary>
        /// Gets all feature ids.
        /// </summary>
        /// <returns>The feature ids.</returns>
        public List<string> GetFeatureIds()
        {
            // Returns a new list of the loaded features' IDs in list order; it is empty before
            // Initialize.
            List<string> featureIds = new List<string>();

            foreach (IFeature f in _Features)
            {
                featureIds.Add(f.ID);
            }

            return featureIds;
        }

        /// <summary>
        /// Gets the the hearing instrument feature value according to the given feature ID.
        /// </summary>
        /// <typeparam name="T">The generic type.</typeparam>
        /// <param name="featureId">The feature ID.</param>
        /// <param name="programIndex">An optional program number.</param>
        /// <returns>The feature value.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <c>featureId</c> is null or empty.</exception>
        /// <exception cref="ArgumentException">Thrown when feature is not found.</exception>
        public T GetFeatureValue<T>(string featureId, int? programIndex = null)
        {
            // Delegates to the feature service for this side and passes programIndex through
            // unchanged.
            return _FeatureService.GetFeatureValue<T>(featureId, _Side, programIndex);
        }

        public static object GetPropertyValue(object source, string propertyName)
        {
            // Looks the property up by name on the runtime type. A null source or a missing
            // property name makes the call throw.
            return source.GetType().GetProperty(propertyName).GetValue(source, null);
        }

        public T GetFeatureMin<T>(string featureId)
        {
            T min = default(T);
            // Only features whose runtime type is Feature qualify. An unknown ID or another
            // IFeature implementation yields default(T).
            var feature = _Features.FirstOrDefault(f => f.ID == featureId) as Feature;
            if (feature != null)
            {
                // Min is read by reflection on the runtime type. A null Min leaves default(T), and
                // the unboxing cast needs the exact type: a boxed int works for T=int but throws
                // for T=long.
                object value = ((object)feature).GetType().GetProperty("Min").GetValue(((object)feature), null);
                if (value != null)
                    min = (T)value;
            }
            return min;
        }

        public T GetFeatureMax<T>(string featureId)
        {
            T max = default(T);
            var feature = _Features.FirstOrDefault(f => f.ID == featureId) as Feature;
            if (feature != null)
            {
                // Uses the same reflection and exact-type unboxing as GetFeatureMin, but reads
                // Max.
                object value = ((object)feature).GetType().GetProperty("Max").GetValue(((object)feature), null);
                if (value != null)
                    max = (T)value;
            }
            return max;
        }

        public Feature GetFeature(string featureId)
        {
            // An empty list (before Initialize) returns null, the same result as an unknown ID.
            if (_Features != null && _Features.Count != 0)
            {
                return _Features.FirstOrDefault(f => f.ID == featureId) as Feature;
            }
            return null;
        }

        public T SetFeatureValue<T>(string featureId, T value, int? programIndex = null)
        {
            // The requested value is coerced first, and the coerced value is what gets stored,
            // synced and returned. Callers should therefore use the return value rather than their
            // input.
            T newValue  = (T)_CorrelationLogic.CoerceValue(featureId, value, programIndex);
            bool bEnabling = false; 
            // Only a TSG.Enabled write claims the shared enabling slot. If the other side already
            // holds it, bEnabling stays false and this call will not release it.
            if (featureId == "TSG.Enabled")
            {
                bEnabling = StartTSGEnabling(_Side);
            }

            _FeatureService.SetFeatureValue<T>(featureId, _Side, newValue, programIndex);

            // When the sides are linked, the feature just written is pushed to the other side.
            if (_Synchronizer.IsLinked)
            {
                _Synchronizer.SyncValue(_Side, featureId);
            }

            // Releases the slot only if this call claimed it, after both the write and the sync
            // have finished.
            if (bEnabling)
            {
                EndTSGEnabling(_Side);
            }
            return newValue;
        }

        public void SelectFeatureValue(string featureId, string featureValueId, int? programIndex = null)
        {
            // Selects one of the feature's enumerated values by value ID, then syncs it the same
            // way SetFeatureValue does.
            _FeatureService.SetFeatureToOneOfItsValues(featureId, _Side, featureValueId, programIndex);

            if (_Synchronizer.IsLinked)
            {
                _Synchronizer.SyncValue(_Side, featureId);
            }
        }

        public void SetDefaultFeatureValue<T>(string featureId, int? programIndex = null)
        {
            // The default is fetched without a program index but written to the given program.
            _FeatureService.SetFeatureValue(featureId, _Side, _FeatureService.GetDefaultFeatureValue<T>(featureId, _Side), programIndex);

            if (_Synchronizer.IsLinked)
            {
                _Synchronizer.SyncValue(_Side, featureId);
            }
        }

        public T GetDefaultFeatureValue<T>(string featureId)
        {
            return _FeatureService.GetDefaultFeatureValue<T>(featureId, _Side);
        }

        public List<T> GetFeatureValues<T>(string featureId)
        {
            List<T> values = new List<T>();
            IFeature feature = _Features.FirstOrDefault(f => f.ID == featureId);

            if (feature != null)
            {
                // Only Enum features produce values. Other data types, unknown IDs, and any T
                // other than IFeatureValue or ObjectName all give an empty list.
                if (feature.DataType == "Enum")
                {
                    if (typeof(T) == typeof(IFeatureValue))
                    {
                        foreach (var fv in feature.Values)
                        {
                            // The double cast through object lets the generic T hold the value
                            // without a compile-time conversion.
                            values.Add((T)(object)fv.Value);
                        }
                    }
                    else if (typeof(T) == typeof(ObjectName))
                    {
                        foreach (var fv in feature.Values)
                        {
                            // Convert.ChangeType returns the name unchanged when it is already of
                            // type T; otherwise the conversion needs IConvertible support or it
                            // throws.
                            values.Add((T)Convert.ChangeType(fv.Value.FeatureValueName, typeof(T)));
                        }
                    }
                }
            }

            return values;
        }

        public void SetFeatureEnabled(string featureId, bool value, int? programIndex = null)
        {
            _FeatureService.SetFeatureIsEnabled(featureId, _Side, value, programIndex);
        }

        public bool GetFeatureEnabled(string featureId)
        {
            return _FeatureService.IsFeatureEnabled(featureId, _Side);
        }

        public void SetFeatureIsVisible(string featureId, bool value)
        {
            _FeatureService.SetFeatureIsVisible(featureId, _Side, value);
        }

        public bool GetFeatureIsVisible(string featureId)
        {
            return _FeatureService.IsFeatureVisibile(featureId, _Side);
        }

        public void OnFeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IFeature feature = sender as IFeature;

            // Ignores senders that are not features and null event args.
            if (feature != null && e != null)
            {
                // Listeners hear about the change before the correlation logic reacts to it.
                RaiseFeaturePropertyChanged(feature.ID, e.PropertyName);
                _CorrelationLogic.OnFeatureValueChanged(feature);
            }
        }

        private void OnFeatureDirty(EarSide side, string featureId)
        {
            if (_Session == null || string.IsNullOrWhiteSpace(featureId))
                return;

            // When both ears are loaded and on different programs, dirty notices are ignored
            // entirely.
            if (_Session.ActiveProductRight != null && _Session.ActiveProductLeft != null &&
                _Session.ActiveProductRight.CurrentProgram != null && _Session.ActiveProductLeft.CurrentProgram != null &&
                _Session.ActiveProductRight.CurrentProgram.ProgramIndex != _Session.ActiveProductLeft.CurrentProgram.ProgramIndex)
            {
                return;
            }

            // Any other feature changed outside a read or load unlinks the sides when they can
            // sync; for example, linked with CanSync true becomes unlinked. No notification is
            // raised on this path.
            if (featureId != "E2E.TSG.EnvironmentalSynchronized" && featureId != "E2E.IsMSPBEnabled"
                && !_Session.IsReadingFromDevice && !_Session.IsLoadingFromHost)
            {
                IsLinked = IsLinked && !CanSync;

                return;
            }
            else if(featureId == "E2E.TSG.EnvironmentalSynchronized")
            {
                // The stored link state is applied before the flag is raised. Once
                // IsLodedFromDBorHI is true, the IsLinked setter stops accepting writes outside
                // loads and reads.
                if (_Session.IsReadingFromDevice || _Session.IsLoadingFromHost)
                {
                    IsLinked = _FeatureService.IsTsgLinked;
                    IsLodedFromDBorHI = true;
                }
            }
            // Reached for the two E2E IDs at any time, and for every ID while a device read or
            // host load is running.
            RaiseFeaturePropertyChanged(featureId, "Value");
        }


        public void RaiseFeaturePropertyChanged(string featureId, string propertyName)
        {
            // Notifications are dropped rather than queued while events are disabled.
            if (IsPropertyChangedEventEnabled)
            {
                if (FeaturePropertyChanged != null)
                    FeaturePropertyChanged(featureId, propertyName);
            }
        }

        private void OnDisableRefreshEvent(object sender, EventArgs e)
        {
            // The session passes the affected EarSide as the sender. A sender of any other type
            // makes the unboxing cast throw.
            var side = (EarSide)sender;

            if (side == EarSide.BOTH_EARS || side == _Side)
                _IsUIRefreshEnabled = false;
        }

        private void OnEnableRefreshEvent(object sender, EventArgs e)
        {
            var side = (EarSide)sender;

            if (side == EarSide.BOTH_EARS || side == _Side)
                _IsUIRefreshEnabled = true;
        }

        /// <summary>
        /// Copies the global IsMSVCEnabled value into this side's current program setting.
        /// </summary>
        internal void SetVolumSyncOnProgramToGlobal()
        {
            ((ITsgFeatureService) _FeatureService).SetCurrentProgramFeatureValue("E2E.IsMSVCEnabled", _Side, _FeatureService.GetFeatureValue<bool>("E2E.IsMSVCEnabled", _Side));
        }

        /// <summary>
        /// Forces this side's current program IsMSVCEnabled setting to false.
        /// </summary>
        internal void SetVolumSyncOnProgramOff()
        {
            ((ITsgFeatureService)_FeatureService).SetCurrentProgramFeatureValue("E2E.IsMSVCEnabled", _Side, false);
        }

        #endregion TSG based properties

        #endregion Properties

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing. The method detaches the handlers this class attached to
            // the session, the service and the product.
            if (!_IsDisposed)
            {
                _Session.EnableUIRefreshEvent -= OnEnableRefreshEvent;
                _Session.DisableUIRefreshEvent -= OnDisableRefreshEvent;
                _FeatureService.FeatureDirty -= OnFeatureDirty;

                // _ActiveProduct is null when Initialize never found a product, and then no
                // product handler was attached.
                if(_ActiveProduct != null)
                _ActiveProduct.ActiveProductEvent -= OnActiveProductEvent;

                _IsDisposed = true;
            }
        }

        #endregion IDisposable Members
    }
}
