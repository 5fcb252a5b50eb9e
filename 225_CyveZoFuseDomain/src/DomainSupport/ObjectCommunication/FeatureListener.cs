using System;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.Common;
using System.ComponentModel;

namespace CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication
{
    /// <summary>
    /// Generic class to wrap a observed fuse feature.  We know the fuse feature instance
    /// can emit property change notifications, and so this class listens to those and then delivers
    /// the results to its callback once a conversion strategy supplied by the client has been applied.
    /// 
    /// Note: This class has no need to concern itself w/ EarSide discrimination -- this
    /// layer of abstraction handles discrimination of ear side.  Additionally we directly
    /// step through fitting side instead of separately storing left and right so fitting data can
    /// update seamlessly.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FeatureListener<T> : BaseListener
    {
        /// <summary>
        /// Client must provide a function which converts features from the custom "anything" type 
        /// used for the fuse feature itself to the more specific type used internally.
        /// 
        /// The conversion strategy is supposed to be agnostic of instance -- hence the use of a function
        /// pointer vs. a virtual method.  Nothing special about T referencing the same type as our enclosing
        /// type's generic decleration -- just want to inform clients that they need to conform to our usage 
        /// of the virtual conversion feature.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public delegate T ConvertFeatureValue(Object o);

        /// <summary>
        /// Constructor reference semantics for the Fuse.Feature instance must be as follows:
        /// 
        /// feature: Reference to feature to listen to - must be an identified feature.
        /// callback: Callback for the corresponding event the client wishes to receive.
        /// conversionStrategy: Strategy object to translate from the generic feature.
        /// </summary>
        public FeatureListener(IFeature feature,
            Action<T> callback,
            ConvertFeatureValue conversionStrategy) : base(feature)
        {

            if (feature == null || callback == null || conversionStrategy == null)
            {
                throw new ArgumentNullException(
                    "Constructor arguments to feature listener cannot be null");
            }
            
            // The feature ID is the bus channel id, and the bus rejects null or empty ids.
            if (String.IsNullOrEmpty(feature.ID))
            {
                throw new ArgumentException("Feature's ID cannot be null in feature listener");
            }

            _ConversionFunction = conversionStrategy;
            _Feature = feature;

            // The bus must exist before listeners attach; otherwise an early change would be
            // dropped by the null-bus check in the handler.
            SetupBus(callback);
            
            // Safety if called multiple times -- also the natural place to init
            // this instance in constructors.
            DetachListeners();
            AttachListeners();
        }

        /// <summary>
        /// Gets the value of the captured feature in the type desired by the client.
        /// Useful if the client needs to initialize itself before the first call of the bus event.
        /// </summary>
        /// <returns></returns>
        public T GetFeatureValue()
        {
            if (_ConversionFunction != null && _Feature != null)
            {
                // Conversion reads the live value each time, so the converter sees whatever the
                // feature currently holds; the default strategies turn unparsable values into
                // false or 0.0.
                return _ConversionFunction(_Feature.Value);
            }

            return default(T);
        }


        /// <summary>
        /// Delegate method used when the feature's value changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeatureValueChangedHandler(Object sender, PropertyChangedEventArgs e)
        {
            if (e == null || Bus == null)
            {
                return;
            }

            // Only changes to the property named "Value" publish; changes to Enabled and other
            // properties are ignored.
            if (sender is IFeature feature && (e.PropertyName == "Value"))
            {
                // The channel id is the sender's ID, which matches the subscription only when the
                // sender is the observed feature.
                Bus.Publish<T>(GetFeatureValue(), feature.ID);
            }
        }

        /// <summary>
        /// Sets up the given listener so that the bus will call the client-supplied
        /// void callback when the feature changes.
        /// </summary>
        /// <param name="callback"></param>
        private void SetupBus(Action<T> callback)
        {
            if (_Feature == null || callback == null)
            {
                throw new InvalidOperationException(
                    "Cannot setup event bus with null class parameters.");
            }
            // Each listener owns a private bus with one channel and one subscriber, the client
            // callback.
            Bus = new EventBus();
            Bus.CreateSubscription<T>(_Feature.ID);
            Bus.Subscribe(callback, _Feature.ID);
        }

        private void AttachListeners()
        {
            if (_Feature == null)
            {
                throw new InvalidOperationException("Feature cannot be null when attaching listeners.");
            }
            _Feature.PropertyChanged += new PropertyChangedEventHandler(FeatureValueChangedHandler);
        }

        private void DetachListeners()
        {
            if (_Feature != null)
            {
                _Feature.PropertyChanged -= new PropertyChangedEventHandler(FeatureValueChangedHandler);
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Detach runs before the feature reference is cleared, since it needs the feature to
            // unsubscribe.
            DetachListeners();

            if (Bus != null && _Feature != null)
            {
                Bus.DestroySubscription(_Feature.ID);
            }
            // Clearing Bus makes any late PropertyChanged callback return early.
            Bus = null;
            _Feature = null;
        }

        /// <summary>
        /// Reference to the observed feature.
        /// </summary>
        private IFeature _Feature;
        /// <summary>
        /// Local copy of the client's conversion function object
        /// (essentially functor). This function's result is used
        /// in the bus publication of all subscriptions.
        /// </summary>
        private readonly ConvertFeatureValue _ConversionFunction;
    }
}
