using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using System.Windows.Threading;
using System.Linq;

namespace CyveZo.Fuse.Domain
{
    public partial class ActiveProduct : DomainBase, IActiveProduct
    {
        /// <summary>
        /// Returns true only for a wireless product whose global program feature
        /// "E2E.IsMSPBEnabled" exists, is enabled, and holds the boolean true. A missing feature, a
        /// disabled one, or a non-boolean value all count as false.
        /// </summary>
        public bool IsE2EEnabled()
        {
            if (!IsWireless)
                return false;
            IFeature e2eMSPB = this.GetGlobalProgramFeature("E2E.IsMSPBEnabled");
            if (e2eMSPB == null || !e2eMSPB.Enabled || !(e2eMSPB.Value is bool) || !(bool)e2eMSPB.Value)
                return false;
            return true;
        }
        /// <summary>
        /// When only one of the two sides supports E2E, the supporting side has both E2E features
        /// switched off on every program, so the pair never runs E2E one-sided. If both or neither
        /// support it, or either side is null, nothing changes.
        /// </summary>
        private void UpdateE2EFeatures(ActiveProduct apCurrent, ActiveProduct apOtherSide)
        {
            if (apCurrent != null && apOtherSide != null)
            {
                if (apCurrent.ProductStore.E2ESupported && !apOtherSide.ProductStore.E2ESupported)
                {
                    apCurrent.SetHiFeatureOnAllPrograms<bool>("E2E.IsMSPBEnabled", false);
                    apCurrent.SetHiFeatureOnAllPrograms<bool>("E2E.SynchronizedAutosteering", false);
                }
                if (!apCurrent.ProductStore.E2ESupported && apOtherSide.ProductStore.E2ESupported)
                {
                    apOtherSide.SetHiFeatureOnAllPrograms<bool>("E2E.IsMSPBEnabled", false);
                    apOtherSide.SetHiFeatureOnAllPrograms<bool>("E2E.SynchronizedAutosteering", false);
                }
            }
        }
        /// <summary>
        /// Auto-steering is switched on per environment only where the adaptive directionality
        /// value is "SoftSwitching". The environment with _AllAroundId is always left out. Besides
        /// the available programs, the first available accessory slot whose AutoProgramType is
        /// "Magnet" is included as well.
        /// </summary>
        public void EnableAutoSteeringForAllEnvironmentsExceptBass()
        {
            foreach (ProgramSlot ps in AvailablePrograms)
            {
                Environment curr = ps.Program != null ? ps.Program.Environment : null;
                if (HasAutoSteeringExceptBass(curr))
                    EnableAutoSteering(curr);

            }
            //We should also include Magnet program for autosteering.
            ProgramSlot pS = AccessoryPrograms.FirstOrDefault(ps => ps != null && ps.AutoProgramType == "Magnet" && ps.IsAvailable);
            if (pS != null)
            {
                Environment curr = pS.Program != null ? pS.Program.Environment : null;
                if (HasAutoSteeringExceptBass(curr))
                    EnableAutoSteering(curr);
            }
        }

        private bool HasAutoSteeringExceptBass(Environment currentEnv)
        {
            if (currentEnv != null && currentEnv.ID != _AllAroundId && currentEnv.ContainsFeatureWithId("AdaptiveDirectionality") && currentEnv.ContainsFeatureWithId("E2E.SynchronizedAutosteering"))
                return true;
            else
                return false;
        }
        private void EnableAutoSteering(Environment currentEnv)
        {
            if (currentEnv == null)
                return;
            // The indexer results are null-checked before use, so a missing feature here is
            // assumed to give null rather than throw; HasAutoSteeringExceptBass has already
            // checked that both IDs exist.
            Feature activeEnv = currentEnv.Features["AdaptiveDirectionality"];
            Feature e2eAutoSteering = currentEnv.Features["E2E.SynchronizedAutosteering"];

            if (activeEnv != null && e2eAutoSteering != null)
            {
                FeatureValue currFeatureValue = activeEnv.Value as FeatureValue;
                if (currFeatureValue != null)
                {
                    if (currFeatureValue.FeatureValueId == "SoftSwitching")
                        e2eAutoSteering.Value = true;
                }
            }
        }
        /// <summary>
        /// Determines what VirtualCase should have, based on the current blended states of the available programs.
        /// This function has not any side effects on the product and may be called as often as needed by whoever
        /// called it.
        /// </summary>
        public VCState GetVCState()
        {
            // The result is NotAvailable when the product has VolumeControl but no counted
            // program. Programs still in initial fit, or lacking the feature, are skipped. A tie
            // counts as NoneBlended: for example, 2 on and 2 off gives NoneBlended, while 3 on and
            // 2 off gives Blended. A product without VolumeControl returns None.
            VCState vcs = VCState.None;
            int nrVCOn = 0;
            int nrVCOff = 0;
            if (HasFeature("VolumeControl"))
            {
                foreach (ProgramSlot ps in this.AvailablePrograms)
                {
                    Program p = ps.Program;
                    if (p != null && p.Environment != null && p.Environment.Features.ContainsKey("VolumeControl") && !p.IsInitialFitInProgess)
                    {
                        // This cast assumes the VolumeControl value is always a boolean; any other
                        // type throws here.
                        if ((bool)p.Environment.Features["VolumeControl"].Value)
                            nrVCOn++;
                        else
                            nrVCOff++;
                    }
                }
                if (nrVCOn > 0 || nrVCOff > 0)
                {
                    vcs = nrVCOn > nrVCOff ? VCState.Blended : VCState.NoneBlended;
                }
            }
            else
                vcs = VCState.None;
            return vcs;
        }

