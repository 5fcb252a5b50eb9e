using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
    /// <summary>
    /// Feature model class for the accessories slider
    /// </summary>
    public class SingleSideAccessoriesFeature : SingleSideSliderFeature
    {
        #region STRINGIDS
        /// <summary>
        /// String IDs used in this model
        /// </summary>
        class StringIDs
        {
            public const string MuteText = "9502";

        }
        #endregion STRINGIDS


        #region EVENTS
        public delegate void FeatureValueIndexChangedEventHandler(SingleSideAccessoriesFeature sender, EarSide side, int newIndex);

        /// <summary>
        /// Occurs when the selected RemoteControl / AssistiveListener value changes
        /// </summary>
        public event FeatureValueIndexChangedEventHandler OnFeatureIndexChanged;

        public delegate void RemoteControlMuteFeatureValueChangedEventHandler(IFeature sender, EarSide side, bool value);

        /// <summary>
        /// Occurs when the selected RemoteControlMute value changes
        /// </summary>
       
        public event RemoteControlMuteFeatureValueChangedEventHandler OnRemoteControlMuteFeatureChanged;
        #endregion EVENTS

        #region MEMBERS
        /// <summary>
        /// The underlying feature Remote Control mute features
        /// </summary>
        private IList<IFeature> _RemoteControls;

        /// <summary>
        /// The underlying Secondary Mic Level  feature (only used for the Audiofocus feature model)
        /// </summary>
        private IFeature _SecondaryMicLevelFeature;
        #endregion MEMBERS


        /// <summary>
        /// Initializes a new instance of the <see cref="SingleSideAccessoriesFeature"/> class.
        /// </summary>
        /// <param name="side">The side this feature affects.</param>
        /// <param name="micLevelFeatures">The underlying Mic Level features.</param>
        /// <param name="remoteControls">The underlying Remote Control mute features.</param>
        /// <param name="featuresHandler">Fitting features handler</param>
        /// <param name="logger">The logger.</param>
        /// <param name="stringService">Used to fetch localized strings for feature values</param>
        /// <param name="sessionHandler">For handling properties related to the session, like getting the hi / ci mode.</param>
        public SingleSideAccessoriesFeature(EarSide side, IList<IFeature> micLevelFeatures, IList<IFeature> remoteControls, IFittingAPIFeaturesHandler featuresHandler, ICyveZoLogger logger, IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionHandler)  
            : base (side, micLevelFeatures[0], featuresHandler, logger, stringService, sessionHandler)
        {
            _RemoteControls = remoteControls;
            // micLevelFeatures is indexed by the base call before this check runs, so a null or
            // empty list fails there; this check only decides whether a second mic level feature
            // exists.
            if (micLevelFeatures != null && micLevelFeatures.Count > 1)
            {
                _SecondaryMicLevelFeature = micLevelFeatures[1];
            }


            // Runs after _RemoteControls and _SecondaryMicLevelFeature are set, because label
            // building and the mute lookup both read them.
            InitializeFeature();
        }

        /// <summary>
        /// Initialize the feature
        /// </summary>
        private void InitializeFeature()
        {
            _IsInitialized = false;
            SetLabelTexts();

            Minimum = 1;
            // The slider is 1-based: with three feature values and one remote control the labels
            // are 4 entries, so the range is 1..4 and 4 means mute.
            Maximum = this.LabelTexts.Count;

            // Must follow SetLabelTexts, since the mute position is taken from LabelTexts.Count.
            SetAccessoryFeatureValueIndex();

            // Set before the call below so FeatureValueIndexChanged does not return early; this
            // pushes the value found on the device back to it once during construction.
            _IsInitialized = true;
            // Blocks until the device writes finish, so the constructor does not return before the
            // initial state is sent.
            FeatureValueIndexChanged(this.FeatureValueIndex).Wait();
        }

        /// <summary>
        /// Sets the label texts.
        /// </summary>
        private void SetLabelTexts()
        {
            LabelTexts = new System.Collections.ObjectModel.ObservableCollection<ObjectName>();

            if (FeatureValues != null)
            {
                foreach (var f in FeatureValues)
                {
                    LabelTexts.Add(StringService.GetString(f.FeatureValueStringId));
                }
            }

            // last one the remote control
            if ((_RemoteControls != null) && (_RemoteControls.Count > 0) && (_RemoteControls[0] != null))
            {
                // The mute step is always the last label, and only one is added however many
                // remote controls there are.
                LabelTexts.Add(StringService.GetString(_RemoteControls[0].FeatureStringId));
            }
        }

        /// <summary>
        /// Asynchronously sets the value of a FeatureValue object
        /// </summary>
        /// <param name="newValueIndex">The new value (index, Lowest = 1,...). We use the index for programatical reasons (e.g. easy to stepwise regulate 1 up or down).</param>
        private async Task SetAccessoriesValue(Feature accessoriesFeature, int newValueIndex)
        {
            // Indexes below 1 are ignored; an index above the number of feature values throws from
            // the indexer.
            if (accessoriesFeature == null || newValueIndex < 1)
            {
                return;
            }
            // Converts the 1-based slider index to the 0-based list position, e.g. index 2 picks
            // FeatureValues[1].
            var fv = accessoriesFeature.FeatureValues[newValueIndex - 1];
            if (fv != null)
            {
                if (accessoriesFeature == Feature)
                {
                    this.FeatureValue = fv;
                }
                // Writes under the FeatureID of the feature passed in, so the secondary mic level
                // feature is written under its own ID.
                await FeaturesHandler.SetFeatureOnCurrentProgram(Side, accessoriesFeature.FeatureID, fv, true);
                Logger.Log("Feature value changed. Side:" + this.Side.ToString() + ", ID: " + accessoriesFeature.FeatureID + ", Value:" + fv.FeatureValueId, Category.Info);
            }
        }

        /// <summary>
        /// Asynchronously sets the value of a RemoteControlMute
        /// </summary>
        /// <param name="value">if set to <c>true</c> then the Remote control will be muted</param>
        private async Task SetRemoteControlMuteValue(IFeature feature, bool value)
        {
            if (feature != null)
            {
                // For these two IDs, or when IsNextGenHi is false, only the current program is
                // changed; for all other IDs under NextGen every program gets the mute value.
                if (IsNextGenHi() && feature.FeatureID != "TSG.TSGRemoteControlMute" && feature.FeatureID != "Tel.RemoteControlMute.Master")
                {
                    await FeaturesHandler.SetFeatureOnAllPrograms(Side, feature.FeatureID, value, true);
                }
                else
                {
                    await FeaturesHandler.SetFeatureOnCurrentProgram(Side, feature.FeatureID, value, true);
                }
                Logger.Log("Feature value changed. Side:" + this.Side.ToString() + ", ID: " + feature.FeatureID + ", Value:" + value.ToString(), Category.Info);
                // During construction _IsInitialized is still false, so device sync is skipped
                // while the initial values are written.
                if (_IsInitialized)
                {
                    await SessionHandler.SynchronizeWithDevice();
                }

                OnRemoteControlMuteFeatureChanged?.Invoke(feature, Side, value);
            }
        }

        /// <summary>
        /// Is the active program an hearing instrument with NextGen
        /// </summary>
        /// <returns>True if the active program is hearing instrument with NextGen</returns>
        public bool IsNextGenHi()
        {
            bool result = false;
            // For a binaural product the left side is asked, so both ears are treated alike.
            var side = SessionHandler.GetActiveProductSide().IsBinaural() ? EarSide.Left : SessionHandler.GetActiveProductSide();
            // Treated as NextGen when the product has no accessory programs; if the product is not
            // an ActiveProduct the comparison is with null and the result is false.
            result = ((SessionHandler.GetActiveProduct(side) as ActiveProduct)?.AccessoryPrograms.Count <= 0);
            return result;
        }


        /// <summary>
        /// When FeatureValueIndex changes we change the corresponding settings based on the AccessoryPosition types
        /// </summary>
        /// <param name="newValueIndex">The index for the new accessory feature value to be set</param>
        protected override async Task FeatureValueIndexChanged(int newValueIndex)
        {
            if (!_IsInitialized)
            {
                return;
            }
            // The last index means mute only when remote controls exist; otherwise the last index
            // is an ordinary level value.
            if ((_RemoteControls != null) && (_RemoteControls.Count > 0) && (newValueIndex == this.LabelTexts.Count))
            {
                // Mute
                await _RemoteControls.ToList().ForEachAsync(async rc => await SetRemoteControlMuteValue(rc, true));
            }
            else
            {
                // Unmute
                if (_RemoteControls != null)
                {
                    // Every remote control is unmuted before the level is set, so leaving the mute
                    // step always clears mute.
                    await _RemoteControls.ToList().ForEachAsync(async rc => await SetRemoteControlMuteValue(rc, false));
                }
                await SetAccessoriesValue(Feature, newValueIndex);
                // Uses the same index for the secondary mic level, so both features must list
                // their values in the same order; a null feature is skipped.
                await SetAccessoriesValue(_SecondaryMicLevelFeature as Feature, newValueIndex);
            }

            OnFeatureIndexChanged?.Invoke(this, Side, newValueIndex);
        }

        /// <summary>
        /// Set accessory feature value index
        /// </summary>
        private void SetAccessoryFeatureValueIndex()
        {
            bool found = false;
            //let's try to see if we can find a mute remote control
            if (_RemoteControls != null)
            {
                foreach (var rc in _RemoteControls)
                {
                    if (rc != null)
                    {
                        bool parsedValue;
                        // Only values that parse as a bool count, so a remote control with another
                        // value type cannot select mute.
                        if (bool.TryParse(rc.FeatureValue?.ToString(), out parsedValue))
                        {
                            found = (bool)rc.FeatureValue;
                            if (found)
                            {
                                // Any one muted remote control is enough to start on the mute
                                // step.
                                break;
                            }
                        }
                    }
                }
            }

            //if not found we need to check the AccessoryCollection feature
            if (!found)
            {
                SetValueIndex(Feature.FeatureValue);
            }
            else
            {
                // Mute is the last label, which is the same as Maximum.
                FeatureValueIndex = this.LabelTexts.Count;
            }
        }
    }
}
