using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Domain.DomainSupport.SessionServices
{
    /// <summary>
    /// The goals of this feature service are as follows:
    ///   * Simplify getting features from the session.
    ///   * Do not propagate Fuse model quirks to handler implementations.
    ///   * Where possible, do not return nulls -- throw exceptions when something isn't right.
    ///   * Handle invalidation of feature instances for the client.
    ///   * Provide easy recursive null checking -- one place to reference validity.
    ///   
    /// TSGNotes:
    ///   * Currently this uses a string key to retrieve features -- it assumes a global (i.e. ear independent) 
    ///     feature naming convention.
    ///   * It also uses Side as in ear side.  This is different from what is stored in the proxies for 
    ///     derived handlers, but it follows preexisting naming conventions.  Note that in almost all cases 
    ///     proxies operate on the EarSide for the "non-deferred" (i.e. non transactioned) session object which is 
    ///     the standard for older model validation logic.
    /// </summary>
    public class CurrentProgramFeaturesService : IDisposable
    {
        /// <summary>
        /// Fires on changes to features dictionary (add/remove) or on changes to complete feature instances
        /// such as a change of "Feature.Value" being a separate instance.
        /// 
        /// Does NOT fire on changes to an extant feature's properties (e.g. an increase to Feature.Value).
        /// </summary>
        public event PropertyChangedEventHandler AllFeaturesChanged;

        /// <summary>
        /// Optional callback that will be fired when all features are changed -- if the client is easier with 
        /// a callback then an event.
        /// </summary>
        public Action AllFeaturesChangedCallback { get; set; }

        /// <summary>
        /// Required for disposal pattern.
        /// </summary>
        private Boolean _IsDisposed;

        /// <summary>
        /// Fires when a particular feature has changed value.
        /// </summary>
        public event EventHandler<FeatureValueChangeEventArgs> FeatureValueChanged;

        /// <summary>
        /// Ear side to retrieve from -- typically proxies will use the deferred session object for 
        /// retrieving the left or right side.  However, the validation of the session is typically
        /// meant to reference the non-deferred object.
        /// </summary>
        public CyveZo.Fuse.Common.EarSide Side
        {
            get
            {
                return _EarSide;
            }
            protected set
            {
                _EarSide = value;
            }
        }
        /// <summary>
        /// Backing store for property: Side.
        /// </summary>
        private Common.EarSide _EarSide;

        /// <summary>
        /// Overall Fuse session object wherein the feture instances live.  Not
        /// typically used by fitting handlers directly, but could be to do some one-off
        /// session handling.
        /// </summary>
        protected ISession SessionReference
        {
            get
            {
                return _Session;
            }
            set
            {
                _Session = value;
            }
        }
        /// <summary>
        /// Backing store for property: SessionReference
        /// </summary>
        private ISession _Session;

        /// <summary>
        /// Decoding the overall session object to pick the ear-specific active product.
        /// </summary>
        private ActiveProduct ActiveProduct
        {
            get
            {
                if (_Session == null)
                {
                    return null;
                }
                return _Session.GetActiveProduct(_EarSide);
            }            
        }

        /// <summary>
        /// Don't want to be doing feature lookups more than once during a method execution,
        /// so this stores the current features while we execute.
        /// </summary>
        protected Dictionary<String, Feature> RawFeatures
        {
            get
            {
                return _RawFeatures;
            }
            set
            {
                _RawFeatures = value;
            }
        }
        private Dictionary<String, Feature> _RawFeatures = new Dictionary<String, Feature>();

        /// <summary>
        /// Removes the handler from the exact active product, program and environment it was attached to.
        /// </summary>
        private Action _DetachAttached;

        /// <summary>
        /// Important proxy -- each fitting handler uses an instance of this in its proxies
        /// to make keyed lookups against the overall session.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="earSide"></param>
        public CurrentProgramFeaturesService(ISession session, EarSide earSide)
        {
            if (session == null)
            {
                // The message text is passed as the parameter name, since this overload of
                // ArgumentNullException takes only paramName.
                throw new ArgumentNullException("Cannot instantiate TsgSessionService with null ISession");
            }
            // Only the two physical sides are accepted; any other EarSide value would make the
            // ActiveProductLeft/ActiveProductRight filter in the change handler match nothing.
            if (earSide != EarSide.LEFT_EAR && earSide != EarSide.RIGHT_EAR)
            {
                throw new ArgumentException("Ear side must be left or right.");
            }

            _Session = session;
            _EarSide = earSide;

            // The validator must exist before AttachEventListeners runs, because attaching throws
            // when Validator is null.
            Validator = new RecursiveSessionValidator(_Session, _EarSide);
            // Attaching here means the service is live on the session from construction on, and it
            // stays subscribed until Dispose.
            AttachEventListeners();
        }

        /// <summary>
        /// Used when a client wants to be notified when the feautre instances are CHANGED (likely when an overall
        /// feature property has changed -- but possibly when a complete new instance of a grouped feature value has
        /// changed).
        /// 
        /// Note the constructor that takes in a function callback as opposed to just relying on
        /// the event notification.  According to the signal handler pattern, setting an event
        /// handler property directly will always smash methods that previously attached to the
        /// event.  This is inconvenient to us when we are initializing proxies which may need
        /// to access their events but may also need to attach additional signal handlers.
        /// 
        /// We get around this by allowing a single callback (e.g. event handler method) to be
        /// passed to the constructor so that it may be configured prior to initialization argument
        /// logic.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="earSide"></param>
        /// <param name="allChangedCallback"></param>
        public CurrentProgramFeaturesService(ISession session, EarSide earSide, Action allChangedCallback)
            : this(session, earSide)
        {
            // Assigned after the chained constructor has already attached listeners, so a change
            // raised during construction would not reach this callback.
            AllFeaturesChangedCallback = allChangedCallback;
        }


        /// <summary>
        /// Tries to return the feature at the particular key given.  Present existence check
        /// requirements in Fuse make calls like this fairly painful to do and error prone
        /// because without a convenience layer there are too many nested existence checks to make.
        /// 
        /// Likewise, since Fuse doesn't consistently model continuous existence vs. single 
        /// instances of things like active product, a single session service contains a 
        /// cohesive locus around enforcing consistent techniques for achieving operations
        /// done frequently against Fuse features.
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns></returns>
        public IFeature GetFeatureById(String featureId)
        {
            if (featureId == null)
            {
                throw new ArgumentNullException(
                    "FeatureId cannot be null when calling GetFeatureById");
            }
            // Every public entry point checks the invariants before touching Validator, so a
            // service whose session or validator was cleared fails with InvalidOperationException
            // instead of a null reference.
            VerifyOrThrow(); // Class invariants.

            // Each step of this chain short-circuits, so a missing active product or program
            // returns null rather than throwing; null is the only "not found" signal callers get.
            if (Validator.IsFeaturesValid() &&
                ActiveProduct != null &&
                ActiveProduct.CurrentProgram != null &&
                ActiveProduct.CurrentProgram.Environment.Features.ContainsKey(featureId))
            {
                // The ContainsKey check above guarantees a match, so First cannot throw here; the
                // key comparison is ordinal string equality.
                return ActiveProduct.CurrentProgram.Environment.Features.First(
                    f => f.Key == featureId).Value;
            }
            return null;
        }

        /// <summary>
        /// Should be the only method needed by features in order to set the corresponding 
        /// fuse feature values.  Will notify subscribers via FeatureValueChanged event of
        /// the change.
        /// 
        /// Key should be equivalent to the Fuse.Feature feature model "ID" property.
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="featureValue"></param>
        public void SetFeatureValue(String featureId, Object featureValue)
        {
            // The normal path skips the notification and the write when the new value's text
            // equals the current value's text.
            SetFeatureValue(featureId, featureValue, false);
        }

        /// <summary>
        /// FeatureValueChanged notification but does NOT execute value equality check. Use case is OG iOS ASM and multichannel coupler fitting, where we need event notification but want to define OnChange from within those msg domains.
        /// </summary>
        public void ForceFeatureValue(string featureId, Object featureValue)
        {
            // Forcing raises FeatureValueChanged and rewrites the value even when the text of both
            // values is the same.
            SetFeatureValue(featureId, featureValue, true);            
        }
        /// <summary>
        /// Analog of SetFeatureValue() but handles the common case of simple feature enabling/disabling.
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="isEnabled"></param>
        public void SetFeatureIsEnabled(String featureId, Boolean isEnabled)
        {
            if (featureId == null)
            {
                throw new ArgumentNullException(
                    "Feature Id cannot be null when setting feature valuel");
            }
            VerifyOrThrow(); // Class invariants
            
            if (Validator.IsFeaturesValid() &&
                ActiveProduct != null &&
                ActiveProduct.CurrentProgram != null &&
                ActiveProduct.CurrentProgram.Environment.Features.ContainsKey(featureId))
            {
                // This repeats the validity checks done just above; a null result still leaves the
                // feature untouched.
                IFeature feature = GetFeatureById(featureId);
                if (feature != null)
                {
                    // Enabling raises no FeatureValueChanged notification; only value writes do.
                    feature.Enabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Hides invoking the validator from the client so the UI
        /// code is simple in its use of session services.
        /// </summary>
        /// <returns></returns>
        public Boolean IsActiveProductValid()
        {
            return Validator != null && Validator.IsActiveProductValid();
        }


        /// <summary>
        /// Hides invoking the validator from the client so the UI
        /// code is simple in its use of session services.
        /// </summary>
        /// <returns></returns>
        public Boolean IsCurrentProgramValid()
        {
            return Validator != null && Validator.IsCurrentProgramValid();
        }

        /// <summary>
        /// Hides invoking the validator from the client so the UI
        /// code is simple in its use of session services.
        /// </summary>
        /// <returns></returns>
        public Boolean IsEnvironmentValid()
        {
            return Validator != null && Validator.IsEnvironmentValid();
        }

        /// <summary>
        /// Hides invoking the validator from the client so the UI
        /// code is simple in its use of session services.
        /// </summary>
        /// <returns></returns>
        public Boolean IsFeaturesValid()
        {
            return Validator != null && Validator.IsFeaturesValid();
        }

        /// <summary>
        /// When the overall dictionary of features is changed to being a completely new instance.
        /// 
        /// The only way this event triggered is by reassigning the all features dictionary.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllFeaturesChangeHandler(Object sender, PropertyChangedEventArgs e)
        {
            // Only a replacement of the active product for this service's own side, or of the
            // program or environment under it, counts as a whole-set change; any other property
            // name is ignored.
            if ((Side == EarSide.LEFT_EAR && sender is ISession && e.PropertyName == "ActiveProductLeft") ||
               (Side == EarSide.RIGHT_EAR && sender is ISession && e.PropertyName == "ActiveProductRight") ||
               (sender is ActiveProduct && e.PropertyName == "CurrentProgram") ||
               (sender is Program && e.PropertyName == "Environment"))
            {

                // Algorithm: Since the environment is replaced, it makes sense to
                // notify subscribers of a complete set of features being changed.
                // Clients can react to this and get new feature instances as needed.
                //
                // Since the feature instances no longer exist we also must handle tearing down
                // existing dirty flag impl subscriptions, and rebuild any references needed.
                if (AllFeaturesChanged != null)
                {
                    // "All" matches PropertyNameKeys.All, so subscribers can test the property
                    // name against that constant.
                    AllFeaturesChanged(this, new PropertyChangedEventArgs("All"));
                }

                if (AllFeaturesChangedCallback != null)
                {
                    AllFeaturesChangedCallback();
                }

                // Teardown then rebuild listeners now that things have changed.
                DetachEventListeners();
                // Re-attaching binds the handler to the new active product, program and
                // environment so that the next replacement is also seen.
                AttachEventListeners();
            }
        }

        /// <summary>
        /// Subscribes the all features change handler to the session and, where valid,
        /// to the active product, the current program and its environment.
        /// </summary>
        private void AttachEventListeners()
        {
            // Unlike detaching, attaching also needs the validator, because it decides which
            // levels of the object graph exist.
            if (_Session == null || Validator == null)
            {
                throw new InvalidOperationException(
                    "Cannot attach to event listeners with null session or session validator.");
            }

            // Safety against double subscription.
            DetachEventListeners();

            // The session is always subscribed; the lower levels are subscribed only when the
            // validator reports them present, so null levels are skipped.
            _Session.PropertyChanged += new PropertyChangedEventHandler(AllFeaturesChangeHandler);
            if (Validator.IsActiveProductValid())
            {
                var product = ActiveProduct;
                product.PropertyChanged += new PropertyChangedEventHandler(AllFeaturesChangeHandler);
                _DetachAttached += () => { product.PropertyChanged -= new PropertyChangedEventHandler(AllFeaturesChangeHandler); };
            }
            if (Validator.IsCurrentProgramValid())
            {
                var program = ActiveProduct.CurrentProgram;
                program.PropertyChanged += new PropertyChangedEventHandler(AllFeaturesChangeHandler);
                _DetachAttached += () => { program.PropertyChanged -= new PropertyChangedEventHandler(AllFeaturesChangeHandler); };
            }
            if (Validator.IsEnvironmentValid())
            {
                var environment = ActiveProduct.CurrentProgram.Environment;
                environment.PropertyChanged += new PropertyChangedEventHandler(AllFeaturesChangeHandler);
                _DetachAttached += () => { environment.PropertyChanged -= new PropertyChangedEventHandler(AllFeaturesChangeHandler); };
            }
        }

        /// <summary>
        /// Removes the all features change handler from the session and from the active
        /// product, program and environment it was attached to.
        /// </summary>
        private void DetachEventListeners()
        {
            if (_Session == null)
            {
                throw new InvalidOperationException(
                    "Cannot detach from event listeners with null session.");
            }

            // Removing by a new delegate instance works because delegates with the same target and
            // method compare equal.
            _Session.PropertyChanged -= new PropertyChangedEventHandler(AllFeaturesChangeHandler);
            if (_DetachAttached != null)
            {
                _DetachAttached();
                _DetachAttached = null;
            }
        }

        /// <summary>
        /// Requisite method for all ver 3 lite client proxies -- ver 3 lite clients
        /// must subscribe their handler callback functions to feature value change events
        /// by feature ID to work appropriately in a multi-instrument environment.
        /// 
        /// For example a ver3 -- Simple Fiiting Handler will typically expose a method like this:
        /// 
        /// void PropertiesFeatures_FeatureValueChanged(object sender, FeatureValueChangeEventArgs e)
        /// {
        ///     if (e.ChangedFeature.ID == "FEATURE_ID_A")
        ///     {
        ///         // Do processing important to FEATURE_ID_A
        ///     }
        ///     else if (e.ChangedFeature.ID == "FEATURE_ID_B")
        ///     {
        ///         // Do processing important to FEATURE_ID_B
        ///     }
        /// }
        /// </summary>
        /// <param name="args"></param>
        private void OnFeatureValueChanged(FeatureValueChangeEventArgs args)
        {
            // Copying the event to a local first keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            EventHandler<FeatureValueChangeEventArgs> handler = FeatureValueChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void SetFeatureValue(String featureId, Object featureValue, Boolean force)
        {
            if (featureId == null)
            {
                throw new ArgumentNullException(
                    "Feature Id cannot be null when setting feature value.");
            }
            VerifyOrThrow(); // Class invariants.

            if (Validator.IsFeaturesValid() &&
                ActiveProduct != null &&
                ActiveProduct.CurrentProgram != null &&
                ActiveProduct.CurrentProgram.Environment.Features.ContainsKey(featureId))
            {
                IFeature feature = GetFeatureById(featureId);

                // Values are compared by ToString, so 1 and "1" count as equal. A null current or
                // new value throws NullReferenceException before any event is raised.
                if (feature != null &&
                  (feature.Value.ToString() != featureValue.ToString() || force))
                {
                    // Make event argument before new value, otherwise the reference to old value
                    // will be gone -- can't just hold on to the reference to the Feature here
                    // because the value may be changed external to the current program.  Must
                    // deep copy as a result.
                    FeatureValueChangeEventArgs args = new FeatureValueChangeEventArgs(
                        feature, feature.Value, featureValue);

                    // Subscribers run while the feature still holds the old value; reading
                    // feature.Value inside a handler returns the previous value.
                    OnFeatureValueChanged(args); // Send notification before -- will set feature values after.

                    // Actually change the value -- this will trigger the handler's callback if loosely coupled
                    // to fuse locus, but not if the handler is strongly coupled.
                    feature.Value = featureValue;
                }
            }
        }

        /// <summary>
        /// If any assumptions inside the class are violated this method will throw.
        /// 
        /// We are trying to concentrate all these checks in one place to keep the
        /// class code invariants to a minimum and to gracefully handle being unable
        /// to perform important fitting functions when the underlying session or dower
        /// structure suffers a null or assumption violating event.
        /// 
        /// All non-trivial methods should call this check first.
        /// </summary>
        private void VerifyOrThrow()
        {
            // Both fields are set in the constructor and nothing shown clears them, so this mainly
            // guards subclasses that reassign the protected properties.
            if (_Session == null || Validator == null)
            {
                throw new InvalidOperationException(
                    "Underlying class invariants violated in CurrentProgramFeaturesService.");
            }
        }

        #region Program handling state

        public bool IsProgramHandlingSuspended
        {
            get 
            {
                // A service without a session reports false, not suspended.
                return _Session != null && _Session.IsProgramHandlingSuspended;
            }
            
        }



        #endregion

        /// <summary>
        /// These get constructed anew whenever we need to reattach our event listeners.
        /// because whenever we do any work on the active product or one of its fields
        /// we will need to assume they are new references after that different work 
        /// is done.
        /// 
        /// Since the service generates new validators as needed and since
        /// work done frequently requires us to detach/reattach event handlers,
        /// we don't want to hold a stale reference to a validator that was used
        /// for event detach/reattach..
        /// </summary>
        protected RecursiveSessionValidator Validator { get; set; }

        #region IDisposable implementation -- because we attach event listeners.

        /// <summary>
        /// Required IDisposable method implementation.  The underlying pattern
        /// is that calling Dispose() will clean the object so it can be garbage
        /// collected properly.
        /// 
        /// This impl gives us some degree of confidence that the event handlers
        /// will be detached and hence that the garbage collector will be able to 
        /// clean possible reference cycles in our method callbacks.
        /// </summary>
        public void Dispose()
        {
            // There is no finalizer, so only an explicit Dispose detaches the handlers; without it
            // the session keeps this service reachable.
            Dispose(true);
        }

        private void Dispose(Boolean disposing)
        {
            // The flag makes repeated Dispose calls no-ops, so teardown runs at most once.
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                _IsDisposed = true;
            }
        }

        /// <summary>
        /// In our own use by clients this should be done by the client typically when
        /// tearing down or resetting the session.
        /// 
        /// It is encouraged that Dispose() always be called.
        /// </summary>
        protected virtual void ReleaseManagedResources()
        {
            // Detaching needs a session and a validator; disposing a service after either was
            // cleared throws here.
            DetachEventListeners();
            AllFeaturesChanged = null;
            AllFeaturesChangedCallback = null;
        }

        #endregion
        

        /// <summary>
        /// The property name passed in the AllFeaturesChanged event args.
        /// </summary>
        public static class PropertyNameKeys
        {
            public const string All = "All";
        }
    }
}
