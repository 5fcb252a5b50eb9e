/*
 * Reacts to value changes of an input-mode feature by adjusting related directionality features.
 * Process ignores every property except Value, then stores the session and the feature-lookup
 * callback for the length of the call. It hides BandsplitBassLevel by default, then uses the
 * selected value's RatatoskID to switch synchronized auto steering and the visibility of
 * BandsplitLevel, BeamWidthLevel and DFS. The helper methods reach other features only through the
 * stored callback, which is cleared in a finally block, so they do nothing outside a Process call.
 */
using System;
using CyveZo.Fuse.Domain.Interfaces;
using OnFeatureRequestDelegate = System.Func<string, object>;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Business Rule: Apply Directionality Limitations based on Input Modes
    /// </summary>
    public class DirectionalityRule : IFeatureManager
    {
        /// <summary>
        /// Kept after Process returns; only OnFeatureRequest is cleared.
        /// </summary>
        ISession _Session = null;
        #region IFeatureManagerId Members

        /// <summary>
        /// A fixed identifier returned by this manager.
        /// </summary>
        public string RatatoskId
        {
            get
            { return "InputMode"; }
        }

        #endregion

        #region IFeatureManager Members

        /// <summary>
        /// Set only for the duration of Process, and also cleared by ToggleFeatureVisibility if a
        /// lookup or update throws.
        /// </summary>
        public OnFeatureRequestDelegate OnFeatureRequest { get; private set; }

        public void Process(CyveZo.Fuse.DomainFeature.Interfaces.IFeature feature, string property, OnFeatureRequestDelegate onFeatureRequest, ISession session)
         {
            // Changes to any other property of the input-mode feature leave the related features
            // untouched.
            if (property != "Value") return;

            if (onFeatureRequest == null) return;

            if(feature == null || feature.Value == null)
                return;

            try
            {
                _Session = session;
                OnFeatureRequest = onFeatureRequest; 
                // A value of any other type stops processing before the default hiding step runs.
                FeatureValue value = feature.Value as FeatureValue;
                if(value == null)
                    return;
                //defaults:
                ToggleFeatureVisibility("BandsplitBassLevel", false);
                switch (value.RatatoskID)
                {
                    case "Bass2FocusHyperCardioid":
                        // For the NaturalDirectionality feature, the auto steering state is left
                        // as it is for this mode and for Bass2Monitor.
                        if (feature.ID != "NaturalDirectionality")   //For Audio Rocker : No FIG6 auto steering header for Natural Dir.
                            EnableDisableAutoSteering("E2E.SynchronizedAutosteering", false);
                        ToggleFeatureVisibility("BandsplitLevel", true);
                        ToggleFeatureVisibility("BeamWidthLevel", false);
                        break;
                    case "Omni":
                        EnableDisableAutoSteering("E2E.SynchronizedAutosteering", false);
                        ToggleFeatureVisibility("BandsplitLevel", false);
                        ToggleFeatureVisibility("BeamWidthLevel", false);
                        break;
                    case "Bass2Monitor":
                        if (feature.ID != "NaturalDirectionality")
                            EnableDisableAutoSteering("E2E.SynchronizedAutosteering", false);
                        ToggleFeatureVisibility("BandsplitLevel", false);
                        ToggleFeatureVisibility("BeamWidthLevel", false);
                        break;
                    case "Bass3Focus" :
                        EnableDisableAutoSteering("E2E.SynchronizedAutosteering", true);
                        ToggleFeatureVisibility("BandsplitLevel", true);
                        ToggleFeatureVisibility("BeamWidthLevel", false);
                        break;
                    case "Bass3Monitor" :
                        EnableDisableAutoSteering("E2E.SynchronizedAutosteering", true);
                        // Runs after auto steering has just been set, so it reads the value
                        // written above, or the unchanged value if that write was skipped.
                        ToggleFeatureVisibility("BandsplitLevel", IsBooleanFeatureTrue("E2E.SynchronizedAutosteering"));
                        ToggleFeatureVisibility("BeamWidthLevel", false);
                        break;
                    case "Bass4Focus":
                        EnableDisableAutoSteering("E2E.SynchronizedAutosteering", true);
                        ToggleFeatureVisibility("BandsplitLevel", true);
                        ToggleFeatureVisibility("BeamWidthLevel", false);
                        break;
                    case "Bass4Monitor":
                        EnableDisableAutoSteering("E2E.SynchronizedAutosteering", true);
                        ToggleFeatureVisibility("BandsplitLevel", IsBooleanFeatureTrue("E2E.SynchronizedAutosteering"));
                        ToggleFeatureVisibility("BeamWidthLevel", false);
                        break;
                    case "SpatialHearingLite" : //Not implemented at the MMI level for Ela.
                        EnableDisableAutoSteering("E2E.SynchronizedAutosteering", true);
                        ToggleFeatureVisibility("BandsplitLevel", false);
                        ToggleFeatureVisibility("BeamWidthLevel", false);
                        break;
                    // No Change in visibility for bandplit settings - Approved by UE:
                    case "Telecoil":
                    // Telecoil and DAI change only DFS, beyond the default hiding of
                    // BandsplitBassLevel.
                    case "DAI":
                        ToggleFeatureVisibility("DFS", false);
                        break;
                    case "AdaptiveDirectionalitySoftSwitching":
                        //Pss TRA requires the uDFS be MMI and settable if AMSoftswitching
                        EnableDisableAutoSteering("E2E.SynchronizedAutosteering", true);
                        ToggleFeatureVisibility("BandsplitLevel", true);
                        ToggleFeatureVisibility("BeamWidthLevel", true);
                        ToggleFeatureVisibility("DFS", true);
                        break;
                    case "AdaptiveDirectionality":
                    // Any RatatoskID not listed here gets the same treatment as
                    // AdaptiveDirectionality: auto steering is off and all three features are
                    // shown.
                    default:
                        EnableDisableAutoSteering("E2E.SynchronizedAutosteering", false);
                        ToggleFeatureVisibility("BandsplitLevel", true);
                        ToggleFeatureVisibility("BeamWidthLevel", true);
                        ToggleFeatureVisibility("DFS", true);
                        break;
                }
            }
            finally
            {
                OnFeatureRequest = null;
            }

        }

        private void EnableDisableAutoSteering(string featureId, bool value)
        {
            if(_Session != null)
            {
                // Leaves the feature untouched while values are being loaded from the host or read
                // from the device, so loaded values are not overwritten.
                if ( _Session.IsLoadingFromHost || _Session.IsReadingFromDevice)
                    return;
            }
            //TRA requierments state that AutoSteering should NOT be MMI-settable
            if (OnFeatureRequest == null)
                return;
            CyveZo.Fuse.DomainFeatures.Feature autoSteering = OnFeatureRequest(featureId) as CyveZo.Fuse.DomainFeatures.Feature;
            if (autoSteering == null)
                return;

            // Writes only when the current value is a bool that differs from the request; a
            // non-bool value is never changed.
            if (autoSteering.Value is bool && (bool)autoSteering.Value != value)
            {
                // A request for true is stored as true only when a session exists, E2E is
                // available and an E2E-enabled fitting is in progress; otherwise false is stored.
                // For example, requesting true without E2E available replaces a current false with
                // false.
                autoSteering.Value = value && _Session != null && _Session.IsE2EAvailable() && _Session.IsE2EEnabledFittingInProgress() ? value : false;
            }
        }

        private bool IsBooleanFeatureTrue(string featureId)
        {
            if (OnFeatureRequest == null)
                return false;
            CyveZo.Fuse.DomainFeatures.Feature feature = OnFeatureRequest(featureId) as CyveZo.Fuse.DomainFeatures.Feature;
            if (feature == null || feature.Value == null)
                return false;

            // A missing feature, a null value or a non-bool value all count as false.
            return feature.Value is bool && (bool)feature.Value;
        }

        private void ToggleFeatureVisibility(string featureId, bool value)
        {
            if (OnFeatureRequest == null)
                return;
            try
            {
                CyveZo.Fuse.DomainFeatures.Feature feature = OnFeatureRequest(featureId) as CyveZo.Fuse.DomainFeatures.Feature;
                // A feature with no value is skipped entirely, so its visibility is also left
                // unchanged.
                if(feature == null || feature.Value == null)
                    return;
                if (feature.IsVisible != value)
                {
                    feature.IsVisible = value;
                    // During reconfiguration only the visibility changes, and the value is kept as
                    // it is.
                    if (_Session.IsReconfiguring)
                        return;
                    if (!feature.IsVisible)
                        feature.Value = Session.Instance.LoadFactoryPresets ? feature.DefaultFactoryFeatureValue : feature.DefaultFeatureValue;
                }
            }
            catch
            {
                // Any exception clears the callback, so the remaining toggles and auto steering
                // changes in the same Process call do nothing.
                OnFeatureRequest = null;
            }
                
        }
        #endregion

    }
}