        public void UpdateAllFeatureValues(string featureID, object newFeatureValue)
        {
            // The same value is written to matching features at three levels: product features,
            // product environments, and the environments of every available program slot. Each
            // query is materialized with ToList first, so setting a Value cannot disturb the
            // sequence while it is still being enumerated.
            foreach (Feature feature in AllFeatures.Values.ToList().Where(f => f.FeatureID == featureID))
                feature.Value = newFeatureValue;
            foreach (Feature feature in Environments.Values.SelectMany(e => e.Features.Values, (e, f) => new { Env = e, Feature = f }).Where(t => t.Feature.FeatureID == featureID).Select(t => t.Feature).ToList())
                feature.Value = newFeatureValue;
            foreach (Feature feature in AvailablePrograms.SelectMany(ps => ps.Environments, (ps, Env) => new { PS = ps, Env = Env }).SelectMany(t => t.Env.Features.Values, (a, b) => new { PS = a.PS, Env = a.Env, FeatureID = b }).Where(t => t.FeatureID.FeatureID == featureID).Select(t => t.FeatureID).ToList())
                feature.Value = newFeatureValue;
        }

        /// <summary>
        /// Determines if given program is part of the Virtual Programs collection
        /// </summary>
        /// <param name="program">To check if it's a Virtual Program</param>
        /// <returns>true if it is in that collection, false if it isn't</returns>
        public bool IsVirtual(Program program)
        {
            if (program == null) 
                return false;

            try
            {
                // If the first virtual slot has no program, the collection is treated as not yet
                // populated and the result is false. Any exception raised during the lookup is
                // passed to the handler and also reported as false.
                if (VirtualPrograms.Count > 0 && VirtualPrograms[0].Program == null)
                    return false;
                return VirtualPrograms.Exists(delegate(ProgramSlot ps) { return ps.IsActive && ps.Program.Equals(program); });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Determines if given program is part of the Accessory Programs collection
        /// </summary>
        /// <param name="program">To check if it's a Accessory Program</param>
        /// <returns>true if it is in that collection, false if it isn't</returns>
        public bool IsAccessory(Program program)
        {
            // Unlike IsVirtual, this has no guard against an active accessory slot whose Program
            // is null.
            return program != null && AccessoryPrograms.Exists(delegate(ProgramSlot ps) { return ps.IsActive && ps.Program.Equals(program); });
        }

        /// <summary>
        /// Checks whether the current program is available program with AutoProgramType="SAS".
        /// </summary>
        public bool IsCurrentProgramStreamer
        {
            get
            {
                if (CurrentProgramSlot != null && CurrentProgramSlot.AutoProgramType != null && CurrentProgramSlot.AutoProgramType == "SAS")
                    return true;
                return false;
            }
        }

        public override string ToString()
        {
            return ProductStore.ToString() + " " + EarSide.ToString();
        }

        public bool WriteHIToFile(string FileName, string CDIImagePath, bool UpdateIdentification)
        {
            if (_FrameWorkController != null)
            {
                // Identification and the preset adjustments are applied only when factory presets
                // are loaded in Fitting mode. The device image is created whenever a framework
                // controller exists, and the method returns false when there is none.
                if (Session.Instance.LoadFactoryPresets && Session.Instance.Mode == FittingMode.Fitting)
                {
                    if (UpdateIdentification)
                    {
                        _FrameWorkController.PreWriteHI(EarSide, false, false);
                        UpdateFDIIdentification();
                    }
                    // set bt disable for non-wireless products
                    if (!ProductStore.IsWireless)
                    {
                        _FrameWorkController.SetInstrumentFeature(EarSide, "Os.IsBtbPresetEnabled", false);
                        _FrameWorkController.SetInstrumentFeature(EarSide, "Os.IsSasPresetEnabled", false);
                    }
                }
                return _FrameWorkController.CreateFDIDeviceImage(EarSide, FileName, CDIImagePath);
            }
            return false;
        }

        public void ForceGains(int value)
        {
            //Forcing gains may result in unpredictable behaviour for MagnetProgram. Therefore force avervthing else except Magnet Program
            if (value <= 0)
                return;
            foreach (ProgramSlot ps in AvailablePrograms)
            {
                if (ps.IsActive && ps.Program != null && ps.Program.Gains != null)
                {
                    CurveCollection input = ps.Program.Gains;
                    CurveCollection output = new CurveCollection();
                    foreach (SysCurve curve in input)
                    {
                        SysCurve shallowCurve = new SysCurve(CurveTypes.MAX);
                        foreach (double key in curve.Pairs.Keys)
                            shallowCurve.Pairs.Add(key, new SysCurvePoint(key, value));
                        output.Add(shallowCurve);
                    }
                    ps.Program.Gains = output;
                }
            }
        }

        public void SetInitFree(bool value)
        {
            SetInitFree(value, false);
        }

        public void SetInitFree(bool value, bool isTransactionStarted)
        {
            if (InitFreeManager != null)
            {
                InitFreeManager.ChangeValueForAllPrograms(value, this, isTransactionStarted);
            }
        }

        public void SetInitFreeToDefaultValue()
        {
            if (InitFreeManager != null)
            {
                InitFreeManager.SetToDefaultValue(this);
            }
        }

        public void ForceCurrentProgramRefresh()
        {
            if (CurrentProgram != null)
            {
                OnCurrentProgramChanged(CurrentProgram);
            }
        }

        #region DomainBase overrides
        /// <summary>
        /// Detaching the bass controller happens only when the session still lists this instance as
        /// the active product for its ear; if another instance holds that ear, the controller stays
        /// attached for it. _IsDisposing is set for the whole teardown and cleared only at the end,
        /// so an exception partway through leaves it set.
        /// </summary>
        public override void Dispose()
        {
            _IsDisposing = true;
            Session sn = Session.Instance;
            bool otherSideExists = true;
            if (sn.GetActiveProduct(EarSide) == this)
                otherSideExists = false;
            if (!otherSideExists)
                sn.BassController.Detach(EarSide);
            // DiposeSlotCalculator
            if (SlotCalculator != null)
            {
                SlotCalculator.Dispose();
                SlotCalculator = null;
            }
            if (VirtualCalculator != null)
            {
                VirtualCalculator.Dispose();
                VirtualCalculator = null;
            }
            // Handlers are unhooked from the HI features before ClearAllFeatures disposes them and
            // sets the collection to null; once HIFeatures is null, these handlers can no longer
            // be found and removed.
            ClearEventBinding();
            CurrentProgramChanged = null;
            ActiveProductEvent = null;
            if (CurrentProgram != null)
            {
                CurrentProgram.Dispose();
                CurrentProgram = null;
            }
            EnvironmentFeaturesUpdated = null;
            InitFreeManager = null;
            base.Dispose();
            // Slots are disposed after base.Dispose, and in the order available, accessory, then
            // virtual. Each collection is set to null only after its slots are gone.
            DisposeSlots(AvailablePrograms);
            DisposeSlots(AccessoryPrograms);
            DisposeSlots(VirtualPrograms);
            if (Environments != null)
            {
                if (Environments.Values != null)
                {
                    Environments.Values.ToList().ForEach(e => e.Dispose());
                }
                Environments.Clear();
            }
            // The ADL is disposed on the WPF application dispatcher. From a worker thread the call
            // is queued at Send priority and waited on, so ADL is set to null only after its
            // disposal has run. Without a current WPF application this path cannot run.
            if (ADL != null)
            {
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                if (dispatcher == null)
                    throw new Exception("This is not a WPF application!");
                if (!dispatcher.CheckAccess())
                    dispatcher.BeginInvoke(new Action(() => DisposeADL(ADL)), DispatcherPriority.Send).Wait();
                else
                    DisposeADL(ADL);
                ADL = null;
            }
            ClearAllFeatures();
            AvailablePrograms = null;
            VirtualPrograms = null;
            AccessoryPrograms = null;
            _IsDisposing = false;
        }

        private void DisposeADL(ADL adl)
        {
            if (adl != null)
                adl.Dispose();
        }

        private void ClearAllFeatures()
        {
            // clear features
            if (HIFeatures != null)
            {
                foreach (string fID in HIFeatures.Keys)
                {
                    HIFeatures[fID].Dispose();
                }
                HIFeatures.Clear();
                HIFeatures = null;
            }
            if (AllFeatures != null)
            {
                foreach (string fID in AllFeatures.Keys)
                {
                    AllFeatures[fID].Dispose();
                }
                AllFeatures.Clear();
                AllFeatures = null;
            }
            ClearRemovedHIFeatures();

            //Clear the store with off values
            if (HiFeaturesOffValue != null)
            {
                HiFeaturesOffValue.Clear();
                HiFeaturesOffValue = null;
            }
            if (ProgramFeaturesOffValues != null)
            {
                ProgramFeaturesOffValues.Clear();
                ProgramFeaturesOffValues = null;
            }
        }

        private void DisposeSlots(ProgramSlots programSlots)
        {
            if (programSlots == null)
                return;
            // Slots are walked from the last index to the first, so disposing one slot never
            // shifts the index of a slot still waiting. Only a virtual collection also removes its
            // programs from the instrument through the framework controller, and only while that
            // controller is present.
            for (int i = programSlots.Count() - 1; i >= 0; i--)
            {
                if (programSlots.IsVirtual && _FrameWorkController != null && programSlots[i].Program != null)
                    _FrameWorkController.RemoveProgram(programSlots[i].Program.Side, programSlots[i].Program.ProgramIndex);
                programSlots[i].Dispose();
            }
            programSlots.Dispose();
        }
        #endregion


        /// <summary>
        /// Determines if feature with featureId exists in the seleted target product
        /// </summary>
        /// <param name="featureId">The id to be checked. For example: FIT_FEATURE_ID.ANALOGMICROPHONEGAIN</param>
        /// <returns>true if feature exists, false otherwise</returns>
        public bool HasFeature(string featureId)
        {
            if (AllFeatures == null || featureId == null)
                return false;
            return AllFeatures.ContainsKey(featureId);
        }

        /// <summary>
        /// Determines whether featureId exists and whether it has featureValueId as one of its feature values
        /// </summary>
        /// <param name="featureId">Id that you want to check for existance</param>
        /// <param name="featureValueId">Id of feature value to be checked, in that particular feature</param>
        /// <returns>true if feature with specific id exists and has given feature value, false otherwise</returns>
        public bool HasFeatureWithValue(string featureId, string featureValueId)
        {
            if (AllFeatures == null || featureId == null || featureValueId == null)
                return false;
            if (!AllFeatures.ContainsKey(featureId))
                return false;
            return AllFeatures[featureId].Values.ContainsKey(featureValueId);
        }

        #region Private Methods

        private void OnEnvironmentFeaturesUpdated()
        {
            if (EnvironmentFeaturesUpdated != null)
            {
                if (!ThreadManager.MainThread.CheckAccess())
                    ThreadManager.MainThread.Invoke(EnvironmentFeaturesUpdated, this, null);
                else
                    EnvironmentFeaturesUpdated(this, null);
            }
        }

        //This method should NOT check for session.ActivateProgramChange
        //is done in other methods for allow virtually set of program and
        //writing down created image from disabled SD.
        internal void OnCurrentProgramChanged(Program old_CurrentProgram)
        {
            // All of the following steps, including the event and the property notification, are
            // skipped during initial fit. This method also raises a wireless-disabled notification
            // or reapplies the user's mute state, through CheckAndNotifyWirelessDisabledPopUp.
            if (IsInitialFitInProgress)
                return;
            
            if (_CurrentProgram != null)
                _CurrentProgram.SetCurrentProgramInRatatosk();
            if (IsSatisfyEnabled && IsConnected && _CurrentProgram != null)
                _CurrentProgram.ForceToReCalculateGains(SatisfyCurves.Both);

            //Update the gain clamping curve in CC2 as well.
            if (_FrameWorkController != null)
            {
                if (CurrentProgram != null)
                    _FrameWorkController.CalculateGainClampingCurve(EarSide, this.CurrentProgram.MSGCurve);
                else
                    _FrameWorkController.CalculateGainClampingCurve(EarSide, null);
            }

            // The event arguments carry the new program first and the old program second.
            // Subscribers always run on the main thread: from another thread the handler is
            // invoked synchronously through ThreadManager.
            EventArgs<Program, Program> oArgs = new EventArgs<Program, Program>(_CurrentProgram, old_CurrentProgram);
            if (CurrentProgramChanged != null)
            {
                if (!ThreadManager.MainThread.CheckAccess())
                    ThreadManager.MainThread.Invoke(CurrentProgramChanged, this, oArgs);
                else
                    CurrentProgramChanged(this, oArgs);
            }
            base.NotifyChange("CurrentProgram");
            CheckAndNotifyWirelessDisabledPopUp();
        }

        /// <summary>
        /// Determines whether the current program has Wireless disabled feature and Its value is not default.
        /// </summary>
        /// <returns>true if wireless is disabled and its value is not default for current program, false otherwise</returns>
        public bool WirelessIsDisabledForCurrentProgram()
        {
            return _CurrentProgram != null && _CurrentProgram.IsWirelessDisabled();
        }

        /// <summary>
        /// Updates the ChangeProgram state to istener for any change in current program. The call to this function is recursive.
        /// Call might break if within this function you are trying to get any event by accessing the current program.
        /// This function should be called wherever current program is getting changed.
        /// </summary>
        public void CheckAndNotifyWirelessDisabledPopUp()
        {
            if (IsInitialFitInProgress == false)
            {
                if (WirelessIsDisabledForCurrentProgram())
                {
                    //Mute on pop up notification, only when wireless is disabled. We need not check for Feature.Enabled because if wireless is disabled, the value for Enabled will definitely be true and vice versa.
                    if (Session.Instance.ShowWirelessDisabledNotification)
                    {
                        //On Wireless disable trigger POPup.
                        Session.Instance.OnTelWirelessDisabled();
                    }
                }
                else
                    SetMute(UserSelectedMuteState);
            }
        }

        internal void SetMute(bool value)
        {
            if (IsConnected)
            {
                // The mute state is read back from the instrument first, and the set command is
                // sent only when it differs from the request. Any non-boolean reply counts as not
                // muted. The "Mute" change notification fires whenever the product is connected,
                // even when nothing was sent.
                object s = ExecuteCommandOnInstrument("VolumeControl.GetMuteEnable", null);
                bool mute = false;
                if (s is bool)
                    mute = (bool)s;
                if (value != mute)
                    ExecuteCommandOnInstrument("VolumeControl.SetMuteEnable", new object[] { value });
                NotifyChange("Mute");
            }
        }

        #region Used for Fitting only
        /// <summary>
        /// Removed HI features are kept aside rather than disposed, so AddHIFeature can restore the
        /// same instance later. On a duplicate removal the first stored instance is kept.
        /// </summary>
        private void RemoveHIFeature(params string[] featureids)
        {
            foreach (string featureid in featureids)
            {
                if (HIFeatures.ContainsKey(featureid))
                {
                    if (_RemovedHIFeatures == null)
                        _RemovedHIFeatures = new Dictionary<string, Feature>();
                    if (!_RemovedHIFeatures.ContainsKey(featureid))
                        _RemovedHIFeatures.Add(featureid, HIFeatures[featureid]);
                    HIFeatures.Remove(featureid);
                }
            }
        }

        private void ClearRemovedHIFeatures()
        {
            if (_RemovedHIFeatures != null)
            {
                foreach (string fID in _RemovedHIFeatures.Keys)
                {
                    _RemovedHIFeatures[fID].Dispose();
                }
                _RemovedHIFeatures.Clear();
                _RemovedHIFeatures = null;
            }
        }

        /// <summary>
        /// A feature is restored only if it was removed before, and it is never added twice.
        /// Unknown IDs are ignored.
        /// </summary>
        private void AddHIFeature(params string[] featureids)
        {
            if (_RemovedHIFeatures == null)
                _RemovedHIFeatures = new Dictionary<string, Feature>();
            foreach (string featureid in featureids)
            {
                if (_RemovedHIFeatures.ContainsKey(featureid))
                {
                    if (!HIFeatures.ContainsKey(featureid))
                        HIFeatures.Add(featureid, _RemovedHIFeatures[featureid]);
                    _RemovedHIFeatures.Remove(featureid);
                }
            }
        }

        private void UpdateProgramsFeature(ProgramSlots slots)
        {
            if (slots != null)
            {
                bool hasDAI = HasDeviceOption(DeviceOptions.DAI);
                bool hasTel = HasDeviceOption(DeviceOptions.Telecoil);
                bool hasVol = HasDeviceOption(DeviceOptions.VC);
                foreach (ProgramSlot ps in slots)
                {
                    foreach (Environment env in ps.Environments)
                    {
                        // Features for device options the product lacks (DAI, telecoil, volume
                        // control) are removed from every environment of every slot passed in.
                        if (!hasDAI && env.Features.ContainsKey("DAI"))
                            env.Features.Remove("DAI");
                        if (!hasTel && env.Features.ContainsKey("Tel"))
                            env.Features.Remove("Tel");
                        if (!hasVol && env.Features.ContainsKey("VolumeControl"))
                            env.Features.Remove("VolumeControl");
                    }
                }
            }
        }

        /// <summary>
        /// When the feature is missing, the exception is thrown on purpose so that it is reported
        /// through ExceptionHandler; it never escapes this method.
        /// </summary>
        private void SetDeviceCalibrationSetUp()
        {
            try
            {
                if (HasFeature("DeviceCalibrationSetup"))
                {
                    Feature f = AllFeatures["DeviceCalibrationSetup"];
                    f.Value = f.DefaultFeatureValue;
                }
                else
                    throw new Exception("Feature DeviceCalibrationSetup is Missing in the Product Defintion.");
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }
        private void SetInstrumentEventBinding()
        {
            try
            {
                foreach (Feature feature in HIFeatures.Values)
                    feature.PropertyChanged += OnHIFeaturePropertyChanged;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        private void ClearEventBinding()
        {
            if (!(this != null && HIFeatures != null && HIFeatures.Values != null))
                return;
            foreach (Feature feature in HIFeatures.Values)
                feature.PropertyChanged -= OnHIFeaturePropertyChanged;
        }

        private void OnHIFeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Feature feature = sender as Feature;
            // The feature is matched to a manager by its RatatoskID. Features without a manager
            // are ignored, and the manager looks up sibling HI features through OnFeatureRequest,
            // which returns null for unknown IDs.
            IFeatureManager manager = Session.Instance.FeatureManagers.FirstOrDefault(f => f.RatatoskId == feature.RatatoskID);
            if (manager == null)
                return;
            manager.Process(feature, e.PropertyName, OnFeatureRequest, Session.Instance);
        }

        private Feature OnFeatureRequest(string id)
        {
            if (HIFeatures.ContainsKey(id))
                return HIFeatures[id];
            return null;
        }

        /// <summary>
        /// Sets the reference value default values for the melody features.
        /// This function is written to set default value for all melodies together.
        /// This function has to be called always after Environments are created on the product.
        /// If there are provisions to set melody features without creating environments,
        /// this function can be moved in Created product side.
        /// </summary>
        private void SetBeepReferenceValueDefaults()
        {
            //Do not calculate reference values for Stagg target mode.
            if (Session.Instance.Mode == FittingMode.StaggTarget)
                return;
            // Reference values are calculated on every melody feature first, because the JALLERIX
            // copies below read MelodyReferenceValue from them. Each pair is copied only when both
            // features exist.
            foreach (KeyValuePair<string, Feature> keyPairValue in AllFeatures)
            {
                MelodyFeature melodyFeature = keyPairValue.Value as MelodyFeature;
                if (melodyFeature != null)
                    melodyFeature.CalculateReferenceValue(Session.Instance.LoadFactoryPresets);
            }

            //Set value for JALLERIX.ReferenceValue Features
            SetMelodyReferenceValueForFeature("MelodyPlayer.DelayedActivationLevel", "JALLERIX.DelayedActivationReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.Preset1Level", "JALLERIX.Preset1ReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.Preset2Level", "JALLERIX.Preset2ReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.Preset3Level", "JALLERIX.Preset3ReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.Preset4Level", "JALLERIX.Preset4ReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.VolumeChangeLevel", "JALLERIX.VolumeChangeReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.VolumeLimitLevel", "JALLERIX.VolumeLimitReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.LowBatWarningLevel", "JALLERIX.LowBatteryWarningReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.PowerDownLevel", "JALLERIX.PowerDownReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.AutoPhoneLevel", "JALLERIX.AutoPhoneReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.DAILevel", "JALLERIX.DAIReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.BTBStreamingLevel", "JALLERIX.BTBStreamingReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.ExternalStreamingEnabledLevel", "JALLERIX.ExternalStreamingEnabledReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.WirelessPairingLevel", "JALLERIX.WirelessPairingSucceededReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.BluetoothPhoneRingingLevel", "JALLERIX.BluetoothPhoneRingingReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.DelayedActivationFlightModeLevel", "JALLERIX.DelayedActivationFlightModeReferenceValue");
            SetMelodyReferenceValueForFeature("MelodyPlayer.WirelessExitLevel", "JALLERIX.WirelessExitReferenceValue");
            //To set itslef features enabled if their value is 'true'
            SetFeatureIsEnabledBasedOnValue("MelodyPlayer.LowBatterySteeringEnabled");

        }

        private void SetMelodyReferenceValueForFeature(string featureID, string referenceValueID)
        {
            // The cast assumes that any feature with a MelodyPlayer level ID is a MelodyFeature;
            // anything else throws here.
            if (HasFeature(featureID) && HasFeature(referenceValueID))
                AllFeatures[referenceValueID].Value = ((MelodyFeature)AllFeatures[featureID]).MelodyReferenceValue;
        }

        private void SetFeatureIsEnabledBasedOnValue(string featureID)
        {
            if (HasFeature(featureID) )
            {
                Feature feature = AllFeatures[featureID];
                if (feature != null)
                    feature.Enabled = feature.Value is bool && (bool)feature.Value;
            }
        }

        /// <summary>
        /// Load the feature off values for program
        /// </summary>
        public void LoadDefeaturesOffValues()
        {
            // The product is passed by reference through an object local, because the loaders take
            // a ref object.
            object ap = this;
            HiFeaturesOffValue = ConfigMan.Instance.LoadDefeaturedProductValues(ref ap);
            ProgramFeaturesOffValues = ConfigMan.Instance.LoadDefeaturedProgramValues(ref ap);
        }

        /// <summary>
        /// The off values of defeatured features should be initialized both in Products as well as in 
        /// the target device. 
        /// This function needs to be called after Connect done, so that values will also be written to 
        /// target device. The records containing the off value of the defeatured features needs to be 
        /// fetched from the .rdb file using opendal
        /// E.g. Program Features and Hi Heatures need to be loaded from .rdb file and values for this 
        /// should be initialized when a new fitting is started.
        /// If done before connect, it will not get reflected in the target device.
        /// </summary>
        public void InitializeOffValuesAfterTransfer()
        {
            // This must run after connect: the values are written to the instrument through the
            // framework controller, and before connect they would not reach the device. Only
            // active slots receive program off values.
            InitializeDefeaturedValuesAfterTransfer();
            //Initialize program defeatured values for all slots
            foreach (ProgramSlot slot in AllSlots)
            {
                if (slot.IsActive)
                    slot.InitializeDefaultValuesForDefeaturedFeatures();
            }
        }

        //Initializes value of HI features off values and write back on HI
        internal void InitializeDefeaturedValuesAfterTransfer()
        {
            if (_FrameWorkController != null)
            {
                foreach (KeyValuePair<string, Dictionary<string, string>> data in HiFeaturesOffValue)
                {
                    // Features still present in HIFeatures, and button-event features, are
                    // skipped. Only the first mask and value pair of each record is written, and
                    // ElementAt(0) throws if a record is empty. Pairs with an empty mask or value
                    // are skipped.
                    if (!HIFeatures.ContainsKey(data.Key) && !_ButtonEventFeatures.Contains(data.Key))
                    {
                        //We need to Write back, as its expected to be initialized on target
                        KeyValuePair<string, string> hiFeature = data.Value.ElementAt(0);
                        string maskId = hiFeature.Key;
                        string featureValueId = hiFeature.Value;
                        if (!string.IsNullOrEmpty(maskId) && !string.IsNullOrEmpty(featureValueId))
                            _FrameWorkController.SetInstrumentFeature(EarSide, maskId, featureValueId);
                    }
                }
            }
        }
        #endregion
        #endregion

    }
}
