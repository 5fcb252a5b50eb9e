using System;
using System.Collections.Generic;
using System.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using CyveZo.Fuse.DomainServices.DomainListeners;
using CyveZo.Fuse.Common.Validation;

namespace CyveZo.Fuse.DomainServices.FeatureServicesImpl {
    /// <summary>
    /// Base class for a <see cref="IFeatureService"/> implementation, containing default implementations
    /// for binding to the relevant change events in a underlying session
    /// </summary>
    internal class FeatureServiceBase : IFeatureDirty {
        private bool _IsDisposed;
        // The current session
        private readonly ISession _Session;
        // The features that this service is interested in
        private readonly HashSet<string> _FeatureIds = new HashSet<string>();
        // the argument validation implementation
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        //the listeners to session changes...
        private readonly HearingInstrumentFeaturesListener _HiFeaturesListener;
        private readonly ProgramFeaturesListener _ProgramFeaturesListener;
        private readonly GlobalProgramFeaturesListener _GlobalProgramFeaturesListener;
        private readonly IFeatureLocator _Locator;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureServiceBase"/> class
        /// </summary>
        /// <param name="session">The underlying <see cref="ISession"/> in which the actual features exist</param>
        /// <param name="locator">(optional) The <see cref="IFeatureLocator"/> to be used to resolve features in the <paramref name="session"/></param>
        protected FeatureServiceBase(ISession session, IFeatureLocator locator = null) {
            _Validator.VerifyNonNull(session);

            _ProgramFeaturesListener = new ProgramFeaturesListener(session);
            _HiFeaturesListener = new HearingInstrumentFeaturesListener(session);
            _GlobalProgramFeaturesListener = new GlobalProgramFeaturesListener(session);
            // With no locator supplied, a FeatureLocator over the same session is used, so lookups
            // and change notifications always refer to one session.
            _Locator = locator ?? new FeatureLocator(session);
            _Session = session;
            // Attach runs in the base constructor, so subscriptions are live before any derived
            // constructor body executes and before FeatureIds are subscribed.
            Attach();
        }

        /// <summary>
        /// Handler invoked when the set of features is changed to indicate that all fields could have changed, requiring them to be re-read
        /// </summary>
        public event Action<EarSide> AllDirty;
        /// <summary>
        /// Handler invoked when a particular feature on an earside has changed, requiring it to be re-read
        /// </summary>
        public event Action<EarSide, string> FeatureDirty;

        /// <summary>
        /// Gets the underlying <see cref="ISession"/> instance
        /// </summary>
        protected ISession Session {
            get { return _Session; }
        }

        /// <summary>
        /// Gets the feature ids that this instance is interested in
        /// </summary>
        protected HashSet<string> FeatureIds {
            get { return _FeatureIds; }
        }

        /// <summary>
        /// Gets the <see cref="HearingInstrumentFeaturesListener"/> instance
        /// </summary>
        protected HearingInstrumentFeaturesListener HiFeaturesListener {
            get { return _HiFeaturesListener; }
        }

        /// <summary>
        /// Gets the <see cref="ProgramFeaturesListener"/> instance
        /// </summary>
        protected ProgramFeaturesListener ProgramFeaturesListener {
            get { return _ProgramFeaturesListener; }
        }

        /// <summary>
        /// Gets the <see cref="GlobalProgramFeaturesListener"/> instance
        /// </summary>
        protected GlobalProgramFeaturesListener GlobalProgramFeaturesListener {
            get { return _GlobalProgramFeaturesListener; }
        }

        /// <summary>
        /// Gets the <see cref="IFeatureLocator"/> instance
        /// </summary>
        protected IFeatureLocator Locator {
            get { return _Locator; }
        }

        /// <summary>
        /// Subscribe to a number of features, by their ids.
        /// </summary>
        /// <param name="featureIds">The ids of the features to subscribe to.
        /// This will scope what features the underlying service will raise <see cref="IFeatureDirty.FeatureDirty"/> events for.
        /// If 'null' is supplied, no 
        /// events will ever be raised.
        /// </param>
        public void SubscribeToFeatures(params string[] featureIds) {
            (featureIds ?? new string[0]).ToList()
                .ForEach(fid => _FeatureIds.Add(fid));
        }

