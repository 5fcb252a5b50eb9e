/*
 * Builds the program slots shown for each ear and keeps the left and right hearing instruments'
 * programs in step during a binaural session. The slot builders read the left or right active
 * product from Session. They pair each program index with its stored Program, if there is one, and
 * attach the environments that slot type may choose from, keyed by environment ID. Regular slots
 * also swap a program onto an alternate environment when the device lacks the option its
 * environment needs, then refit that program. The binaural sync trims and aligns programs, copies
 * environments, directionality, names and the current program index from the side opposite the
 * added one. It then records and raises a mismatch state.
 */
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using SharedLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// FittingAPIProgramsHandler
    /// </summary>
    internal partial class FittingAPIProgramsHandler : FittingAPIBase, IFittingAPIProgramsHandler
    {
        /// <summary>
        /// Geting the program slots based on the given for the side.
        /// </summary>
        /// <param name="side">The side.</param>      
        /// <returns></returns>
        public async Task<List<IUIProgramSlot>> GetProgramsSlots(EarSide side)
        {
            List<IUIProgramSlot> slots = new List<IUIProgramSlot>();
            if (side.IsMonaural())
            {
                ActiveProduct ap = (side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct) as ActiveProduct;
                if (ap != null)
                {
                    // These three device capabilities are read once, before the loop, and decide
                    // both the environment swap and which environments are offered in every slot.
                    var isBLESupported = ap.ProductStore.IsMFISupported;
                    var hasDAI = ap.HasDeviceOption(DeviceOptions.DAI);
                    var hasTelecoil = ap.HasDeviceOption(DeviceOptions.Telecoil);

                    // Starts as the product's full environment list and is narrowed inside the
                    // loop; each narrowing is applied to the previous result, so a removed type
                    // stays removed for every later slot.
                    var filtertedEnvironemnts = ap.SupportedEnvironments;

                    for (var index = 1; index <= ((ISimpleProduct)ap.ProductStore).MaxProgramCount; index++)
                    {
                        UIProgramSlot programSlot = new UIProgramSlot(side, UIProgramSlotType.Regular);
                        Program program = ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == index) as Program;
                        // Stays null when no program sits at this index, and InitializeProperties
                        // then receives a slot without a program.
                        UIProgram programslot = null;

                        bool alternateEnvironmentSet = false;
                        if (program != null && ap.SupportedEnvironments != null)
                        {
                            DomainEnvironment environement = null;
                            // The code treats environment IDs 7 and 6 as needing a telecoil and ID
                            // 9 as needing DAI. A program already on one of these, on a device
                            // without that option, is moved to an alternate environment and
                            // refitted before the slot is built.
                            if ((!hasTelecoil && (program.EnvironmentId == 7 || program.EnvironmentId == 6)) || (!hasDAI && program.EnvironmentId == 9))
                            {
                                alternateEnvironmentSet = true;
                                await SetAlternativeEnvironmentOnProgram(ap, program, isBLESupported);
                            }

                            if (!hasTelecoil)
                            {
                                // Telecoil environments are dropped when the device has no
                                // telecoil option, so a regular slot cannot offer them.
                                filtertedEnvironemnts = filtertedEnvironemnts.Where(environment => environment.Type != EnvironmentType.Telcoil)
                                        .ToList();
                            }
                            if (!hasDAI)
                            {
                                // Booster environments are dropped when the device has no DAI
                                // option.
                                filtertedEnvironemnts = filtertedEnvironemnts.Where(environment => environment.Type != EnvironmentType.Booster)
                                        .ToList();
                            }

                            if (alternateEnvironmentSet)
                            {
                                // Raised only after the swap and refit have been awaited, so
                                // listeners see the program already on its new environment.
                                EventHandler.RaiseAlternateEnvironmentSet(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(program.Side));
                            }
                            // A program with no name takes the localized string of its
                            // environment's StringId, looked up by the program's current
                            // environment ID, which is the alternate one if a swap happened above.
                            if (string.IsNullOrWhiteSpace(program.DisplayName))
                            {
                                program.DisplayName = _StringServiceManager?.GetStringValueByID(ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId).StringId);
                            }

                            programslot = new UIProgram(program);

                            // The slot's description string comes from the program's environment;
                            // if the product does not list that environment,
                            // EnvironmentDescriptionStringId is left unset.
                            environement = ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
                            if (environement != null)
                            {
                                programSlot.EnvironmentDescriptionStringId = environement.DescriptionId;
                            }
                        }

                        // The environments offered pass through the Regular filter as well, which
                        // also removes streamer and TV streamer types from the already narrowed
                        // list.
                        programSlot.InitializeProperties(programslot, index, GetSupportedEnvironmentsFortheSlot(filtertedEnvironemnts, UIProgramSlotType.Regular), false);
                        slots.Add(programSlot);
                    }
                }
            }
            return slots;
        }

        /// <summary>
        /// The order is fixed. The environment is replaced and the program is renamed first. The
        /// shared init-free value for that side is reset next, and only then does the initial fit
        /// run with the product's fitting rule, so the fit works from the new environment.
        /// </summary>
        internal async Task SetAlternativeEnvironmentOnProgram(ActiveProduct ap, Program program, bool isBLESupported)
        {
            DomainEnvironment environment = GetAlternateEnvironment(ap, program.EnvironmentId);
            SetProgramToEnvironment(program, environment, isBLESupported);
            await FeaturesHandler.ResetInitFreeSharedValue(program.Side);
            await PerformInitialFitOnProgram(program, ap.FittingRule, true);
        }

        /// <summary>
        /// When envId is not among the product's supported environments, or the list is null, the
        /// program falls back to environment ID 1 inside SetProgramToEnvironment.
        /// </summary>
        internal void SetEnvironmentOnProgram(ActiveProduct ap, Program program, short envId, bool isBLESupported)
        {
            var environment = ap.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == envId);
            SetProgramToEnvironment(program, environment, isBLESupported);
        }

        /// <summary>
        /// Acts only when the program is on environment ID 2 and does nothing otherwise. It
        /// reapplies the speech-in-noise converter settings to that environment and reinitializes
        /// the program from it without copying features. It then renames the program after the
        /// environment.
        /// </summary>
        internal void SetSpeechInNoiseEnvOnProgram(ActiveProduct ap, Program program, bool isBLESupported)
        {
            DomainEnvironment environment = null;
            if (program.EnvironmentId == 2)
            {
                environment = ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
                SpeechInNoiseConverterHandler.SetSpeechInNoiseEnvProperties(ap, environment);
                program.InitializeProgramEnvironment(environment, false);
                SetProgramDisplayName(ap.EarSide, program.ProgramIndex, environment.EnvironmentName.StringValue);
            }
        }

        /// <summary>
        /// Sets the program's environment and renames it. A null environment leaves EnvironmentId
        /// at 1 while the null is still passed to InitializeProgramEnvironment with feature copying
        /// enabled. BLE-capable products use the MFI naming scheme, and the rest use the localized
        /// ProgramPrefix string.
        /// </summary>
        private void SetProgramToEnvironment(Program program, DomainEnvironment env, bool isBLESupported)
        {
            // Fetched before the branch even though only the non-BLE path uses it.
            string programName = Session.ConfigMan.StrServiceManager.GetString(ProgramPrefix).StringValue;
            program.EnvironmentId = env != null ? env.EnvironmentID : (short)1;
            program.InitializeProgramEnvironment(env, copyFeatures: true);

            if (isBLESupported)
            {
                InitilizeMFIProductProgramNames(program, env);
            }
            else
            {
                InitilizeDisplayProgramNames(program, programName, false);
            }
        }

        /// <summary>
        /// Gets the list of Accessory Program slots as per the configuration.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>
        /// List of Accessory Program Slots
        /// </returns>
        public List<IUIProgramSlot> GetProgramAccessorySlots(EarSide side)
        {
            List<IUIProgramSlot> slots = new List<IUIProgramSlot>();
            if (side.IsMonaural())
            {
                ActiveProduct prd = ((side == EarSide.Left) ? Session.LeftActiveProduct : Session.RightActiveProduct) as ActiveProduct;
                if (prd != null)
                {
                    if (prd.ProductStore.IsWireless || prd.ProductStore.IsAutoPhoneSupported)
                    {
                        // Indices start at 5. Wireless gives three accessory programs and
                        // non-wireless gives one. Without auto phone, the first index moves up by
                        // one and one program is dropped. Wireless with auto phone gives indices 5
                        // to 7, wireless without it gives 6 and 7, and non-wireless with auto
                        // phone gives only 5.
                        int programsbyAccessoryCount = 0;
                        int firstIndex = 5;
                        if (prd.ProductStore.IsWireless)
                        {
                            programsbyAccessoryCount = 3;
                        }
                        else
                        {
                            programsbyAccessoryCount = 1;
                        }
                        if (!prd.ProductStore.IsAutoPhoneSupported)
                        {
                            programsbyAccessoryCount--;
                            firstIndex++;
                        }
                        for (int index = firstIndex; index < firstIndex + programsbyAccessoryCount; index++)
                        {
                            // The slot type comes only from the program index, and a streaming or
                            // TV slot is skipped when the product has no matching valid accessory.
                            UIProgramSlotType slotType = GetSlotTypeBasedOnProgramIndex(index);
                            if (CanAddAccessorySlot(slotType, prd.ProductStore.SupportedAccessories))
                            {
                                UIProgramSlot programSlot = new UIProgramSlot(side, slotType);
                                Program program = prd.AllPrograms.FirstOrDefault(p => p.ProgramIndex == index) as Program;
                                // The UIProgram is built from the lookup result even when no
                                // program exists at this index, so the slot is still added.
                                UIProgram programslot = new UIProgram(program);
                                if (program != null)
                                {
                                    DomainEnvironment envetObj = prd.SupportedEnvironments?.FirstOrDefault(e => e.EnvironmentID == program.EnvironmentId);
                                    if (envetObj != null)
                                    {
                                        programSlot.EnvironmentDescriptionStringId = envetObj.DescriptionId;
                                    }
                                }
                                // Unlike regular slots, accessory slots pick from the product's
                                // full environment list, filtered only by this slot's type.
                                programSlot.InitializeProperties(programslot, index, GetSupportedEnvironmentsFortheSlot(prd.SupportedEnvironments, slotType), false);
                                slots.Add(programSlot);
                            }
                        }
                    }
                }
            }
            return slots;
        }

        /// <summary>
        /// Returns 3 for a wireless product, or 2 when its AlgoPackage is later than Palpatine6,
        /// and 1 for any other product; a null product gives 0.
        /// </summary>
        private int GetAccessoryProgramCount(Product product)
        {
            if (product == null)
            {
                return 0;
            }

            int programCount = 0;
            if (product.IsWireless)
            {
                programCount = 3;

                if (product.AlgoPackage > CyveZo.XPlatform.BleIdentifier.AlgoPackage.Palpatine6)
                {
                    programCount = 2;
                }
            }
            else
            {
                programCount = 1;
            }

            return programCount;
        }

        /// <summary>
        /// A streaming slot needs at least one valid Streamer accessory and a TV slot needs at
        /// least one valid TV accessory.
        /// </summary>
        private bool CanAddAccessorySlot(UIProgramSlotType slotType, List<FuseAccessory> supportedAccessories)
        {
            bool canAddSlot = false;
            if (slotType == UIProgramSlotType.StreamingAccessory)
            {
                canAddSlot = supportedAccessories.Any(acc => acc.Type == FuseAccessoryType.Streamer && acc.IsValid);
            }
            else if (slotType == UIProgramSlotType.TVAccessory)
            {
                canAddSlot = supportedAccessories.Any(acc => acc.Type == FuseAccessoryType.TV && acc.IsValid);
            }
            else
            {
                // always allow Telecoil and CROS accessories.
                canAddSlot = true;
            }

            return canAddSlot;
        }

        /// <summary>
        /// Gets the supported environments for the given slot.
        /// </summary>
        /// <param name="environments">The environments.</param>
        /// <param name="type">The type.</param>
        /// <returns>list of supported environments for the given slot</returns>
        public Dictionary<short, string> GetSupportedEnvironmentsFortheSlot(List<DomainEnvironment> environments, UIProgramSlotType type)
        {
            Dictionary<short, string> dictEnvriomets = null;

            // A null input list, or any slot type outside the four cases, returns null rather than
            // an empty dictionary.
            if (environments != null)
            {
                List<DomainEnvironment> slectedEnvironments = null;
                switch (type)
                {
                    case UIProgramSlotType.Regular:
                        slectedEnvironments = environments.Where(ev => ev.Type != EnvironmentType.TVStreamer && ev.Type != EnvironmentType.Streamer).ToList();
                        break;
                    case UIProgramSlotType.TelecoilAccessory:
                        slectedEnvironments = environments.Where(ev => ev.Type == EnvironmentType.Telcoil || ev.Type == EnvironmentType.TelecoilStreamer).ToList();
                        break;
                    case UIProgramSlotType.TVAccessory:
                        slectedEnvironments = environments.Where(ev => ev.Type == EnvironmentType.TVStreamer).ToList();
                        break;
                    case UIProgramSlotType.StreamingAccessory:
                        slectedEnvironments = environments.Where(ev => ev.Type == EnvironmentType.Streamer).ToList();
                        break;
                }
                if (slectedEnvironments != null)
                {
                    dictEnvriomets = new Dictionary<short, string>();
                    foreach (DomainEnvironment env in slectedEnvironments)
                    {
                        // Dictionary.Add throws when two environments in the list share an
                        // EnvironmentID.
                        dictEnvriomets.Add(env.EnvironmentID, env.StringId);
                    }
                }
            }
            return dictEnvriomets;
        }

        /// <summary>
        /// Check whether the given side left or right is in the REMTestEnvironment
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <returns></returns>
        public bool IsREMTestEnvironment(EarSide side)
        {
            if ((side != EarSide.Right) && (side != EarSide.Left))
            {
                return false;
            }
            // The current program index is read from FittingAPIBase for the requested side rather
            // than from the product.
            int programIndex = (side == EarSide.Right) ? FittingAPIBase.CurrentRightProgramIndex : FittingAPIBase.CurrentLeftProgramIndex;
            IActiveProduct activeProduct = (side == EarSide.Left) ? Session.LeftActiveProduct : Session.RightActiveProduct;
            if (activeProduct == null)
            {
                return false;
            }
            Program currentProgram = activeProduct.AllPrograms.FirstOrDefault(dp => dp.ProgramIndex == programIndex) as Program;
            if (currentProgram == null)
            {
                return false;
            }
            DomainEnvironment domainEnvironment = activeProduct.SupportedEnvironments.Where(e => e.EnvironmentID == currentProgram.EnvironmentId).FirstOrDefault();
            if (domainEnvironment == null)
            {
                return false;
            }
            return domainEnvironment.XML_NAME_ID == "REMTest";
        }

        #region Method to synchronize programs for Binaural session
        /// <summary>
        /// The side opposite the added one is the source and the added side is the target; any
        /// value other than Left makes the left product the source. The mismatch state is stored
        /// and raised even for a non-binaural session, with ShowMessage left false.
        /// </summary>
        public async Task SynchronizeBinauralSessionPrograms(CyveZo.XPlatform.Common.EarSide addedSide, CyveZo.Fuse3.Shared.Common.ProgramMismatchStates state)
        {
            bool showProgramMisMatchMessage = false;
            if (this.Session.IsBinaural)
            {
                ActiveProduct rightProduct = this.Session.RightActiveProduct as ActiveProduct;
                ActiveProduct leftProduct = this.Session.LeftActiveProduct as ActiveProduct;

                ActiveProduct sourceProduct = (addedSide == EarSide.Left) ? rightProduct : leftProduct;
                ActiveProduct targetProduct = (addedSide == EarSide.Left) ? leftProduct : rightProduct;
                if(leftProduct== null)
                {
                    CyveZo.Fuse3.Logging.CyveZoLogger.Instance.Log("SynchronizeBinauralSessionPrograms leftProduct is null",CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                }

                if (rightProduct == null)
                {
                    CyveZo.Fuse3.Logging.CyveZoLogger.Instance.Log("SynchronizeBinauralSessionPrograms rightProduct is null", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                }

                // The null checks above only log. This check stops the sync when either side has
                // no program list, and nothing after it runs, including the mismatch event.
                if (sourceProduct?.AvailablePrograms == null)
                {
                    CyveZo.Fuse3.Logging.CyveZoLogger.Instance.Log("SynchronizeBinauralSessionPrograms sourceProduct.AvailablePrograms is null", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                }

                if (targetProduct?.AvailablePrograms == null)
                {
                    CyveZo.Fuse3.Logging.CyveZoLogger.Instance.Log("SynchronizeBinauralSessionPrograms targetProduct.AvailablePrograms is null", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                }

                if ((sourceProduct?.AvailablePrograms == null) || (targetProduct?.AvailablePrograms == null))
                {
                    return;
                }

                // A difference in program count alone is enough to flag a mismatch, even if the
                // later steps change nothing.
                if (sourceProduct.AvailablePrograms.Count != targetProduct.AvailablePrograms.Count)
                {
                    showProgramMisMatchMessage = true;
                }
                
                // Source and target are the left and right products, so passing the check above
                // means both are non-null here. The limit is the smaller of the two maximums.
                int maxPrograms = Math.Min(rightProduct.MaximumPrograms, leftProduct.MaximumPrograms);
                // Removes source programs from the end of its list until the count reaches the
                // limit. With five source programs and a limit of four, i starts at 5, the program
                // at position 4 is removed, and the loop ends with i equal to 4.
                for (int i = sourceProduct.AvailablePrograms.Count; i > maxPrograms;)
                {
                    Program program = sourceProduct.AvailablePrograms[--i];
                    if (program == null)
                    {
                        CyveZo.Fuse3.Logging.CyveZoLogger.Instance.Log("SynchronizeBinauralSessionPrograms source program in while loop is null",CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                    }
                    RemoveProgram(sourceProduct.EarSide, program.ProgramIndex);
                }

                // Program count and indices are aligned first, then accessory programs, then the
                // ear-to-ear classifiers. The environment and directionality steps below work on
                // programs that already exist on both sides.
                bool programMismatch = await SynchronizeAvailablePrograms(sourceProduct, targetProduct);
                if (programMismatch)
                {
                    showProgramMisMatchMessage = true;
                }

                bool accProgramMismatch = await SynchronizeAccessoryPrograms(sourceProduct, targetProduct);
                if (accProgramMismatch)
                {
                    showProgramMisMatchMessage = true;
                }

                // Sync up Ear to Ear classifiers
                await EarToEarHandler.SynchronizeClassifiers(addedSide);

                if (this.Session.IsMonauralToBinaural)
                {
                    // Sync up Program Environments and Directionality on both sides
                    await SynchronizeProgramEnvironments(sourceProduct, targetProduct);
                    // The MaRIE directionality defaults are applied only when the
                    // monaural-to-binaural change carries the MasterApplied state.
                    if (state == ProgramMismatchStates.MasterApplied)
                    {
                        this.SetDefaultDirectionalityForMaRIE(sourceProduct, targetProduct);
                    }
                }
                else
                {
                    // Outside a monaural-to-binaural change, directionality is set on the side
                    // opposite the added one.
                    await EarToEarHandler.SetOtherSideDirectionality(addedSide.ReturnOppositeSide());
                }

                // Sync program names on both sides
                this.InitializeProgramDisplayNames(targetProduct.EarSide);
            }

            ProgramMismatchState programMismatchState = new ProgramMismatchState() { State = state, ShowMessage = showProgramMisMatchMessage };
            Session.ProgramMismatchState = programMismatchState;

            EventHandler.RaiseAdjustedBinauralWLPrograms(this, new CyveZo.Fuse3.Shared.Common.EventArgs<ProgramMismatchState>(programMismatchState));

            // Synchronize Current Program Index on both sides
            this.SynchronizeCurrentProgramIndex(addedSide);
        }

        /// <summary>
        /// If the two sides' current program indices differ, or either one is not 1, both ears are
        /// set to program 1. With indices 1 and 1 nothing changes; with 2 and 2, or 1 and 3, both
        /// become 1.
        /// </summary>
        private void SynchronizeCurrentProgramIndex(EarSide addedSide)
        {
            if (this.Session.IsBinaural)
            {
                int rightCurrentProgram = this.GetCurrentProgramIndex(EarSide.Left);
                int leftCurrentProgram = this.GetCurrentProgramIndex(EarSide.Right);
                if ((rightCurrentProgram != leftCurrentProgram) || (rightCurrentProgram != 1))
                {
                    //LastProgram used will always be 1
                    this.SetCurrentProgramIndex(EarSide.Both, 1);
                }
            }
        }

        /// <summary>
        /// Sync up Program Environments and Directionality on both sides.
        /// </summary>
        /// <param name="sourceProduct"></param>
        /// <param name="targetProduct"></param>
        /// <returns></returns>
        private async Task SynchronizeProgramEnvironments(ActiveProduct sourceProduct, ActiveProduct targetProduct)
        {
            foreach (var srcPrg in sourceProduct.AllPrograms)
            {
                Program sourceProgram = (Program)srcPrg;
                Program targetProgram = targetProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == sourceProgram.ProgramIndex) as Program;

                if ((targetProgram != null) && (sourceProgram.EnvironmentId != targetProgram.EnvironmentId))
                {
                    // If the hearing instrument supports the environment of the source product, set the same environment for
                    // the target product. If the product doesn't support the environment of the source product, it will remain 
                    // with the original environment, which should be OK, because only aid directaudio and custom environments 
                    // can incapacitate a program.
                    DomainEnvironment environment = targetProduct.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == sourceProgram.EnvironmentId);

                    if (environment != null)
                    {
                        await this.SetProgramEnvironment(targetProgram.Side, targetProgram.ProgramIndex, environment.EnvironmentID);
                    }
                }
            }
        }

        /// <summary>
        /// Synchronizes the available programs.
        /// </summary>
        /// <param name="sourceProduct">The source product.</param>
        /// <param name="targetProduct">The target product.</param>
        /// <returns>bool</returns>
        internal async Task<bool> SynchronizeAvailablePrograms(ActiveProduct sourceProduct, ActiveProduct targetProduct)
        {
            if(sourceProduct == null || targetProduct == null)
            {
                return false;
            }
            bool ret = false;
            List<Program> uniqueProgram = GetAdditionalPrograms(sourceProduct.AvailablePrograms, targetProduct.AvailablePrograms);
            if (uniqueProgram != null && uniqueProgram.Any())
            {
                ret = true;
            }
            uniqueProgram?.ForEach(p => RemoveProgram(targetProduct.EarSide, p.ProgramIndex));

            uniqueProgram = GetAdditionalPrograms(targetProduct.AvailablePrograms, sourceProduct.AvailablePrograms);
            await uniqueProgram.ForEachAsync(async p =>
            {
                // The capacity check runs for each program and skips it once the target holds
                // MaximumPrograms, so later candidates are dropped as well.
                if (targetProduct.AvailablePrograms.Count == targetProduct.MaximumPrograms)
                {
                    return;
                }
                DomainEnvironment domianEnv = FindEnvironment(targetProduct, p.EnvironmentId);
                // A program whose environment the target product cannot match is not created and
                // does not count toward the mismatch result.
                if (domianEnv != null)
                {
                    ret = true;
                    Program createdProgram = await CreateAndSetUpProgram(targetProduct, p.ProgramIndex, domianEnv);
                    await FeaturesHandler.ResetInitFreeSharedValue(createdProgram.Side);
                    await PerformInitialFitOnProgram(createdProgram, targetProduct.FittingRule, true);
                }
            });

            return ret;
        }
        #endregion //Method to synchronize programs for Binaural session

    }
}
