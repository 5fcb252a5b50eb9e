/*
 * Keeps EVFT gain and enable features in step with the TSG state of each ear side by listening to
 * domain events from the handlers given to AttachListeners. Two per-side caches hold the last seen
 * mic-off and enabled states of TSG. Program changes, product activation, data loading and host
 * load only refresh these caches, while the TSG mic-off event compares fresh feature reads against
 * them to find transitions. Entering the mic-off state zeroes the EVFT gain depths and disables
 * EVFT; leaving it restores default gains and re-enables EVFT when the EVFT enabled feature
 * defaults to true. AttachListeners must run before any handler, since every feature read goes
 * through the stored features handler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class EVFTtoTSGHelper
    {
        #region Fields

        /// <summary>
        /// Last seen result of IsTsgOnMicOff per side, written by ReSetStatus and the mic-off
        /// handler; a difference from a fresh read marks a mic state transition.
        /// </summary>
        private readonly Dictionary<EarSide, bool> _TsgMicStatus = new Dictionary<EarSide, bool>(2);
        /// <summary>
        /// Last seen "counts as enabled" state per side, where the mic-off state also counts as
        /// enabled.
        /// </summary>
        private readonly Dictionary<EarSide, bool> _TsgEnabledStatus = new Dictionary<EarSide, bool>(2);

        /// <summary>
        /// These three are set by AttachListeners; DetachListeners nulls the event and features
        /// handlers.
        /// </summary>
        private FittingAPIDomainEventHandler _EventHandler;
        private FittingAPIFeaturesHandler _FeaturesHandler;
        private FittingAPISessionPropertiesHandler _Session;
        #endregion Fields

        #region Internal methods

        internal void AttachListeners(FittingAPIFeaturesHandler featuresHandler, FittingAPIDomainEventHandler eventHandler, FittingAPISessionPropertiesHandler session)
        {
            // Unsubscribes from any previously attached event handler first, so a repeated attach
            // never leaves handlers subscribed twice.
            DetachListeners();

            _FeaturesHandler = featuresHandler;
            _EventHandler = eventHandler;
            _Session = session;
            // Seeds both the Right and Left cache entries from current feature values before
            // events are hooked. This must follow the assignments, because the reads go through
            // _FeaturesHandler, and it must precede any event, because the handler indexes the
            // caches directly.
            ReSetStatus();
            _EventHandler.TsgOnHiMicOffEvent += OnTsgOnHiMicOffEvent;
            _EventHandler.CurrentProgramChanged += OnCurrentProgramChanged;
            _EventHandler.DomainDataLoadingEventCompleted += OnDomainDataLoadingCompleted;
            _EventHandler.ProductActivated += OnProductActivated;
            _EventHandler.InitialFitCompleted += OnInitialFitCompleted;
            _EventHandler.HostLoadCompleted += OnHostLoadCompleted;
        }

        internal void DetachListeners()
        {
            if (_EventHandler == null)
                return;

            _EventHandler.TsgOnHiMicOffEvent -= OnTsgOnHiMicOffEvent;
            _EventHandler.CurrentProgramChanged -= OnCurrentProgramChanged;
            _EventHandler.DomainDataLoadingEventCompleted -= OnDomainDataLoadingCompleted;
            _EventHandler.ProductActivated -= OnProductActivated;
            _EventHandler.InitialFitCompleted -= OnInitialFitCompleted;
            _EventHandler.HostLoadCompleted -= OnHostLoadCompleted;
            _EventHandler = null;
            _FeaturesHandler = null;
            _TsgMicStatus.Clear();
            _TsgEnabledStatus.Clear();
        }

        /// <summary>
        /// Event signatures need a void return, so this only forwards to the Task-returning
        /// version.
        /// </summary>
        private async void OnTsgOnHiMicOffEvent(object sender, Fuse3.Shared.Common.EventArgs<EarSide> e)
        { await OnTsgOnHiMicOffEventAsync(sender, e); }

        /// <summary>
        /// An initial fit starts with the generator off on the fitted side.
        /// </summary>
        private async void OnInitialFitCompleted(object sender, Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            var side = e.Value;
            await ForceSideOff(side);
            // Refreshes the cache after switching off, so the next mic-off event compares against
            // the off state.
            ReSetStatus(side);
        }

        private async Task OnTsgOnHiMicOffEventAsync(object sender, Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            var side = e.Value;
            var status = IsTsgOnMicOff(side);
            // With mic-off the generator still counts as on, so tsgCurrent is true whenever status
            // is.
            var tsgCurrent = status ? true : IsTsgEnabled(side); // CHIPMONKS-494: the 3rd state, Mic mode, should count as enabled

            // && binds tighter than ||, so this fires when TSG has just become enabled or when the
            // mic-off state flipped either way. Both cache lookups need the side's entry;
            // ReSetStatus writes Right and Left on attach.
            if (tsgCurrent && tsgCurrent != _TsgEnabledStatus[side] // G3-14891 EVFT Data Source: TSG tied to EVFT is turned on
                || status != _TsgMicStatus[side] // EVFT Data Source: TSG Mic is turned on or off
            )
            {
                // True only when the mic state actually changed and the EVFT enabled feature
                // defaults to true. For example, TSG just enabled with the mic still on gives
                // status false with no change, so nothing is written here and only the caches and
                // the low-frequency level below are updated.
                var canSetEvftEnabled = CanSetEvftEnabled(side, "JALLERIX.EVFT.Enabled") && status != _TsgMicStatus[side];

                if (status)
                {
                    await SetToZeroes(side);
                }
                else
                {
                    if (canSetEvftEnabled)
                        await SetToDefaults(side);
                }

                // EVFT.Enabled is set to the opposite of status: false on entering mic-off, and
                // true on leaving it when allowed.
                if (status || canSetEvftEnabled)
                    await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "JALLERIX.EVFT.Enabled", !status, true);

                _TsgMicStatus[side] = status;
                _TsgEnabledStatus[side] = tsgCurrent;
            }

            // Runs on every event while TSG counts as enabled, not only on transitions, and is
            // skipped when the feature has no "LevelOff" value.
            if (tsgCurrent)
            {
                var freqLowLevel = _FeaturesHandler.GetProgramFeatureById(side, "FreqLow.Level", -1) as Fuse3.DomainSupport.Feature;
                var freqLowLevelOff = freqLowLevel?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "LevelOff");
                if (freqLowLevelOff != null)
                    await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "FreqLow.Level", freqLowLevelOff, true); //  EVFT Data Source 'Off' state: TSG switch is 'on'

            }
        }

        private bool CanSetEvftEnabled(EarSide side, string evftEnabled)
        {
            var evftEnableFeature = _FeaturesHandler.GetProgramFeatureById(side, "JALLERIX.EVFT.Enabled", -1) as Fuse3.DomainSupport.Feature;
            // The cast unboxes the default value, so a non-null default that is not a bool throws.
            return evftEnableFeature?.DefaultFeatureValue != null && (bool)(object)evftEnableFeature.DefaultFeatureValue;
        }

        private void OnCurrentProgramChanged(object sender, Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            var side = e.Value;
            ReSetStatus(side);
        }

        private void OnHostLoadCompleted(object sender, System.EventArgs e)
        {
            ReSetStatus();
        }

        private void OnProductActivated(object sender, Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            var side = e.Value;
            ReSetStatus(side);
        }

        private void OnDomainDataLoadingCompleted(object sender, Fuse3.Shared.Common.EventArgs<EarSide> e)
        {
            var side = e.Value;
            ReSetStatus(side);
        }

        /// <summary>
        /// EarSide.Both fans out to Right and Left, so the caches only ever hold those two keys.
        /// </summary>
        private void ReSetStatus(EarSide side = EarSide.Both)
        {
            if (side == EarSide.Both)
            {
                ReSetStatus(EarSide.Right);
                ReSetStatus(EarSide.Left);
                return;
            }

            _TsgMicStatus[side] = IsTsgOnMicOff(side);
            // Mirrors tsgCurrent in the mic-off handler, so cached and fresh values compare on the
            // same terms.
            _TsgEnabledStatus[side] = _TsgMicStatus[side] || IsTsgEnabled(side);
        }

        private async Task ForceSideOff(EarSide side)
        {
            if (side == EarSide.Both)
            {
                await ForceSideOff(EarSide.Right);
                await ForceSideOff(EarSide.Left);
                return;
            }

            // Applies to every program of the side, not only the current one.
            await _FeaturesHandler.SetFeatureOnAllPrograms(side, "TSG.Enabled", false, true);

            // The noise level is only zeroed on sessions reporting SupportsDooku1OrNewer.
            if (_Session.SupportsDooku1OrNewer)
            {
                await _FeaturesHandler.SetFeatureOnAllPrograms(side, "TSG.NoiseLevel", 0, true);
            }
        }

        private async Task SetToZeroes(EarSide side)
        {
            if (side == EarSide.Both)
            {
                await SetToZeroes(EarSide.Right);
                await SetToZeroes(EarSide.Left);
                return;
            }

            if (_FeaturesHandler != null)
            {
                var features = _FeaturesHandler.GetProgramFeatureById(side, "EVFT.Volume.GainDepths", -1) as Fuse3.DomainSupport.Feature;

                if (features?.FeatureValue != null)
                {
                    // The array taken from the feature is overwritten in place and then written
                    // back to the current program; a value that is not an int[] is left untouched.
                    if (features.FeatureValue is int[] volumes)
                    {
                        for (int j = 0; j < volumes.Length; j++)
                        {
                            volumes[j] = 0;
                        }

                        await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "EVFT.Volume.GainDepths", volumes, true);
                    }
                }
            }
        }

        internal int[] GetEVFTDefaultValues(Fuse3.DomainSupport.Feature evftFeature)
        {
            // Fills the feature's own array with defaults only when it matches the value count and
            // is all zeros, for example [0,0,0] with defaults 3, 5, 7 becomes [3,5,7]; any other
            // case returns an empty array. Nothing is written to the device.
            var volumes = evftFeature.FeatureValue as int[];
            if (volumes != null && volumes.Length == evftFeature.FeatureValues.Count
                && volumes.All(v => v == 0))
            {
                int i = 0;
                foreach (var featVal in evftFeature.FeatureValues)
                {
                    volumes[i++] = featVal.DefaultValue;
                }
            }
            else
            {
                volumes = Array.Empty<int>();
            }
            return volumes;
        }

        private async Task SetToDefaults(EarSide side)
        {
            if (side == EarSide.Both)
            {
                await SetToDefaults(EarSide.Right);
                await SetToDefaults(EarSide.Left);
                return;
            }

            if (_FeaturesHandler != null)
            {
                var features = _FeaturesHandler.GetProgramFeatureById(side, "EVFT.Volume.GainDepths", -1) as Fuse3.DomainSupport.Feature;

                if (features?.FeatureValue != null)
                {
                    var volumes = features.FeatureValue as int[];
                    // A length that differs from the value count would make the index walk below
                    // go out of step, so such arrays are skipped.
                    if (volumes != null && volumes.Length == features.FeatureValues.Count)
                    {
                        // Only all-zero gains are restored, so gains holding any non-zero value
                        // stay as they are.
                        if (volumes.All(v => v == 0))
                        {
                            int i = 0;
                            foreach (var featVal in features.FeatureValues)
                            {
                                volumes[i++] = featVal.DefaultValue;
                            }

                            await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "EVFT.Volume.GainDepths", volumes, true);
                        }
                    }
                }
            }
        }

        private bool IsTsgEnabled(EarSide side)
        {
            var current = _FeaturesHandler.GetCurrentProgramFeatureValue(side, "TSG.Enabled");

            // A missing value counts as disabled.
            return current != null && (bool)current;
        }

        private bool IsTsgOnMicOff(EarSide side)
        {
            bool enabled = IsTsgEnabled(side);

            if (enabled)
            {
                // The mic-off state is read from TSG.MicEnabled (off means mic-off) and, only when
                // that value is missing, from TSG.TSGRemoteControlMute being true. A disabled
                // generator is never in the mic-off state.
                var TsgMicEnabled = _FeaturesHandler.GetCurrentProgramFeatureValue(side, "TSG.MicEnabled");

                if (TsgMicEnabled != null)
                {
                    enabled = !(bool)TsgMicEnabled;
                }
                else
                {
                    var TsgRemoteCtrlMute = _FeaturesHandler.GetCurrentProgramFeatureValue(side, "TSG.TSGRemoteControlMute");

                    enabled = TsgRemoteCtrlMute != null && (bool)TsgRemoteCtrlMute;
                }
            }

            return enabled;
        }
        #endregion Internal methods
    }
}
