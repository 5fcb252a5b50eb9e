using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.Domain.DomainSupport
{
    /// <summary>
    /// Adds response to iphone.microphonebalance
    /// to add support for the IPhone Mute.
    /// </summary>
    public class IPhoneMicBalanceRule : IFeatureManager
    {
        /// <summary>
        /// The off value.
        /// </summary>
        private const string OFF_VALUE = "-90";

        /// <summary>
        /// The session.
        /// </summary>
        private ISession _Session;

        /// <summary>
        /// Id for this rule.
        /// </summary>
        public string RatatoskId
        {
            get
            {
                return "MicStreamingIPHONEBalance";
            }
        }

        /// <summary>
        /// Gets or sets the on feature request.
        /// </summary>
        /// <value>
        /// The on feature request.
        /// </value>
        public OnFeatureRequestDelegate OnFeatureRequest { get; private set; }

        /// <summary>
        /// Call to process the incoming <see cref="IFeature">IFeature</see> through the current implementation.
        /// </summary>
        /// <param name="feature">The feature being processed.</param>
        /// <param name="property">The property being processed.</param>
        /// <param name="onFeatureRequest">Use this to delegate requests.</param>
        /// <param name="session">Reference to the fitting session.</param>
        public void Process(IFeature feature, string property, OnFeatureRequestDelegate onFeatureRequest, ISession session)
        {
            // Any null argument makes the call a no-op.
            if (feature != null && onFeatureRequest != null && session != null)
            {
                this._Session = session;
                this.OnFeatureRequest = onFeatureRequest;
                try
                {
                    var featureValue = feature as Feature;
                    // Loads from host or device only reconcile the value against mute; user
                    // changes are pushed to the device.
                    if (this._Session.IsLoadingFromHost || this._Session.IsReadingFromDevice)
                    {
                        this.ProcessRead(featureValue);
                    }
                    else
                    {
                        this.ProcessUser(featureValue);
                    }
                }
                finally
                {
                    // The delegate is cleared even on an exception, so it is valid only during
                    // Process.
                    this.OnFeatureRequest = null;
                }
            }
        }

        /// <summary>
        /// Processes input from device or session.
        /// 
        /// Checks if the iPhone remote control mute is on/off. 
        /// If on, sets the value of the feature to off.
        /// Otherwise does nothing.
        /// 
        /// This is to make the iPhone Mute have preference over the <see cref="IPhoneMicBalanceRule">iPhoneMicBalanceRule</see>.
        /// </summary>
        /// <param name="feature">The feature being processed.</param>
        private void ProcessRead(Feature feature)
        {
            if (feature != null && feature.FrameWorkController != null)
            {
                var featureValue = feature.Value as FeatureValue;

                // A value that is already off needs no check against the mute flag.
                if (featureValue != null && featureValue.RatatoskID != OFF_VALUE)
                {
                    var isMute = feature.FrameWorkController.GetFeatureOnProgram(feature.Side, feature.ProgramIndex, "RemoteControlMute.Iphone");
                    // The value is unboxed as bool; a non-bool result would throw an
                    // InvalidCastException here.
                    if (isMute != null && (bool)isMute)
                    {
                        feature.Value = feature.GetFeatureValueBasedOnID(OFF_VALUE);
                    }
                }
            }
        }

        /// <summary>
        /// Sends update to framework controller. 
        /// </summary>
        /// <param name="feature">The feature being processed.</param>
        private void ProcessUser(Feature feature)
        {
            if (feature != null && feature.FrameWorkController != null)
            {
                var featureValue = feature.Value as FeatureValue;

                // A null value counts as muted, so an unknown value turns mute on.
                bool isMute = this.CheckIfRatatoskValueIsMute(featureValue);
                this.SetMuteOnDomain(this._Session.GetActiveProduct(feature.Side), feature.ProgramIndex, isMute);
                // Mute is set on the domain slots and on the device before the balance value is
                // sent.
                feature.FrameWorkController.SetFeatureOnProgram(feature.Side, feature.ProgramIndex, "RemoteControlMute.Iphone", isMute);

                if (isMute)
                {
                    // When muted, the off value is always sent, whatever balance was chosen.
                    featureValue = feature.GetFeatureValueBasedOnID(IPhoneMicBalanceRule.OFF_VALUE) as FeatureValue;
                }

                // If the off value cannot be resolved the balance is not sent, but mute has
                // already been applied.
                if (featureValue != null && featureValue.RatatoskID != null)
                {
                    feature.FrameWorkController.SetFeatureOnProgram(feature.Side, feature.ProgramIndex, this.RatatoskId, featureValue.RatatoskID);
                }
            }
        }

        /// <summary>
        /// Sets the mute on domain.
        /// </summary>
        /// <param name="product">Product.</param>
        /// <param name="index">Index.</param>
        /// <param name="isMute">If set to <c>true</c> is mute.</param>
        private void SetMuteOnDomain(ActiveProduct product, int index, bool isMute)
        {
            // Sets the mute on every slot of the product; index is not used.
            if (product != null && product.AllSlots != null)
            {
                // update all iPhone.RemoteControlMutes to enable remote mute on all slots for the given product in domain
                foreach (ProgramSlot slot in product.AllSlots)
                {
                    if (slot != null && slot.CurrentEnvironment != null && slot.CurrentEnvironment.Features != null && slot.CurrentEnvironment.Features.ContainsKey("iPhone.RemoteControlMute"))
                    {
                        slot.CurrentEnvironment.Features["iPhone.RemoteControlMute"].Value = isMute;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if ratatosk value is mute.
        /// </summary>
        /// <param name="featureValue">Feature value.</param>
        /// <returns>True if value is mute.</returns>
        private bool CheckIfRatatoskValueIsMute(FeatureValue featureValue)
        {
            // A null value counts as muted.
            return featureValue == null || featureValue.RatatoskID == IPhoneMicBalanceRule.OFF_VALUE;
        }

        /// <summary>
        /// Gets the feature from environment.
        /// </summary>
        /// <param name="env">Environment.</param>
        /// <param name="featureID">Feature identifier.</param>
        /// <returns>The feature.</returns>
        private Feature GetFeature(Environment env, string featureID)
        {
            if (env == null || env.Features == null || !env.Features.ContainsKey(featureID))
            {
                return null;
            }

            return env.Features[featureID];
        }
    }
}
