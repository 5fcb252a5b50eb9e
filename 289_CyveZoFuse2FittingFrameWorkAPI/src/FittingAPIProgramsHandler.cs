/*
 * Manages the left and right hearing programs of the current session. It finds domain Program
 * objects on each side's active product and copies program creation, deletion and selection to the
 * device-side program wrappers. It also sets program environments per side and pushes a domain
 * program's environment, gains and saved feature values down to the device. Most work is handed to
 * sibling handlers reached through the shared FittingFramework (features, reconfiguration,
 * connection) and to device services fetched once in the constructor. The current program index
 * per side is read and written through GetCurrentProgramIndex/SetCurrentProgramIndex, and changes
 * are announced through EventHandler. When a program is synced to the device, its environment is
 * initialized first, then gains are set, and saved feature values are pushed last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Ratatosk.Core;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.StringService;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Implementation of IFittingAPIProgramsHandler.
    /// Type internal as it is used only in FittingFrameworkAPI to initialize the property of same type resulting from IFittingFramework.
    /// </summary>
    internal partial class FittingAPIProgramsHandler : FittingAPIBase, IFittingAPIProgramsHandler
    {
        #region Fields

        private readonly IUndoRedoService _UndoRedoService;
        private readonly IStringServiceManager _StringServiceManager;
        private const string ProgramPrefix = "4985";
        private Dictionary<IProgram, Dictionary<string, object>> _CachedFeaturesToRestorePerProgram = new Dictionary<IProgram, Dictionary<string, object>>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// These device services are resolved once in the constructor from DeviceManager, and the
        /// handler keeps those instances for its whole lifetime.
        /// </summary>
        private IDeviceSession DeviceSession { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        private IDeviceGains DeviceGains { get; set; }
        private IConfigMan ConfigMan { get; set; }
        /// <summary>
        /// The sibling handlers are looked up from FittingFramework on every access. The as-casts
        /// give null when the framework is null or exposes a different implementation, so calls
        /// such as FeaturesHandler.SetFeatureOnProgram need both to be in place.
        /// </summary>
        private FittingAPIFeaturesHandler FeaturesHandler => FittingFramework?.Features as FittingAPIFeaturesHandler;

        private FittingAPISessionPropertiesHandler SessionPropertiesHandler => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;

        private IFittingAPIConnectionHandler ConnectionHandler => FittingFramework?.Connection;

        private IFittingAPIConnectionValidation ConnectionValidation => FittingFramework?.ConnectionValidation;

        private IFittingAPIDfsCalibrationHandler CalibrationHandler => FittingFramework?.DfsCalibration;

        private FittingAPIEarToEarHandler EarToEarHandler => FittingFramework?.EarToEar as FittingAPIEarToEarHandler;

        private FittingAPISpeechInNoiseConverterHandler SpeechInNoiseConverterHandler => FittingFramework?.SpeechInNoiseConverterHandler as FittingAPISpeechInNoiseConverterHandler;

        private IFittingAPIGainHandler GainHandler => FittingFramework?.Gain;

        private IFittingAPISatisfyHandler SatisfyHandler => FittingFramework?.Satisfy;
        private IFittingAPIReconfigurationHandler ReconfigurationHandler => FittingFramework?.Reconfiguration;
        /// <summary>
        /// Unlike the other handler properties, this one reads FittingFramework without ?., so it
        /// throws NullReferenceException when the framework is null.
        /// </summary>
        private IFittingAPIFittingRuleHandler FittingRuleHandler => FittingFramework.FittingRuleHandler;
        private bool IsRecalculatingCurrentProgramOnly { get; set; }
        #endregion

        #region Constraints

        private const int AMPLITUDE_THRESHOLD = 45;
        private const int FREQ_THRESHOLD = 4000;

        #endregion Constraints

        #region Constructors

        /// <summary>
        /// Device services are fetched here, at construction, so later DeviceManager changes are
        /// not seen. configMan must be non-null because its StrServiceManager is read directly,
        /// while the undo/redo service becomes null if the framework is null.
        /// </summary>
        internal FittingAPIProgramsHandler(FittingFrameWorkAPI fittingFrameworkAPI, IConfigMan configMan)
            : base(fittingFrameworkAPI)
        {
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceGains = DeviceManager.Get<IDeviceGains>();
            ConfigMan = configMan;
            _UndoRedoService = FittingFramework?.UndoRedoService;
            _StringServiceManager = configMan.StrServiceManager;
        }
        #endregion
        
        #region Public Methods

        /// <summary>
        /// Create new REM program
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programIndex"></param>
        /// <returns></returns>
        public IProgramWrapper CreateREMProgram(EarSide side, int programIndex = 99)
        {
            // Only the device layer is asked to create the program, and the default index 99 is
            // passed straight through. No domain Program is added to the active product.
            return DevicePrograms.CreateProgram(side, programIndex);
        }

        /// <summary>
        /// Returns null instead of throwing when the device programs service is missing or has no
        /// program at that side and index.
        /// </summary>
        public IProgramWrapper GetDeviceProgram(EarSide side, int programIndex)
        {
            IProgramWrapper deviceProgram = null;
            if (DevicePrograms != null)
            {
                deviceProgram = DevicePrograms.GetProgram(side, programIndex);
            }
            return deviceProgram;
        }

        public void RemoveProgram(EarSide side, int programIndex)
        {
            // Only a single side is handled; Both or None is ignored without any effect or event.
            if (side.IsMonaural())
            {
                var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null)
                {
                    // Checked before the removal so that the current selection can be reset
                    // afterwards when it pointed at the removed program.
                    bool wasSideProgramRemoved = GetCurrentProgramIndex(side) == programIndex;

                    var program = activeProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;
                    if (program != null)
                    {
                        // Indices 5 and above are kept in AccessoryPrograms and lower ones in
                        // AvailablePrograms. For example, index 3 is taken out of
                        // AvailablePrograms and index 7 out of AccessoryPrograms.
                        if (program.ProgramIndex >= 5)
                            activeProduct.AccessoryPrograms.Remove(program);
                        else
                            activeProduct.AvailablePrograms.Remove(program);

                        // For index 5 only the domain entry is removed and its device program is
                        // left as it is. Every other index also deletes the matching device
                        // program if one exists.
                        if (program.ProgramIndex != 5)
                        {
                            IProgramWrapper deviceProgram = DevicePrograms.GetProgram(side, programIndex);
                            if (deviceProgram != null)
                            {
                                DevicePrograms.DeleteProgram(deviceProgram, false);
                            }
                        }
                        if (wasSideProgramRemoved)
                        {
                            // When the removed program was the current one, the side falls back to
                            // program 1.
                            SetCurrentProgramIndex(side, 1);
                        }
                        // Raised whenever a program was found and removed, even if the current
                        // index stayed the same.
                        EventHandler.RaiseCurrentProgramChanged(this, new EventArgs<EarSide>(side));
                    }
                }
            }
        }
        public void RemoveProgram(IProgramWrapper program)
        {
            // Removes only the device-side program; the domain program lists are not touched.
            DevicePrograms.DeleteProgram(program, false);
        }

        /// <summary>
        /// Reads UI calibration from the connected devices into the active product, then updates
        /// the values that depend on it. Only the read step decides success; the outcome of the
        /// update step is not checked.
        /// </summary>
        public async Task<CommunicationStatusMessage> StartCurrentPrograms()
        {
            bool result = false;

            // While any connected device is in DFU mode nothing is read, and FailedToStartPrograms
            // is returned.
            if (!IsAnyConnectedDeviceInDFUMode)
            {
                EarSide side = ConnectionHandler.ConnectedSide;

                // With no connected side, result stays false, so the method reports failure and
                // raises no connection events.
                if (side != EarSide.None)
                {
                    result = await ReconfigurationHandler.ReadUICalibrationFromDevicesToActiveProduct(side).ConfigureAwait(false);
                    await ReconfigurationHandler.UpdateUICalibrationRelatedValues(side).ConfigureAwait(false);
                }

                // The connection events are raised only after a successful read, and both use the
                // same connected side.
                if (result)
                {
                    EventHandler.RaiseConnectionEstablishedEvent(this, side);
                    EventHandler.RaiseConnectionStatusChangedEvent(this, side);
                }
            }
            return result ? CommunicationStatusMessage.None : CommunicationStatusMessage.FailedToStartPrograms;
        }

        public Task<bool> SetActiveProgramIndex(EarSide side, int programIndex, bool shouldNotify = false)
        {
            // Runs the async version on a thread-pool thread through Task.Run, so its
            // continuations do not need the caller's synchronization context. The returned task
            // completes with the same bool.
            return Task.Run(async () =>
            {
                return await SetActiveProgramIndexAsync(side, programIndex, shouldNotify);
            });
        }

        public async Task<bool> SetActiveProgramIndexAsync(EarSide side, int programIndex, bool shouldNotify = false)
        {
            // Both sides' current indices are updated whatever side was requested. Each becomes
            // programIndex if that side's active product has such a program, and 0 otherwise.
            int currentLeftProgramIndex = SetAndReturnCurrentProgramIndexForSide(EarSide.Left, programIndex);
            int currentRigthProgramIndex = SetAndReturnCurrentProgramIndexForSide(EarSide.Right, programIndex);

            bool result;
            EarSide sidesToStartProgramsOn = EarSide.None;

            // The left side qualifies for starting only when the caller asked for it and its index
            // resolved to a nonzero value; the right side below follows the same rule.
            if (currentLeftProgramIndex > 0 && side.ContainsSide(EarSide.Left))
            {
                sidesToStartProgramsOn.Include(EarSide.Left);
            }

            if (currentRigthProgramIndex > 0 && side.ContainsSide(EarSide.Right))
            {
                sidesToStartProgramsOn.Include(EarSide.Right);
            }
            // Both resolved indices are passed even for sides that were not requested. The bool
            // returned by the device layer becomes the method's result.
            var resultVal = await DevicePrograms.StartProgramsAsync(sidesToStartProgramsOn, currentRigthProgramIndex, currentLeftProgramIndex);
            result = resultVal;

            // The event is raised only on request, with the side the caller passed, whether or not
            // the start succeeded.
            if (shouldNotify)
            {
                EventHandler.RaiseCurrentProgramChanged(this, new EventArgs<EarSide>(side));
            }

            return result;
        }

        private bool IsAnyConnectedDeviceInDFUMode => ConnectionHandler.GetConnectedDeviceInDFUModeSide() != EarSide.None;

        /// <summary>
        /// Writes and returns the index this side ends up with. Example: with current 1 and a
        /// request for 3 that exists on this side, 3 is written and returned. With a request for 9
        /// that does not exist, 0 is written and returned. A missing active product also gives 0,
        /// and an unchanged index is not written again.
        /// </summary>
        private int SetAndReturnCurrentProgramIndexForSide(EarSide side, int programIndex)
        {
            int currentProgramIndex = side == EarSide.Left ? CurrentLeftProgramIndex : CurrentRightProgramIndex;

            var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
            if (activeProduct != null && activeProduct.AllPrograms.Any(x => x.ProgramIndex == programIndex))
            {
                if (programIndex != currentProgramIndex)
                {
                    SetCurrentProgramIndex(side, programIndex);
                }

                currentProgramIndex = programIndex;
            }
            else
            {
                SetCurrentProgramIndex(side, 0);
                currentProgramIndex = 0;
            }

            return currentProgramIndex;
        }

        public void SetProgramDisplayName(EarSide side, int programIndex, string displayName)
        {
            // Single sides with positive indices only. Unknown programs are ignored, and only the
            // domain object's DisplayName changes; nothing is sent to the device.
            if (side.IsMonaural() && programIndex > 0)
            {
                var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;

                if (activeProduct != null)
                {
                    var program = activeProduct.AllPrograms.FirstOrDefault(dp => dp.ProgramIndex == programIndex) as Program;

                    if (program != null)
                    {
                        program.DisplayName = displayName;
                    }
                }
            }
        }

        public IUIProgram GetCurrentUIProgram(EarSide side)
        {
            IUIProgram result = null;

            // Returns null for Both or None, or when no program matches the current index.
            // Otherwise a new UIProgram wrapper is built on each call.
            if (side.IsMonaural())
            {
                int currentProgramIndex = GetCurrentProgramIndex(side);
                result = GetUIProgram(side, currentProgramIndex);
            }

            return result;
        }

        #region EVFT

        /// <summary>
        /// Builds one int per FeatureValues entry and stores the array as the feature's value. A
        /// null feature, or null or empty FeatureValues, leaves the feature untouched. Example:
        /// with entry defaults 4, 6 and 8, the value becomes [4,6,8]. In a RECEIVER_IN_CALL
        /// environment it becomes [0,0,0], and a null env keeps the defaults.
        /// </summary>
        public void InitializeEVFTPNR(Feature feature, DomainEnvironment env)
        {
            if (feature != null && feature.FeatureValues != null && feature.FeatureValues.Count > 0)
            {
                int[] pnr = new int[feature.FeatureValues.Count];

                int index = 0;
                foreach (var p in feature.FeatureValues)
                {
                    if (env != null && env.Type == EnvironmentType.RECEIVER_IN_CALL)
                    {
                        pnr[index] = 0;
                    }
                    else
                    {
                        // Entries are zeroed only when JALLERIX.EVFT.Enabled is present and holds
                        // false. A missing feature or a non-bool value keeps the defaults.
                        Feature evft = env?.Features?.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
                        if (evft != null && evft.FeatureValue is bool && !(bool)evft.FeatureValue)
                        {
                            pnr[index] = 0;
                        }
                        else
                        {
                            pnr[index] = p.DefaultValue;
                        }
                    }
                    index++;
                }

                // A new array replaces any earlier value, so its length always matches
                // FeatureValues.Count.
                feature.FeatureValue = pnr;
            }
        }

        /// <summary>
        /// Called with the product that was just added. For each program on the other side whose
        /// TSG.Enabled is true, it copies the visible TSG-related feature values onto the added
        /// side's program with the same index and environment. It may also enable EVFT there and
        /// mark both programs as environment-synchronized.
        /// </summary>
        internal async Task MonauralToBinauralTSGOnPrograms(ActiveProduct addedProduct)
        {
            if (addedProduct is null)
                return;
            // The existing side is the opposite of the added product's side. An added product on
            // any side other than Right reads from the right active product.
            ActiveProduct currentSide =
                addedProduct.EarSide == EarSide.Right ? this.Session.LeftActiveProduct as ActiveProduct : this.Session.RightActiveProduct as ActiveProduct;
            foreach (Program program in currentSide.AllPrograms)
            {
                if (program is null || program.Features is null)
                {
                    continue;
                }
                Feature tsgEnabledFeature = program.Features.FirstOrDefault(pf => pf.FeatureID == "TSG.Enabled");
                // The cast expects TSG.Enabled to hold a bool; a null or non-bool value throws.
                if (tsgEnabledFeature is null || !(bool)tsgEnabledFeature.FeatureValue)
                {
                    continue;
                }
                bool enableEVFTOnTsgOn = false;
                // A counterpart must match both program index and environment ID; programs without
                // one are skipped.
                Program addedSideProgram = addedProduct.AllPrograms.Find(ps => ps.ProgramIndex == program.ProgramIndex && ps.EnvironmentId == program.EnvironmentId) as Program;
                if (addedSideProgram is null || addedSideProgram.Features is null)
                {
                    continue;
                }
                var alreadyAvailableTSGFeature = addedSideProgram.Features.FirstOrDefault(pf => pf.FeatureID == "TSG.Enabled");
                if(alreadyAvailableTSGFeature is null)
                {
                    continue;
                }
                // The match is case-insensitive on "TSG" anywhere in the ID, so TSG.Enabled itself
                // is among the copied features. Hidden features are skipped on both sides.
                var tsgFeatures = program.Features.Where(pf => pf.FeatureID != null && pf.FeatureID.ToUpper().Contains("TSG") && pf.IsVisible);
                foreach (Feature tsgFeature in tsgFeatures)
                {
                    // The ear-to-ear synchronization flag is not copied here. It is set to true
                    // for both programs after the loop when ear-to-ear is on.
                    if (tsgFeature is null || tsgFeature.FeatureID == "E2E.TSG.EnvironmentalSynchronized")
                    {
                        continue;
                    }
                    var af = addedSideProgram.Features.FirstOrDefault(af => af != null && af.FeatureID == tsgFeature.FeatureID && af.IsVisible);
                    if (af == null)
                    {
                        continue;
                    }
                    // Only the TSG.Enabled pair can make this true. Programs in environment 3 or
                    // the cross-talk canceller environment never trigger EVFT.
                    enableEVFTOnTsgOn = program.EnvironmentId != 3 && program.EnvironmentId != (short)EnvironmentType.CrossTalkCanceller && 
                        NeedEnableEVFTForMonauralToBinauralWithTsgOn(tsgFeature, af);
                    // The decision above is made before this write, from the added side's value as
                    // it was before copying. The value is copied first, and EVFT is enabled
                    // afterwards.
                    await FeaturesHandler.SetFeatureOnProgram(addedSideProgram.Side, addedSideProgram.ProgramIndex, af.FeatureID, tsgFeature.FeatureValue,false);
                    if (enableEVFTOnTsgOn)
                    {
                        enableEVFTOnTsgOn = false;
                        await EnableAndSetEVFT(addedSideProgram, addedProduct.EarSide);
                    }

                }
                // Set once per program pair, after all of that program's TSG features have been
                // copied.
                if (this.Session.IsEarToEarEnabled)
                {
                    await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, "E2E.TSG.EnvironmentalSynchronized", true, false);
                    await FeaturesHandler.SetFeatureOnProgram(addedSideProgram.Side, addedSideProgram.ProgramIndex, "E2E.TSG.EnvironmentalSynchronized", true, false);
                }
            }
        }
        /// <summary>
        /// The function checks if EVFT should be enabled for monaural to binaural transition with TSG on and 
        /// that means we are going from monaural to binaural without TSG on sides and only one side using TSG
        /// </summary>
        /// <param name="tsgFeature"></param>
        /// <param name="tsgAddedSideFeature"></param>
        /// <returns></returns>
        private bool NeedEnableEVFTForMonauralToBinauralWithTsgOn(Feature tsgFeature, Feature tsgAddedSideFeature)
        {
            // True only when the added side's TSG.Enabled is false and the existing side's is
            // true. Any other pair of features or values gives false. Both casts expect bool
            // values.
            if (tsgAddedSideFeature?.FeatureID == "TSG.Enabled" && 
                !(bool)tsgAddedSideFeature.FeatureValue)
            { 
                if (tsgFeature?.FeatureID == "TSG.Enabled")
                {
                    return (bool)tsgFeature.FeatureValue;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns on JALLERIX.EVFT.Enabled for a single-side program. If the program's visible
        /// EVFT.Volume.GainDepths array is all zeros and its length matches FeatureValues, each
        /// entry is replaced by its default and the array is written back. Example: [0,0,0] with
        /// defaults [2,4,6] becomes [2,4,6], while [0,3,0] is left as it is.
        /// </summary>
        private async Task EnableAndSetEVFT(IProgram program, EarSide side)
        {
            if (!side.IsMonaural() || program is null)
            {
                return;
            }
            await FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, "JALLERIX.EVFT.Enabled", true, false);
            
            Feature evft_volume = program.Features.FirstOrDefault(af => af != null && af.FeatureID == "EVFT.Volume.GainDepths" && af.IsVisible);
            if (evft_volume != null && evft_volume.FeatureValue != null)
            {
                // The cast gives null for a non-int[] value, and the reset is then skipped.
                int[] evft_feature_value = evft_volume.FeatureValue as int[] ;
                if (evft_feature_value != null && evft_feature_value.Length == evft_volume.FeatureValues.Count)
                {
                    if (evft_feature_value.All(v => v == 0))
                    {
                        int index = 0;
                        foreach (FeatureValue f in evft_volume.FeatureValues)
                        {
                            // The feature's current array is overwritten in place before it is
                            // sent.
                            evft_feature_value[index++] = f.DefaultValue;
                        }
                        await FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, "EVFT.Volume.GainDepths", evft_feature_value, true);
                    }
                }
            }
        }
        #endregion --EVFT

        /// <summary>
        /// Gets the UI program by the given side and index.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Index of the program.</param>
        /// <returns></returns>
        public IUIProgram GetUIProgram(EarSide side, int programIndex)
        {
            IUIProgram result = null;
            // Returns null when no domain program matches; otherwise the program is wrapped in a
            // new UIProgram.
            Program program = GetProgram(side, programIndex);
            if (program != null)
            {
                result = new UIProgram(program);
            }
            return result;
        }


        /// <summary>
        /// Gets the program by the given side and index.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Index of the program.</param>
        /// <returns></returns>
        internal Program GetProgram(EarSide side, int programIndex)
        {
            Program result = null;
            // Both or None gives null. Otherwise the first program with that index in AllPrograms
            // is taken, and null is returned if it is not a Program.
            if (side.IsMonaural())
            {
                IActiveProduct activeProduct = side == EarSide.Left ? this.Session.LeftActiveProduct : this.Session.RightActiveProduct;
                if (activeProduct != null)
                {
                    result = (activeProduct.AllPrograms.FirstOrDefault(dp => dp.ProgramIndex == programIndex)) as Program;
                }
            }
            return result;
        }

        /// <summary>
        /// A program's environment on the given side(s) takes that of the program it is combined with on the same
        /// side; without one (0), both sides take the left side's environment of the program.
        /// </summary>
        public async Task<bool> SyncBinauralProgramEnvironments(int programIndex, EarSide side, int combineWithProgramIndex = 0)
        {
            bool result = true;
            // The result is the AND over the requested sides. A side whose source slot is missing
            // makes the result false, but the other side is still processed. Example: Both with
            // combineWithProgramIndex 0 gives each side the left side's environment of
            // programIndex.
            foreach (var sideToSet in new[] { EarSide.Left, EarSide.Right }.Where(s => side.ContainsSide(s)))
            {
                var source = combineWithProgramIndex > 0
                    ? await GetProgramSlot(sideToSet, combineWithProgramIndex)
                    : await GetProgramSlot(EarSide.Left, programIndex);
                // SetProgramEnvironment runs only when a source was found. With fireEvent at its
                // default, it raises ProgramFitted once per side.
                result &= source != null && await SetProgramEnvironment(sideToSet, programIndex, source.EnvironmentId);
            }
            return result;
        }

        /// <summary>
        /// The right side is set before the left, and the left is skipped if the right failed. None
        /// returns false and raises no event, and fireEvent false suppresses the ProgramFitted
        /// event.
        /// </summary>
        public async Task<bool> SetProgramEnvironment(EarSide side, int programIndex, short newEnvironmentId, bool fireEvent = true)
        {
            bool result = false;
            if (side != EarSide.None)
            {
                result = true;
               
                if (side.ContainsSide(EarSide.Right))
                {
                    result = await CheckAndSetProgramEnvironment(EarSide.Right, programIndex, newEnvironmentId);
                }

                if (result && side.ContainsSide(EarSide.Left))
                {
                    result = await CheckAndSetProgramEnvironment(EarSide.Left, programIndex, newEnvironmentId);
                }
            }

            if (result & fireEvent)
            {
                EventHandler.RaiseProgramFitted(this, new EventArgs<EarSide, int>(side, programIndex));
            }

            return result;
        }

        /// <summary>
        /// Same right-then-left order as SetProgramEnvironment, stopping after a right-side
        /// failure. None returns false, and no event is raised.
        /// </summary>
        public async Task<bool> SetRemTestEnvironmentForRemProgram(EarSide side)
        {
            bool result = false;
            if (side != EarSide.None)
            {
                result = true;
                
                if (side.ContainsSide(EarSide.Right))
                {
                    result = await CheckAndSetRemTestEnvironment(EarSide.Right);
                }

                if (result && side.ContainsSide(EarSide.Left))
                {
                    result = await CheckAndSetRemTestEnvironment(EarSide.Left);
                }
            }

            return result;
        }

        /// <summary>
        /// The body matches SetProgramEnvironment step for step, including the event, which carries
        /// the requested side and index.
        /// </summary>
        public async Task<bool> SetRemTestProgramEnvironment(EarSide side, int programIndex, short newEnvironmentId, bool fireEvent = true)
        {
            bool result = false;
            if (side != EarSide.None)
            {
                result = true;
                
                if (side.ContainsSide(EarSide.Right))
                {
                    result = await CheckAndSetProgramEnvironment(EarSide.Right, programIndex, newEnvironmentId);
                }

                if (result && side.ContainsSide(EarSide.Left))
                {
                    result = await CheckAndSetProgramEnvironment(EarSide.Left, programIndex, newEnvironmentId);
                }
            }

            if (result & fireEvent)
            {
                EventHandler.RaiseProgramFitted(this, new EventArgs<EarSide, int>(side, programIndex));
            }

            return result;
        }

        #endregion Public Methods

        #region Internal methods

        /// <summary>
        /// Makes sure a device program exists, then initializes the environment. When saved values
        /// are to be loaded, it sets up gains with the product's fitting rule and processes the
        /// loaded values. Gains are then set up again without a rule, and every non-null saved
        /// feature value is pushed. success is never changed, so any input returns true.
        /// </summary>
        internal async Task<bool> SynchronizeProgramFromDomainToDevice(ActiveProduct ap, Program program, bool shouldLoadSavedValues = true)
        {
            bool success = true;

            if (ap != null && program != null)
            {
                IProgramWrapper deviceProgram = DevicePrograms.GetProgram(ap.EarSide, program.ProgramIndex);

                // The created wrapper is not kept; later steps address the program by side and
                // index.
                if (deviceProgram == null)
                {
                    DevicePrograms.CreateProgram(ap.EarSide, program.ProgramIndex);
                }

                // note: please pay attention to the order of the instructions:
                // 1) Initialize programEnvironment - this needs to be done before loading program values (since program values rely on environment initialization)
                // 2) Load the values from the domain for the program

                DomainEnvironment supportedEnvironment = ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
                // If the program's environment is not in the product's supported list, the
                // environment setup and the CurrentEnvironmentId write are both skipped.
                if (supportedEnvironment != null)
                {
                    program.InitializeProgramEnvironment(supportedEnvironment, false);
                    await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, program.ProgramIndex, "CurrentEnvironmentId", supportedEnvironment.EnvironmentID, false);
                }

                if (shouldLoadSavedValues)
                {
                    await SetupGainsAndMPO(program, ap.FittingRule, shouldLoadSavedValues);

                    program.ProcessLoadedValuesFromHost();
                }

                // Runs in both cases. When saved values were loaded, this is the second gain
                // setup, with no fitting rule and no saved values.
                await SetupGainsAndMPO(program, null, false);

                foreach (Feature feature in program.Features)
                {
                    // A feature that throws is logged, and the remaining features are still sent.
                    try
                    {
                        feature.InitializeFeatureValueFromSavedValue();  // note: this should be done after gains and curves are set so that the features are set in proper context (i.e. environment)  

                        if (feature.FeatureValue != null)
                        {
                            await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, feature.FeatureValue, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.LogException(ex);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Steps differ from SynchronizeProgramFromDomainToDevice in three ways: gains are set up
        /// once in WDRC mode with the fitting rule, they are written to the instrument before the
        /// features, and the result is the outcome of that write. A null product or program returns
        /// false, and feature errors do not change the result.
        /// </summary>
        internal async Task<bool> SynchronizeProgramFromDomainToDeviceAsync(ActiveProduct ap, Program program, bool shouldLoadSavedValues = true)
        {
            bool sucess = false;
            if (ap != null && program != null)
            {
                IProgramWrapper deviceProgram = DevicePrograms.GetProgram(ap.EarSide, program.ProgramIndex);

                if (deviceProgram == null)
                {
                    DevicePrograms.CreateProgram(ap.EarSide, program.ProgramIndex);
                }

                // note: please pay attention to the order of the instructions:
                // 1) Initialize programEnvironment - this needs to be done before loading program values (since program values rely on environment initialization)
                // 2) Load the values from the domain for the program

                DomainEnvironment supportedEnvironment = ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
                if (supportedEnvironment != null)
                {
                    program.InitializeProgramEnvironment(supportedEnvironment, false);
                    await FeaturesHandler.SetFeatureOnProgram(ap.EarSide, program.ProgramIndex, "CurrentEnvironmentId", supportedEnvironment.EnvironmentID, false);
                }

                // Gains are set up before loaded values are processed, in both modes of
                // shouldLoadSavedValues.
                await SetupGainsAndMPOAsync(program, CurveCompressionMode.WDRC, ap.FittingRule, shouldLoadSavedValues);
              
                if (shouldLoadSavedValues)
                {                   

                    program.ProcessLoadedValuesFromHost();
                }
                // Written before the features are pushed, so the features are applied after gains
                // and curves as the note below requires.
                var resultVal = await SetProgramGainToInstrument(program);
                sucess = resultVal;
                            
                foreach (Feature feature in program.Features)
                {
                    try
                    {
                        feature.InitializeFeatureValueFromSavedValue();  // note: this should be done after gains and curves are set so that the features are set in proper context (i.e. environment)  

                        if (feature.FeatureValue != null)
                        {
                            await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, feature.FeatureValue, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.LogException(ex);
                    }
                }
            }
            return sucess;
        }
        #endregion Internal methods
    }
}