        /// <inheritdoc/>
        public virtual void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Releases the resources of this instance. Does nothing if the
        /// instance has already been disposed.
        /// </summary>
        /// <param name="disposing">
        /// True to release managed resources through
        /// <see cref="ReleaseManagedResources"/>.
        /// </param>
        protected virtual void Dispose(bool disposing) {
            // Dispose can be called more than once; only the first call detaches, later calls
            // return here.
            if(_IsDisposed) { return; }

            if(disposing) {
                ReleaseManagedResources();
            }

            // The flag is set even when disposing is false, so a later Dispose(true) will not
            // release managed resources.
            _IsDisposed = true;
        }

        /// <summary>
        /// Releases the managed resources; by default detaches from
        /// all underlying session changed events.
        /// </summary>
        protected virtual void ReleaseManagedResources() {
            Detach();
        }

        /// <summary>
        /// Detach from all underlying session changed events
        /// </summary>
        protected void Detach() {
            GlobalProgramFeaturesListener.Detach();
            HiFeaturesListener.Detach();
            ProgramFeaturesListener.Detach();

            GlobalProgramFeaturesListener.GlobalProgramFeatureChanged -= RaiseFeatureDirty;
            HiFeaturesListener.HearingInstrumentFeatureChanged -= RaiseFeatureDirty;
            ProgramFeaturesListener.ProgramFeatureChanged -= RaiseFeatureDirty;
            // Changes of active product, program or environment may replace every feature, so they
            // are reported as AllDirty instead of per feature.
            ProgramFeaturesListener.ActiveProductChanged -= RaiseAllDirty;
            ProgramFeaturesListener.CurrentProgramChanged -= RaiseAllDirty;
            ProgramFeaturesListener.EnvironmentChanged -= RaiseAllDirty;
        }

        /// <summary>
        /// Attach to all relevant change events in the session. 
        /// </summary>
        protected void Attach() {
            // Detaching first makes Attach idempotent: calling it twice does not register the
            // handlers twice, which would raise every dirty event twice.
            Detach();

            // The listeners are attached before their events are hooked up, mirroring Detach,
            // which stops the listeners before unhooking the handlers.
            GlobalProgramFeaturesListener.Attach();
            HiFeaturesListener.Attach();
            ProgramFeaturesListener.Attach();

            GlobalProgramFeaturesListener.GlobalProgramFeatureChanged += RaiseFeatureDirty;
            HiFeaturesListener.HearingInstrumentFeatureChanged += RaiseFeatureDirty;
            ProgramFeaturesListener.ProgramFeatureChanged += RaiseFeatureDirty;
            ProgramFeaturesListener.ActiveProductChanged += RaiseAllDirty;
            ProgramFeaturesListener.CurrentProgramChanged += RaiseAllDirty;
            ProgramFeaturesListener.EnvironmentChanged += RaiseAllDirty;
        }

        /// <summary>
        /// Raises the external <see cref="FeatureDirty"/> event for the supplied 
        /// features id on the supplied ear side, but only if the feature is being subscribed to
        /// through <see cref="SubscribeToFeatures"/>
        /// </summary>
        /// <param name="side">The <see cref="EarSide"/> the relevant feature has changed on</param>
        /// <param name="featureId">The id of the feature that has changed</param>
        protected void RaiseFeatureDirty(EarSide side, string featureId) {
            // Copying the delegate first keeps the null check and the call on one instance if a
            // handler unsubscribes in between.
            var eve = FeatureDirty;
            // only notify external subscribers of features that they care about...
            if(eve != null && _FeatureIds.Contains(featureId)) {
                eve(side, featureId);
            }
        }

        /// <summary>
        /// Raised the external <see cref="AllDirty"/> event for the supplied ear side
        /// </summary>
        /// <param name="side">The <see cref="EarSide"/> the relevant feature has changed on</param>
        protected void RaiseAllDirty(EarSide side) {
            var eve = AllDirty;
            if(eve != null) {
                eve(side);
            }
        }
    }
}
