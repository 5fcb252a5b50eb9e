using System;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

using System.Threading.Tasks;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
    /// <summary>
    /// Feature model for a single ear side of a stereo feature, displaying a toggle switch in the UI
    /// </summary>
    public class SingleSideToggleSwitchFeature : SingleSideFeature
    {
        #region Private members

        /// <summary>
        /// The toggle switch, the underlying feature is represented by
        /// </summary>
        private IObjectToggleSwitchViewModel _ToggleSwitch;
        #endregion

        #region Events

        /// <summary>
        /// Delegate for the event triggered when a new value is set on the toggle switch control
        /// </summary>
        /// <param name="sender">Who sent it</param>
        /// <param name="newValue">New value of the feature</param>
        public delegate void ToggleSwitchFeatureValueChangedEventHandler(SingleSideToggleSwitchFeature sender, EarSide side, bool newValue);

        /// <summary>
        /// Event for when the user changes the toggle switch value, meaning the underlying feature also changes
        /// </summary>
        public event ToggleSwitchFeatureValueChangedEventHandler OnToggleSwitchChanged;
        #endregion
        #region Initialization

        /// <summary>
        /// Public accessor for the toggle switch representing the underlying feature
        /// </summary>
        public IObjectToggleSwitchViewModel ToggleSwitch
        {
            get { return _ToggleSwitch; }
            set
            {
                SetProperty<IObjectToggleSwitchViewModel>(ref _ToggleSwitch, value, "ToggleSwitch");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="side">Which ear side this feature model is for</param>
        /// <param name="feature">The feature to apply to the feature model</param>
        /// <param name="featuresHandler">An object for handling features, to apply to the model</param>
        /// <param name="sessionHandler">An object for handling session properties, to apply to the model</param>
        public SingleSideToggleSwitchFeature(XPlatform.Common.EarSide side, CyveZo.Fuse3.DomainSupport.Interfaces.IFeature feature, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoLogger logger, IStringServiceManager stringService, IControlsExtendedFactory controlsExtendedFactory)
            : base(side, feature, featuresHandler, sessionHandler, logger, stringService)
        {
            // creating ToggleSwitch from a supplied factory from one of the shells
            ToggleSwitch = controlsExtendedFactory?.CreateObjectToggleSwitchViewModel();

            // Setup command and value for the check box
            if (ToggleSwitch != null)
            {
                ToggleSwitch.Command = new AnalyticsDelegateCommand<IObjectToggleSwitchViewModel>(c => ToggleSwitchChanged(c).Await(), string.Empty);
            }
            // The switch is set only from a boolean current value. Otherwise it keeps the state
            // given by the factory.
            if (Feature != null && Feature.FeatureValue is bool)
            {
                if (ToggleSwitch != null)
                {
                    ToggleSwitch.IsChecked = (bool)(object)Feature.FeatureValue;
                }
            }
            else if (Feature != null && Feature.CurrentFeatureValue == null && Feature.FeatureValue == null && Feature.DefaultFeatureValue == null && Feature.RecommendedFeatureValue == null && Feature.InitialFitDefaultFeatureValue == null)
            {
                // All five value slots being null is treated as a cleared product and logged only
                // as Info, not as a warning.
                Logger.Log($"Single Side ToggleSwitch feature values for {Feature.FeatureID} are null because product has been cleared", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
            }
            else
            {
                // Reached for a missing feature or a non-boolean value. The switch still works,
                // but its start state comes from the factory.
                Logger.Log($"Single Side ToggleSwitch feature is null or value is not bool", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
            }

            // Set last, so the handler below ignores commands raised while the constructor is
            // still setting the switch up.
            _IsInitialized = true;
        }

        /// <summary>
        /// Handles a change in the toggle switch state - in the underlying feature
        /// </summary>
        private async Task ToggleSwitchChanged(IObjectToggleSwitchViewModel c)
        {
            // Changes made before construction has finished are neither written to the device nor
            // announced to listeners.
            if (_IsInitialized)
            {
                // A dummy feature skips the device write, but listeners are still notified below.
                if (!IsDummyFeature)
                {
                    // Only this one feature ID is written to every program from here. Every other
                    // feature relies on listeners of OnToggleSwitchChanged to apply the new value.
                    if (FeatureID == "AfxdfsInitFree")
                    {
                        // The write is awaited before listeners are told, so they see the value
                        // only after it has been applied to all programs.
                        await FeaturesHandler.SetFeatureOnAllPrograms(Side, FeatureID, ToggleSwitch.IsChecked, true);
                    }
                }

                // Notify listeners
                OnToggleSwitchChanged?.Invoke(this, Side, ToggleSwitch.IsChecked);
            }
        }
        #endregion

        private class PropertyNames
        {
            public const string OnText = "OnText";
            public const string OffText = "OffText";
            public const string IsSelected = "IsSelected";
        }

        private class StringIDs
        {
            public const string OpenText = "10688";
            public const string CloseText = "10689";
        }
    }
}
