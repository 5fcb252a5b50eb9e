/*
 * Maps the patient's frequent-environment preferences onto this product's program slots, resets
 * slot environments, names programs, and pushes coupler, stimulus and audiogram-derived curves
 * into the shared session. ApplyFrequentEnvironments is the main path: it validates the preference
 * list, then either runs InitialFit when the first entry is "Default" or assigns each slot a
 * DefaultEnvironmentName, compacts empty slots upward, applies DAI position rules, and finally
 * creates, switches or removes programs slot by slot. Session.Instance is the state read and
 * written throughout, and slot i in AvailablePrograms is paired with entry i of the patient's
 * FrequentEnvironments. Coupler changes go through GetCouplerData and then SetCouplerData, which
 * recomputes the estimated dB SPL curves before writing CorfigConfiguration to the instrument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Provides access to a product that is being fit and has a patient attached.
    /// </summary>
    public partial class ActiveProduct : DomainBase, IActiveProduct
    {
        #region Methods

        /// <summary>
        /// Turns on TSG in the second program slot, together with fixed EVFT and NoiseTracker
        /// settings, unless the DisableTSGOnProgram user preference is true.
        /// </summary>
        private void EnableTSGOnProgram()
        {
            // If the preference is missing or is not a PreferenceBool, the cast yields null and
            // the method goes on to enable TSG.
            PreferenceBool userPref = Session.Instance.FindPreference(DisableTSGOnProgram) as PreferenceBool;
            if (userPref != null && userPref.Value == true)
            {
                return;
            }

            // Only slot index 1 is considered, and only when it is active; a product with a single
            // slot is left alone.
            if (CanEnableTsgOnProgramOnInitialFit() && AvailablePrograms.Count > 1 && AvailablePrograms[1].IsActive)
            {
                Program program = AvailablePrograms[1].Program;
                if (program != null && program.Environment != null && program.Environment.Features != null)
                {
                    // Nothing is changed unless TSG.Enabled exists; each dependent key is then
                    // checked on its own, so a missing one is skipped without affecting the
                    // others.
                    if (program.Environment.Features.ContainsKey("TSG.Enabled"))
                    {
                        program.Environment.Features["TSG.Enabled"].Value = true;
                        // Marks the program so later code can tell TSG was switched on during the
                        // initial fit rather than by the user.
                        program.TsgEnabledDuringInitialFit = true;
                        if (program.Environment.Features.ContainsKey("EVFT.Mode"))
                        {
                            program.Environment.Features["EVFT.Mode"].Value = "Volume";
                        }
                        if (program.Environment.Features.ContainsKey("NoiseTracker"))
                        {
                            program.Environment.Features["NoiseTracker"].Value = "Off";
                        }
                        if (program.Environment.Features.ContainsKey("EVFT.Volume.GainDepths"))
                        {
                            // Seven zero entries reset every EVFT volume gain depth.
                            int[] defaultLevels = Enumerable.Repeat<int>(0, 7).ToArray();
                            program.Environment.Features["EVFT.Volume.GainDepths"].Value = defaultLevels;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts this ear's audiogram into threshold, estimated UCL and hearing-loss curves in
        /// dB SPL and stores them on the session under the matching ear; nothing happens when
        /// factory presets are being loaded.
        /// </summary>
        public void PopulateEstimatedThresoldsinDBSPL()
        {
            if(Session.Instance.LoadFactoryPresets)
            {
                return;
}
            // The whole computation runs under _ActiveProductAccessLock, so other code taking the
            // same lock cannot interleave with the session writes below.
            lock (_ActiveProductAccessLock)
            {
                FuseDSLv5WrapperHelper fuseDSLv5WrapperHelper = null;
                try
                {
                    // A new helper is made for each call and disposed in the finally block, even
                    // when one of the three calculations throws.
                    fuseDSLv5WrapperHelper = new FuseDSLv5WrapperHelper();
                    if (fuseDSLv5WrapperHelper != null)
                    {
                        AudiometricMeasurement audiogramMeasurement = Session.Instance.AudiogramMeasuredIn;
                        Audiogram audiogram = Session.Instance.Audiograms[EarSide];
                        // -1 is passed as the age when the session has no patient.
                        short patietAgeInMonths = -1;
                        Transducer transducer = Session.Instance.AudiogramTransducer;
                        AidTypes typeOfHA = ProductStore.AidType;
                        if (Session.Instance.Patient != null)
                            patietAgeInMonths = Session.Instance.Patient.AgeInMonths;
                        bool isCoupler711 = false;
                        if (Session.Instance.CouplerType != null)
                        {
                            if (Session.Instance.CouplerType.ID == CouplerTypes.HA2_.ToString())
                            {
                                isCoupler711 = true;
}
                        }

                        // With no audiogram for this ear, none of the three curves is computed or
                        // written.
                        if (audiogram != null)
                        {
                            SysCurve thresolds = null;
                            SysCurve ucl = null;
                            SysCurve hlList = null;
                            // All three curves use the same inputs; each is stored only if
                            // non-null, so a null result leaves the session's previous curve for
                            // that ear in place.
                            thresolds = fuseDSLv5WrapperHelper.GetThreasoldsIndbSPL(audiogram, transducer, typeOfHA, patietAgeInMonths, audiogramMeasurement, isCoupler711);
                            ucl = fuseDSLv5WrapperHelper.GetEstimatedUCL(audiogram, transducer, typeOfHA, patietAgeInMonths, audiogramMeasurement, isCoupler711);
                            hlList = fuseDSLv5WrapperHelper.GetHearingLossLevelsIndbSPL(audiogram, transducer, typeOfHA, patietAgeInMonths, audiogramMeasurement, isCoupler711);
                            if (thresolds != null)
                            {
                                if (EarSide == EarSide.LEFT_EAR)
                                {
                                    // The Type is set on the session's curve object, into which
                                    // the setter copies thresolds' points, so the Type stays.
                                    Session.Instance.LeftThresoldsInDBSPL.Type = audiogram.UsingInSituCurves ? CurveTypes.Estimated_InSitu : CurveTypes.Estimated;
                                    Session.Instance.LeftThresoldsInDBSPL = thresolds;
                                }
                                else
                                {
                                    Session.Instance.RightThresoldsInDBSPL.Type = audiogram.UsingInSituCurves ? CurveTypes.Estimated_InSitu : CurveTypes.Estimated;
                                    Session.Instance.RightThresoldsInDBSPL = thresolds;
                                }
                            }

                            if (ucl != null)
                            {
                                if (EarSide == EarSide.LEFT_EAR)
                                {
                                    Session.Instance.LeftEstimatedUCL = ucl;
                                }
                                else
                                {
                                    Session.Instance.RightEstimatedUCL = ucl;
                                }
                            }

                            if (hlList != null)
                            {
                                if (EarSide == EarSide.LEFT_EAR)
                                {
                                    Session.Instance.LeftHearingLossLevelInDBSPL = hlList;
                                }
                                else
                                {
                                    Session.Instance.RightHearingLossLevelInDBSPL = hlList;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are handed to ExceptionHandler and not rethrown; any curves
                    // already written before the failure stay on the session.
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    if (fuseDSLv5WrapperHelper != null)
                    {
                        fuseDSLv5WrapperHelper.Dispose();
                        fuseDSLv5WrapperHelper = null;
                    }
                }
            }
        }

        /// <summary>
        /// Sets every slot's program DisplayName from GetDisplayNameFromLocation with the given
        /// format; slots without a program keep nothing new.
        /// </summary>
        private void InitializeDisplayNames(ProgramSlots programSlots, string format)
        {
            if (programSlots == null)
            {
                return;
            }
            for (int i = 0; i < programSlots.Count; i++)
            {
                ProgramSlot ps = programSlots[i];
                if (ps.Program != null)
                {
                    ps.Program.DisplayName = ps.Program.GetDisplayNameFromLocation(format);
                }
            }
        }

        /// <summary>
        /// Clears DisplayName to an empty string on every non-null slot that has a program.
        /// </summary>
        private void InitializeDisplayNames(ProgramSlots programSlots)
        {
            if (programSlots == null)
            {
                return;
            }
            foreach (ProgramSlot ps in programSlots)
            {
                if (ps != null && ps.Program != null)
                {
                    ps.Program.DisplayName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Initializes the Product Program Names
        /// </summary>
        private void InitilizeMFIProductProgramNames(ProgramSlots programSlots)
        {
            // Returns without change for a null slot list, and also while the session is loading
            // from the host.
            if (programSlots == null)
            {
                return;
            }

            if (Session.Instance.IsLoadingFromHost)
                return;

            for (int i = 0; i < programSlots.Count; i++)
            {
                ProgramSlot ps = programSlots[i];
                if (ps.Program != null)
                {
                    //Set Slot Name Length Here
                    ps.Program.ProgramDisplayNameLength = 27;
                    // DisplayName is replaced only when the environment, its Name and its
                    // RemoteControlAppName are all non-null; otherwise the earlier DisplayName
                    // stays.
                    if (ps.Program.Environment != null && ps.Program.Environment.Name != null && ps.Program.Environment.RemoteControlAppName != null)
                    {
                        //Check for localized remote control Names and let's set them
                        ps.Program.DisplayName = ps.Program.Environment.RemoteControlAppName;
                    }
                }

                // A null DisplayName also passes this test, since null differs from string.Empty;
                // any such name is replaced by the result of ValidateBLEProgramNameLength, using a
                // new validator for each slot.
                if (ps.Program != null && ps.Program.DisplayName != string.Empty)
                {
                    RCProgramNamesValidation programNameValidation = new RCProgramNamesValidation(Session.Instance);
                    ps.Program.DisplayName = programNameValidation.ValidateBLEProgramNameLength(ps.Program.Environment.Name.ToString(),
                        ps.AutoProgramType, ps.Program.Environment.RemoteControlAppName);
                }
            }
        }

        /// <summary>
        /// Runs two passes over the slots: the first drops active slots that have no default
        /// environment, the second resets and creates programs for slots that have one.
        /// </summary>
        private void ResetEnvironments(ProgramSlots programSlots, bool isAccessoryReset = false)
        {
            if (programSlots == null)
            {
                return;
            }

            // iterate through all program slots and remove ones that aren't available or have
            // a program corresponding to the environment
            for (int i = programSlots.Count() - 1; i >= 0; i--)
            {
                ProgramSlot ps = programSlots[i];
                if (string.IsNullOrEmpty(ps.DefaultEnvironmentName))
                {
                    // If the slot being dropped holds the current program, the current program
                    // moves to the first available slot's program first.
                    if (CurrentProgram == ps.Program)
                    {
                        CurrentProgram = AvailablePrograms[0].Program;
                    }
                    // Inactive slots with no environment name are kept; only active ones are
                    // removed.
                    if (ps.IsActive)
                    {
                        programSlots.Remove(ps);
                    }
                }
            }
            foreach (ProgramSlot ps in programSlots)
            {
                if (!string.IsNullOrEmpty(ps.DefaultEnvironmentName))
                {
                    // Environments are reset only for accessory lists or when a client fitting
                    // mode is in use; otherwise existing program settings are kept.
                    if (isAccessoryReset || Session.Instance.ClientFittingMode != ClientFittingMode.None)
                    {
                        ps.ResetEnvironment();
                    }

                    // Inactive named slots get a new program; in an auto-shifting list the slot is
                    // not passed, otherwise the new program is bound to this slot.
                    if (!ps.IsActive)
                    {
                        if (programSlots.IsAutoShifting)
                        {
                            programSlots.AddNewProgramSetEnvironment(ps.DefaultEnvironmentName);
                        }
                        else
                        {
                            programSlots.AddNewProgramSetEnvironment(ps.DefaultEnvironmentName, ps);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resets the available programs first, then the accessory programs with isAccessoryReset
        /// set, so accessory slots always reset their environment.
        /// </summary>
        private void ResetEnvironments()
        {
            ResetEnvironments(AvailablePrograms);
            ResetEnvironments(AccessoryPrograms, true);
        }

        /// <summary>
        /// Maps between the 'command center' environment IDs and those found on the product.
        /// </summary>
        private string MapFrequentEnvToProgramEnv(string id)
        {
            // The mapping is applied once and not chained: "Concert" becomes "Basic", while
            // "Basic" becomes AllAroundId, and any other ID passes through unchanged.
            switch (id)
            {
                case "Concert":
                    return "Basic";
                case "Basic":
                    return AllAroundId;
                default:
                    return id;
            }
        }


        /// <summary>
        /// Chooses a slot's default environment when the requested one cannot be used directly.
        /// </summary>
        private void SetAlternateOrFirstEnviroment(ProgramSlot slot, string altname)
        {
            Environment cmpEnv = slot.Environments.FirstOrDefault(p => p.ID == altname) as Environment;
            // The requested environment itself need not be available; only its alternate must
            // exist and be available in this slot.
            if (cmpEnv != null && !string.IsNullOrEmpty(cmpEnv.AlternateEnviromentID) &&
                slot.Environments.FirstOrDefault(p => p.IsAvailable &&
                p.ID == cmpEnv.AlternateEnviromentID) != null)
            {
                slot.DefaultEnvironmentName = cmpEnv.AlternateEnviromentID;
            }
            else
            {
                // Otherwise the first available environment with a non-empty ID is used; if there
                // is none, DefaultEnvironmentName is left unchanged.
                cmpEnv = slot.Environments.FirstOrDefault(p => p.IsAvailable);
                if (cmpEnv != null && !string.IsNullOrEmpty(cmpEnv.ID))
                {
                    slot.DefaultEnvironmentName = cmpEnv.ID;
                }
            }
        }

        /// <summary>
        /// Sets program environments in all programs according to the frequent environments
        /// selected in the command center.
        /// </summary>
        private void SetFrequentEnvironmentsNoRules(bool perProgram)
        {
            // Walks slots from last to first and pairs slot i with FrequentEnvironments[i]; slots
            // beyond the preference count are untouched, and the patient is assumed non-null
            // because the caller has checked it.
            for (int i = AvailablePrograms.Count() - 1; i >= 0; i--)
            {
                if (i < Session.Instance.Patient.FrequentEnvironments.Count)
                {
                    PreferenceValue frequentEnvironment = Session.Instance.Patient.FrequentEnvironments[i];
                    if (frequentEnvironment != null)
                    {
                        ProgramSlot slot = AvailablePrograms[i];
                        // With perProgram false every slot is processed; with perProgram true a
                        // slot is skipped when both sides already mean None, or when its default
                        // already equals the mapped ID, e.g. default "Basic" with preference
                        // "Concert" maps to "Basic" and is skipped.
                        if (!perProgram || (!(string.IsNullOrEmpty(slot.DefaultEnvironmentName) &&
                                           frequentEnvironment.ID == "None") &&
                            slot.DefaultEnvironmentName != MapFrequentEnvToProgramEnv(frequentEnvironment.ID)))
                        {
                            // Unavailable slots are never changed here.
                            if (slot.IsAvailable)
                            {
                                if (frequentEnvironment.ID != "None")
                                {
                                    var envName = MapFrequentEnvToProgramEnv(frequentEnvironment.ID);
                                    // For an excluded environment the slot keeps the name only
                                    // when KeepForDAIReordering allows it; otherwise it takes the
                                    // alternate or the first available environment.
                                    if (slot.EnvironmentExcludes.Contains(envName))
                                    {
                                        if (KeepForDAIReordering(envName, i))
                                        {
                                            slot.DefaultEnvironmentName = envName;
                                        }
                                        else
                                        {
                                            SetAlternateOrFirstEnviroment(slot, envName);
                                        }
                                    }
                                    else
                                    {
                                        // With the isocoupler option and an available
                                        // TelecoilPhone, the slot uses TelecoilLoopMPlusT instead
                                        // when that environment is available and
                                        // FrequentEnvironments1 does not offer it as a choice.
                                        if(HasDeviceOption(DeviceOptions.Isocoupler_Available) && slot.Environments.FirstOrDefault(p=> p.ID == envName && p.IsAvailable) != null && envName == "TelecoilPhone")
                                        {
                                            if(slot.Environments.FirstOrDefault(p=> p.ID == "TelecoilLoopMPlusT" && p.IsAvailable)!= null && NoTelecoilPlusMicPref())
                                            {
                                                slot.DefaultEnvironmentName = "TelecoilLoopMPlusT";
                                                continue;
                                            }
                                        }

                                        // Telecoil requests fall back to AcousticTelephone when
                                        // the device lacks the isocoupler option or the slot has
                                        // no environment with that ID at all.
                                        if(envName == "TelecoilPhone" || envName == "TelecoilLoopMPlusT")
                                        {
                                            if(!HasDeviceOption(DeviceOptions.Isocoupler_Available) || slot.Environments.FirstOrDefault(p => p.ID == envName) == null)
                                            {
                                                slot.DefaultEnvironmentName = "AcousticTelephone";
                                                continue;
                                            }
                                        }

                                        if (slot.Environments.FirstOrDefault(p => p.ID == envName) == null)
                                        {
                                            if(envName == "TelecoilPhone" || envName == "TelecoilLoopMPlusT")
                                            {
                                                if(slot.Environments.FirstOrDefault(p=> p.ID == "AcousticTelephone" && p.IsAvailable) != null)
                                                {
                                                    slot.DefaultEnvironmentName = "AcousticTelephone";
                                                    continue;
                                                }
                                            }

                                        }
                                        // DAI requests clear the slot to None unless the device
                                        // has the DAI wires option and the slot has the
                                        // environment.
                                        if (envName == "DAI" || envName == "DAIPlusM")
                                        {
                                            // we need to check to be sure that the correct device option exists, which
                                            // will only put the DAI into play if the wires exist
                                            if (!HasDeviceOption(DeviceOptions.HasDaiWires) || slot.Environments.FirstOrDefault(p => p.ID == envName)==null)
                                            {
                                                slot.DefaultEnvironmentName = string.Empty;
                                                continue;
                                            }
                                        }

                                        // The name is accepted if the slot has it available or
                                        // KeepForDAIReordering allows it; otherwise a first
                                        // available environment is chosen only when the default is
                                        // null, so an empty default stays empty.
                                        if (slot.Environments.FirstOrDefault(p => p.ID == envName && p.IsAvailable) != null ||
                                            KeepForDAIReordering(envName, i))
                                        {
                                            //The environment is available, just switch the program without a reset
                                            slot.DefaultEnvironmentName = envName;
                                        }
                                        else if (slot.DefaultEnvironmentName == null) 
                                        {
                                            //The env is unavailable and a default program environment has not been determined
                                            //Set to the first available environment
                                            Environment defaultEnv = slot.Environments.FirstOrDefault(e => e.IsAvailable);
                                            if (defaultEnv != null)
                                            {
                                                slot.DefaultEnvironmentName = defaultEnv.ID;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //Set to 'None'
                                    slot.DefaultEnvironmentName = string.Empty;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when FrequentEnvironments1 is missing, is not a PreferenceEnum, has no
        /// Values, or does not list TelecoilLoopMPlusT.
        /// </summary>
        private bool NoTelecoilPlusMicPref()
        {
            PreferenceValue pref = null;
            PreferenceEnum fe = Session.Instance.FindPreference("FrequentEnvironments1") as PreferenceEnum;
            if(fe != null && fe.Values != null)
                pref = fe.Values.Find(pv => pv.ID == "TelecoilLoopMPlusT");

            return pref == null;
        }

        /// <summary>
        /// Decides whether a slot may keep envName even though it is excluded or unavailable,
        /// because a DAI entry earlier in the preference list has shifted programs down by one.
        /// </summary>
        private bool KeepForDAIReordering(string envName, int index)
        {
            // Slot 0 has no predecessor, and DAI and TelecoilPhone names themselves are never kept
            // this way.
            if (index < 1)
            {
                return false;
            }
            if( envName == "DAI" || envName == "DAIPlusM" || envName == "TelecoilPhone")
            {
                return false;
            }
            // see if the current program has DAI capability
            ProgramSlot slot = AvailablePrograms[index];
            if(slot == null || slot.Environments == null || slot.Environments.FirstOrDefault(ev=>(ev.ID == "DAIPlusM" || ev.ID == "DAI")
                && ev.IsVisible) == null)
            {
                return false;
            }
            // see if we once had DAI higher up in the frequent environments list. If so, then we will preserve the
            // program environment.  This lets us do automatic reordering without losing the program environment.
            PreferenceValue pv = Session.Instance.Patient.FrequentEnvironments.FirstOrDefault(ev => ev.ID == "DAIPlusM" || ev.ID == "DAI");
            if (pv != null)
            {
                int i = Session.Instance.Patient.FrequentEnvironments.IndexOf(pv);
                // The previous slot checked is always index - 1, whatever position the DAI entry
                // is at.
                if (i >= 0 && i < index && index < AvailablePrograms.Count())
                {
                    ProgramSlot oldSlot = AvailablePrograms[index - 1];
                    return (oldSlot != null && oldSlot.Environments != null && oldSlot.Environments.FirstOrDefault(ev => ev.ID == envName && ev.IsVisible) != null);
                }
            }
            return false;
        }
        /// <summary>
        /// Sets program environments in all programs according to the frequent environments
        /// selected in the command center.
        /// </summary>
        private void SetProgramsToFrequentEnvironments(bool perProgram)
        {
            // Assignment must come first, because compacting moves the names it sets.
            SetFrequentEnvironmentsNoRules(perProgram);
            ProcessEmptySlotsForFrequentEnvironments();
        }
        /// <summary>
        /// Calls AdjustSlotsForDAI once for each named slot at or after the first DAI slot other
        /// than that slot; e.g. four named slots with DAI at index 1 gives three calls, and DAI at
        /// index 0 gives none.
        /// </summary>
        private void ApplyDAIPositionRulesForFrequentEnvironments()
        {
            int availableProgramCount = 0;
            int firstDAIIndexInAvailablePrograms = FindDAIInAvailableSlots(out availableProgramCount);
            if (firstDAIIndexInAvailablePrograms > 0)
            {
                for (int i = 0; i < availableProgramCount - firstDAIIndexInAvailablePrograms; i++)
                {
                    AdjustSlotsForDAI(Session.Instance.Patient.FrequentEnvironments.Count - 1);
                }
            }
        }
        /// <summary>
        /// Counts available slots with a non-empty default among those that also have a preference
        /// entry, and returns the index of the first DAI default.
        /// </summary>
        private int FindDAIInAvailableSlots(out int availableProgramCount)
        {
            // Zero stands for both "no DAI found" and "DAI in slot 0", and the caller treats both
            // as needing no adjustment.
            int firstDaiIndex = 0;
            availableProgramCount = 0;
            for (int i = 0; i < Session.Instance.Patient.FrequentEnvironments.Count; i++)
            {
                if(i >= AvailablePrograms.Count)
                {
                    break;
                }
                ProgramSlot slot = AvailablePrograms[i];
                if (slot != null && slot.IsAvailable && !string.IsNullOrEmpty(slot.DefaultEnvironmentName))
                {
                    availableProgramCount++;
                    if (firstDaiIndex == 0 && firstDaiIndex == 0 && IsDAIName(slot.DefaultEnvironmentName))
                    {
                        firstDaiIndex = i;
                    }
                }
            }
            return firstDaiIndex;
        }
        /// <summary>
        /// Moves named slots up into empty available slots above them, repeating the pass once for
        /// each position before the first empty slot.
        /// </summary>
        private void ProcessEmptySlotsForFrequentEnvironments()
        {
            int firstDefaultName = GetIndexOfFirstEmptyDefaultNames();
            // Within one pass a name can climb several places: [A, "", "", B] becomes [A, "", B,
            // ""] at j = 3 and [A, B, "", ""] at j = 2.
            for (int i = 0; i < firstDefaultName; i++)
            {
                //start at the bottom and work our way back up
                for (int j = Session.Instance.Patient.FrequentEnvironments.Count - 1; j > 0; j--)
                {
                    // if we have a default environment
                    if (j < AvailablePrograms.Count)
                    {
                        ProgramSlot slot0 = AvailablePrograms[j];
                        if (slot0 != null && slot0.IsAvailable && !string.IsNullOrEmpty(slot0.DefaultEnvironmentName))
                        {
                            // and our previous environment is out, move the current environment up to the 
                            // previous position
                            ProgramSlot slot1 = AvailablePrograms[j - 1];
                            if (slot1 != null && slot1.IsAvailable && string.IsNullOrEmpty(slot1.DefaultEnvironmentName))
                            {
                                slot1.DefaultEnvironmentName = slot0.DefaultEnvironmentName;
                                slot0.DefaultEnvironmentName = string.Empty;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the SlotIndex of the first slot with an empty default, or 0 when there is none;
        /// in both of those zero cases the caller does no passes.
        /// </summary>
        private int GetIndexOfFirstEmptyDefaultNames()
        {
            int firstDefaultName = 0;
            if (AvailablePrograms == null)
            {
                return firstDefaultName;
            }
            foreach (ProgramSlot programSlot in AvailablePrograms)
            {
                if (programSlot != null && string.IsNullOrEmpty(programSlot.DefaultEnvironmentName))
                {
                    // we don't want to get things out of order, so we will make sure that there are no
                    // empty enviroments higher up in the string.
                    firstDefaultName = programSlot.SlotIndex;
                    break;
                }
            }
            return firstDefaultName;
        }
        /// <summary>
        /// A slot without a program gets a new one built from its default environment; a slot that
        /// already has one switches environment instead.
        /// </summary>
        private void AdjustFrequentEnvironments(ProgramSlot slot)
        {
            if (slot != null && AvailablePrograms != null)
            {
                if(slot.Program == null)
                {
                    AvailablePrograms.AddNewProgramSetEnvironment(slot.DefaultEnvironmentName, slot);
                    return;
                }
                // we want to call SetCurrentEnvironment because 
                // any changeover to something like DAIPlus to DAI needs to
                // be checked to be sure it is ok
                slot.SetCurrentEnvironment(slot.DefaultEnvironmentName);
            }
        }
        /// <summary>
        /// This method applies the frequent environments selected in the command center to the
        /// available programs in the program manager.
        /// </summary>
        public void ApplyFrequentEnvironments(bool changedProgramsOnly = false)
        {
            // Stops when there is no patient or no preference list, or, for changedProgramsOnly,
            // when no entry's Source differs from its OriginalSource.
            if (!IsValidDataForFrequentEnvironments(changedProgramsOnly))
            {
                return;
            }
            // A first entry of "Default" replaces all of this with InitialFit when only changes
            // are applied, or with no change at all otherwise.
            if (AppliedUseDefaultsForFrequentEnvironments(changedProgramsOnly))
            {
                return;
            }
            try
            {
                // Assign any default names.  After this step, all previous program environments may be removed
                SetProgramsToFrequentEnvironments(changedProgramsOnly);
                // The DAI environment is captured after the names are assigned but before any
                // program changes, and is reused below for DAI slots that have no program yet.
                Environment daiEnv = GetDAIEnvironment();
                // We need to make sure that wires and DAI are to the right of 
                // the other environments, so we will loop through a few extra times and make
                // sure that happens.
                ApplyDAIPositionRulesForFrequentEnvironments();

                // Counts DAI slots in list order; once a third has been counted, it and every
                // later named slot is cleared and queued for removal if it has a program.
                int countDAI = 0;
                List<ProgramSlot> slotsToRemove = new List<ProgramSlot>();
                foreach (ProgramSlot slot in AvailablePrograms)
                {
                    // update the slot with the default environment.  This has to be done before
                    // the program gets changed, since we need to compare.
                    if (!string.IsNullOrEmpty(slot.DefaultEnvironmentName))
                    {
                        //if the program is null, check to see if the DAI env is null, an set that,
                        //else set it based on Default Environment.
                        if (slot.Program == null || slot.Program.Environment.ID != slot.DefaultEnvironmentName)
                        {
                            if (slot.Program == null && IsDAIName(slot.DefaultEnvironmentName) && daiEnv != null)
                            {
                                slot.CurrentEnvironment = daiEnv;
                            }
                            else if (slot.Program == null)
                            {
                                // For a non-DAI slot without a program, the named environment is
                                // used, or else the first available one, with the name updated to
                                // match; with neither, no program is created.
                                Environment firstEnv = slot.Environments.FirstOrDefault(e => e.ID == slot.DefaultEnvironmentName);
                                if (firstEnv == null)
                                {
                                    firstEnv = slot.Environments.FirstOrDefault(e => e.IsAvailable);
                                    if (firstEnv != null)
                                    {
                                        slot.DefaultEnvironmentName = firstEnv.ID;
                                    }
                                }
                                if (firstEnv != null)
                                {
                                    AdjustFrequentEnvironments(slot);
                                }
                            }
                            else if (IsDAIName(slot.DefaultEnvironmentName))
                            {
                                // Any environment carrying a DAI feature is made visible before
                                // the slot switches to its DAI default.
                                foreach (Environment env in slot.Environments)
                                {
                                    if (env.Features.ContainsKey("DAI") && !env.IsVisible)
                                    {
                                        env.IsVisible = true;
                                    }
                                }
                                AdjustFrequentEnvironments(slot);
                            }
                            else
                            {
                                AdjustFrequentEnvironments(slot);
                            }
                        }
                        if (IsDAIName(slot.DefaultEnvironmentName))
                        {
                            countDAI++;
                        }
                        if (countDAI > 2)
                        {
                            // we will remove the slot, because a more recent
                            // one with a lower index was encountered
                            slot.DefaultEnvironmentName = string.Empty;
                            if (slot.Program != null)
                            {
                                slotsToRemove.Add(slot);
                            }
                        }
                    }
                    else
                    {
                        // Slots left without a name are queued for removal.
                        slotsToRemove.Add(slot);
                    }
                }
                if (slotsToRemove.Count > 0)
                {
                    // Removal happens after the loop, because changing AvailablePrograms while a
                    // foreach enumerates it would throw.
                    RemoveSlotsForFrequentEnvironments(slotsToRemove);
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported and not rethrown; slot changes made before the failure
                // remain.
                ExceptionHandler.HandleException(e);
            }
        }
        private bool IsDAIName(string daiName)
        {
            return daiName == "DAI" || daiName == "DAIPlusM";
        }
        private void RemoveSlotsForFrequentEnvironments(List<ProgramSlot> slotsToRemove)
        {
            // Removes in reverse order and skips any slot no longer in AvailablePrograms.
            for (int i = slotsToRemove.Count() - 1; i >= 0; i--)
            {
                if (AvailablePrograms.Contains(slotsToRemove[i]))
                {
                    SetProgramToNone(slotsToRemove[i]);
                }
            }
        }
        /// <summary>
        /// Returns the Clone of the environment of the first slot that IsDAISlot accepts, or null
        /// when there is none.
        /// </summary>
        private Environment GetDAIEnvironment()
        {
            Environment daiEnv = null;
            foreach (ProgramSlot ps in AvailablePrograms)
            {
                if (IsDAISlot(ps))
                {
                    daiEnv = ps.Program.Environment.Clone() as Environment;
                    break;
                }
            }
            return daiEnv;
        }
        private bool AppliedUseDefaultsForFrequentEnvironments(bool changedProgramsOnly)
        {
            // Reading entry 0 relies on the caller having checked that the list is not empty.
            if (Session.Instance.Patient.FrequentEnvironments[0].ID == "Default")
            {
                if (changedProgramsOnly)
                {
                    InitialFit();
                }
                return true;
            }
            return false;
        }
        private bool IsValidDataForFrequentEnvironments(bool changedOnly)
        {
            if (Session.Instance.Patient == null || Session.Instance.Patient.FrequentEnvironments == null
                || Session.Instance.Patient.FrequentEnvironments.Count <= 0)
            {
                return false;
            }
            if (changedOnly)
            {
                if (Session.Instance.Patient.FrequentEnvironments.FindAll(fe => fe.Source != fe.OriginalSource).Count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Switches the current program to the first slot's program if it belongs to this slot,
        /// clears the slot's name, and removes the slot only when it is active.
        /// </summary>
        public void SetProgramToNone(ProgramSlot slot)
        {
            if (CurrentProgram == slot.Program)
            {
                CurrentProgram = AvailablePrograms[0].Program;
            }
            slot.DefaultEnvironmentName = string.Empty;
            if (slot.IsActive)
            {
                AvailablePrograms.Remove(slot);
            }
        }

        // Apply Gain Clamping on all programs, ending with the current one.
        internal void ApplyGainClamping()
        {
            // The current program is left out here by reference comparison and recalculated last,
            // after its null check.
            foreach (Program program in AllPrograms.Where(ps => ps != CurrentProgram))
            {
                program.ForceToReCalculateGains(SatisfyCurves.EquateAllCurves);
            }

            if (CurrentProgram != null)
            {
                CurrentProgram.ForceToReCalculateGains(SatisfyCurves.EquateAllCurves);
            }

        }

        internal void UpdateResponsesForCorfigAndStimulusChanges(bool isStimulus)
        {
            // The coupler ID must be a CouplerTypes name or Enum.Parse throws, and the parse runs
            // even when only the stimulus changes.
            CouplerTypes couplerType = (CouplerTypes)Enum.Parse(typeof(CouplerTypes), Session.Instance.CouplerType.ID.ToString());
            if (isStimulus) //Need to call this on ActiveProduct to set the new stimulus type
                Session.Instance.FittingRuleManager.SetStimulusType(EarSide, Session.Instance.StimulusType);
            else
                Session.Instance.FittingRuleManager.SetCouplerType(EarSide, couplerType, true);
            //Since a stimulus change requires a coupler change (the new stimulus is on the coupler's influence table) they are
            //grouped together in the UI, and we're doing the same here.
            LoadMSGCurve();
            // The MSG curve and responses are reloaded only after the fitting rule manager has the
            // new stimulus or coupler.
            ReloadResponses();
        }

        /// <summary>
        /// Stimulus changes share the coupler update path, with isStimulus set.
        /// </summary>
        internal void SetStimulusData()
        {
            UpdateResponsesForCorfigAndStimulusChanges(true);
        }

        /// <summary>
        /// Returns the CorfigConfiguration value whose RatatoskID contains the coupler's token,
        /// ignoring case, or a default pair with a null Key when the feature, the coupler type or a
        /// match is missing.
        /// </summary>
        internal KeyValuePair<string, IFeatureValue> GetCouplerData()
        {
            KeyValuePair<string, IFeatureValue> couplerItem = new KeyValuePair<string, IFeatureValue>();
            /*Extract the coupler data using CorfigConfiguration Table defined in Configuration.xml file. PreferenceEnum CouplerTypes is created based
            on Corfig combination.*/
            Feature corfigConfigurationFeature = HIFeatures["CorfigConfiguration"];
            if(corfigConfigurationFeature != null)
            {
                PreferenceValue couplerType = Session.Instance.CouplerType;
                if(couplerType != null)
                {
                    // HA2_ maps to "2CC" and HA7_HA1 to "711"; Unknown and any unlisted ID search
                    // for "None", and unlisted IDs are also logged.
                    string AlgoCorfigValue = "None";
                    if(couplerType.ID == CouplerTypes.Unknown.ToString())
                    {
                        AlgoCorfigValue = "None";
                    }
                    else if(couplerType.ID == CouplerTypes.HA2_.ToString())
                    {
                        AlgoCorfigValue = "2CC";
                    }
                    else if(couplerType.ID == CouplerTypes.HA7_HA1.ToString())
                    {
                        AlgoCorfigValue = "711";
                    }
                    else
                    {
                        Logger.LogData("Error: Tying to set unknown Coupler Type: " + couplerType.ID, false);
                    }
                    couplerItem = corfigConfigurationFeature.Values.FirstOrDefault(v => v.Value.RatatoskID.ToUpper().Contains(AlgoCorfigValue.ToUpper()));
                }
            }
            return couplerItem;
        }

        public void SetCouplerData()
        {
            // Does nothing unless GetCouplerData found a match, as shown by a non-null Key.
            KeyValuePair<string, IFeatureValue> couplerItem = GetCouplerData();
            if (couplerItem.Key != null)
            {
                // Estimated thresholds are recomputed before the instrument's CorfigConfiguration
                // is written.
                PopulateEstimatedThresoldsinDBSPL();
                Feature f = HIFeatures["CorfigConfiguration"];
                if (f != null && f.Value != couplerItem.Value)
                {
                    // The instrument is written first and the cached feature value is updated
                    // second, and only when the value differs.
                    _FrameWorkController.SetPhysicalPropertiesFeature(EarSide, "CorfigConfiguration", couplerItem.Value.RatatoskID);
                    f.Value = couplerItem.Value;
                }
            }
        }

        /// <summary>
        /// Loads the MSG curve for this ear; a no-op without a framework controller.
        /// </summary>
        public void LoadMSGCurve()
        {
            if( _FrameWorkController != null )
            {
                _FrameWorkController.LoadMSGCurve(EarSide); 
            }
        }

        /// <summary>
        /// Loads the MSG curve for one program's index; a no-op without a controller or program.
        /// </summary>
        public void LoadMSGCurve(Program program)
        {
            if (_FrameWorkController != null && program != null)
            {
                _FrameWorkController.LoadMSGCurve(EarSide, program.ProgramIndex);
            }
        }

        /// <summary>
        /// This function will work out whether the Push Button is enabled based on the Os.ButtonShortEvent feature's value on 
        /// the connected hearing instrument.
        /// This function will be used by views/UI component which triggers 
        /// - FrameworkController.TriggerMMIFeatures
        /// - ActiveProduct.AfterProgClick
        /// - ActiveProduct.AfterVolumeUpDownChanged
        /// </summary>
        /// <returns>Returns True if Button is enabled else returns False</returns>
        public bool IsPushButtonEnabled()
        {
            bool returnValue = false;
            // Returns false when there is no controller or the instrument lacks
            // Os.ButtonShortEvent.
            if (_FrameWorkController != null && _FrameWorkController.HasFeatureOnInstrument(EarSide, "Os.ButtonShortEvent"))
            {
                if (HasMultiButtonSupport() == true)
                {
                    // With multi-button support, the result is the opposite of whether
                    // multi-button control has disabled the push button.
                    returnValue = !HasMultiButtonControlDisabledPushButton();
                }
                else
                {
                    // Without multi-button support the button counts as enabled for any event
                    // other than "None", including a null value.
                    string buttonShortPressEvent = (string)_FrameWorkController.GetInstrumentFeature(EarSide, "Os.ButtonShortEvent");
                    returnValue = buttonShortPressEvent != "None";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns true without a controller or for NO_EARS and HardWire; otherwise it asks the
        /// controller about this product's EarSide.
        /// </summary>
        public bool IsHiFresh(EarSide side)
        {
            bool returnValue = true;
            if(_FrameWorkController != null)
            {
                if(side != EarSide.NO_EARS && side != EarSide.HardWire)
                {
                    returnValue = _FrameWorkController.IsHIFresh(EarSide);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns true only when the product is wireless and has the E2E.IsMSPBEnabled feature.
        /// </summary>
        public bool IsE2EAvailable()
        {
            if (IsWireless == false)
            {
                return false;
            }
            if (HasFeature("E2E.IsMSPBEnabled") == false)
            {
                return false;
            }
            return true;

        }
        #endregion Methods
    }
}
