using CyveZo.Fuse2.Config;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
    /// <summary>
    /// Feature model class for the combo box
    /// </summary>
    public class SingleSideComboFeature : SingleSideFeature
    {
        #region EVENTS
        public delegate void FeatureValueChangedEventHandler(SingleSideComboFeature sender, EarSide side, object newValue);

        /// <summary>
        /// Occurs when the selected feature value changes
        /// </summary>
        public event FeatureValueChangedEventHandler OnFeatureValueChanged;
        #endregion EVENTS

        #region MEMBERS
        /// <summary>
        /// Field for the <see cref="DefaultFeatureValue"/> property.
        /// </summary>
        private string _DefaultFeatureValue;

        /// <summary>
        /// Field for the <see cref="SelectedFeatureValue"/> property. This is to support the UI binding to for the combobox. The underlying FeatureValue on Feature will converted accordingly: For combobox featuresd, it contains the index (YAHA does not support string values), for switch, it stores it as bools
        /// </summary>
        private object _SelectedFeatureValue;

        /// <summary>
        /// Stores the selected index in the dummy feature case
        /// </summary>
        private int _SelectedIndex;

        #endregion MEMBERS

        #region PROPERTIES
        /// <summary>
        /// Gets or sets the default feature value - used in the Reset feature of the progress bar.
        /// </summary>
        /// <value>The default feature value.</value>
        public string DefaultFeatureValue
        {
            get
            {
                return _DefaultFeatureValue;
            }

            set
            {
                // Only a changed default is applied; setting the same id again sends nothing to
                // the device.
                if (_DefaultFeatureValue != value)
                {
                    this.Logger.Log("---SingleSideComboFeature Setting DefaultFeatureValue [" + value + "]", Category.Info);
                    this.SetProperty(ref _DefaultFeatureValue, value);
                    // Applying a new default also writes it to the device as the current value,
                    // not just storing it.
                    FeatureValueChanged(this.Side, _DefaultFeatureValue).Await();
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected feature value for the feature (used for comboboxes/drop downs).
        /// </summary>
        /// <value>The selected feature value.</value>
        public object SelectedFeatureValue
        {
            get
            {
                return _SelectedFeatureValue;
            }

            set
            {
                // Null is ignored, so the selection cannot be cleared; the comparison is by
                // reference, so an equal but different object is still sent.
                if (_SelectedFeatureValue != value && value != null)
                {
                    this.Logger.Log("---SingleSideComboFeature Setting SelectedFeatureValue [" + value?.ToString() + "]", Category.Info);
                    this.SetProperty(ref _SelectedFeatureValue, value);
                    FeatureValueChanged(this.Side, _SelectedFeatureValue).Await();
                }
            }
        }

        /// <summary>
        /// Gets or sets the feature values.
        /// </summary>
        /// <value>The feature values.</value>
        public override ObservableCollection<FeatureValue> FeatureValues
        {
            get
            {
                return base.FeatureValues;
            }
            set
            {

                // Store current selection...
                FeatureValue currSelection = SelectedFeatureValue as FeatureValue;

                // The previous selection is read before replacing the list, because the new list
                // holds new instances.
                base.FeatureValues = value;

                if (currSelection != null)
                {
                    // ...make sure a new instance is selected that references the old selection
                    this.SelectedFeatureValue = this.FeatureValues.SingleOrDefault(x => x.FeatureValueId == currSelection.FeatureValueId);
                }
            }
        }


        /// <summary> Gets or Sets set the index of the feature </summary>
        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }
            set
            {
                // Only a dummy feature stores an index; for real features the write is dropped.
                if (IsDummyFeature)
                {
                    this.SetProperty(ref _SelectedIndex, value);
                }
            }
        }
        #endregion PROPERTIES

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleSideComboFeature"/> class.
        /// </summary>
        /// <param name="side">The side this feature affects.</param>
        /// <param name="feature">The feature to wrap.</param>
        /// <param name="featuresHandler">Fitting features handler</param>
        /// <param name="sessionHandler">For handling properties related to the session, like getting the hi / ci mode.</param>
        /// <param name="stringService">Used to fetch localized strings for feature values</param>
        /// <param name="logger">The logger.</param>
        public SingleSideComboFeature(EarSide side, IFeature feature, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoLogger logger, IStringServiceManager stringService)
            : base(side, feature, featuresHandler, sessionHandler, logger, stringService)
        {
            if (Feature != null)
            {
                this.Logger.Log("SingleSideComboFeature Constructor [" + Feature.FeatureName?.ToString() + "]", Category.Info);
                // _IsInitialized is still false here, so these assignments only fill the
                // properties and send nothing to the device.
                this.SelectedFeatureValue = Feature.FeatureValue;
                this.DefaultFeatureValue = GetDefaultFeatureValue(Feature);
                //read the preference once when creating the features
                bool showFeaturesWithOneValues = ConfigMan.Instance.PreferenceServiceNew.GetValue<bool>("ShowFeaturesWithOneValue");
                // The preference is read once here; visibility is not updated if the feature
                // values change later.
                if (!showFeaturesWithOneValues)
                {
                    //if the feature should be shown if 1 feature value is present then do not show the features with 1 feature value only - read every time feature values are set
                    IsVisible = (Feature.FeatureValues != null && Feature.FeatureValues.Count > 1);
                }
                var f = Feature.FeatureValues?.FirstOrDefault(fv => fv.IsAppRequestedForRFT);
                if (f != null)
                {
                    Logger.Log("---SingleSideComboFeature IsAppRequestedForRFT Features found", Category.Info);
                    Logger.Log("--- ---IsAppRequestedForRFT [" + f.FeatureValueName?.ToString() + "]   ID[" + f.FeatureValueId + "]", Category.Info);
                    this.RFTFeatureValue = f.FeatureValueId;
                }
                else
                {
                    Logger.Log("---SingleSideComboFeature No IsAppRequestedForRFT Features found", Category.Info);
                    this.RFTFeatureValue = null;
                }
            }
            // Set last so later selection changes start going to the device.
            _IsInitialized = true;
        }

        /// <summary> Gets the default feature value. </summary>
        /// <param name="feature">The feature.</param>
        /// <returns>The id of the recommended or default feature value, or null if there is none.</returns>
        private string GetDefaultFeatureValue(Feature feature)
        {
            if (feature == null || feature.FeatureValues == null)
            {
                return null;
            }

            // The recommended value wins over the default; either must also appear in
            // FeatureValues by id, else null is returned.
            FeatureValue defaultRecommendedFeatureValue = feature?.RecommendedFeatureValue as FeatureValue ?? feature?.DefaultFeatureValue as FeatureValue;
            return defaultRecommendedFeatureValue == null ? null : feature?.FeatureValues.FirstOrDefault(fv => fv != null && fv.FeatureValueId == defaultRecommendedFeatureValue.FeatureValueId)?.FeatureValueId;
        }
        #endregion Constructors


        #region FeatureLogic

        /// <summary>
        /// Computes whether the value has changed and whether to update the underlying feature. Call the base or override method from derived implementation to trigger UI updates after value change.
        /// </summary>
        /// <remarks>The OnFeatureValueChanged event will be fired after the call completes.</remarks>
        /// <param name="side">The side this feature affects.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual async Task FeatureValueChanged(EarSide side, object newValue)
        {
            if (_IsInitialized)
            {
                if (!IsDummyFeature)
                {
                    //update underlying feature, irrespective whether we are running a simulation or real fitting - we need to support changes to the entire program in the simulator
                    await FeaturesHandler.SetFeatureOnCurrentProgram(this.Side, FeatureID, newValue, true);
                }

                // handle UI updates
                if (FeatureValue != newValue)
                {
                    this.FeatureValue = newValue;
                    this.Logger.Log("Feature value changed. Side:" + this.Side.ToString() + ", ID: " + this.FeatureID + ", Value:" + (SelectedFeatureValue as FeatureValue)?.FeatureValueId, Category.Info);

                    NotifyFeatureValueChanged();
                }
            }
        }

        /// <summary>
        /// Notify that the feature value changed
        /// </summary>
        public void NotifyFeatureValueChanged()
        {
            OnFeatureValueChanged?.Invoke(this, Side, FeatureValue);
        }

        #endregion
    }
}
