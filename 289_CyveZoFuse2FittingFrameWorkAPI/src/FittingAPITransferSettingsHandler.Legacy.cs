using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.HostData.FittingDataSerialization;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.ThirdParty.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Fuse3.Configuration.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// This class handles everything related to transferring the settings from one session to the current session.
    /// </summary>
    internal partial class FittingAPITransferSettingsHandler : FittingAPIBase, IFittingAPITransferSettingsHandler
    {
        #region Private Methods

        /// <summary>
        /// Adjust Speech in noise features for transfer if needed based on the non-FL program's Dir/Adapt directionality settings.
        /// This is required only if user is transferring from Easy Transfer (all programs DNR).
        /// </summary>
        private void SetHearInNoiseForOneSideIfNeeded()
        {
            // no need to check speech in noise for single right/left sessions.
            if (this.Session.IsBinaural == false)
            {
                return;
            }

            ActiveProduct leftActiveProduct = _SessionHandler.LeftActiveProduct as ActiveProduct;
            ActiveProduct rightActiveProduct = _SessionHandler.RightActiveProduct as ActiveProduct;

            // Entries with ProgramIndex 0 are skipped, so only the remaining programs are compared
            // between ears.
            foreach (Program rightProgram in rightActiveProduct.AllPrograms)
            {
                if (rightProgram != null && rightProgram.ProgramIndex > 0)
                {
                    // Programs are paired by ProgramIndex rather than by list position, since the
                    // two ears' lists may differ in order or length.
                    Program leftProgram = leftActiveProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == rightProgram.ProgramIndex) as Program;

                    if (leftProgram != null)
                    {
                        // Only one ear is is F+L environment
                        if ((leftProgram.EnvironmentId == 15) ^ (rightProgram.EnvironmentId == 15))
                        {
                            // Non F+L program.
                            Program nonFocusProgram = leftProgram.EnvironmentId == 15 ? rightProgram : leftProgram;

                            // Hide all directionalities if needed
                            SpeechInNoiseHandler.HideDirectionalitiesInProgram(nonFocusProgram);
                        }
                    }
                }
            }
        }

        private async Task SetNonDNRtoDNRTransfer()
        {
            ActiveProduct leftActiveProduct = _SessionHandler.LeftActiveProduct as ActiveProduct;
            ActiveProduct rightActiveProduct = _SessionHandler.RightActiveProduct as ActiveProduct;

            foreach (Program rightProgram in rightActiveProduct.AllPrograms)
            {
                // Only right-ear programs with environment 15 are considered. The matching left
                // program is found by index, and the right ear decides.
                if (rightProgram.EnvironmentId == 15)
                {
                    if (rightProgram != null && rightProgram.ProgramIndex > 0)
                    {
                        Program leftProgram = leftActiveProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == rightProgram.ProgramIndex) as Program;

                        if (leftProgram != null)
                        {
                            // With a null handler, the await receives a null Task and throws a
                            // NullReferenceException rather than skipping.
                            await SpeechInNoiseHandler?.SetDefaultDirectionalityForSpeechInNoise(rightProgram, leftProgram, true);
                        }
                    }
                }
            }
        }

        private async Task SetDNRtoNonDNRTransfer()
        {
            // Both ears are started together and awaited as a pair, so one ear does not wait for
            // the other.
            var discardRampingTasks = new List<Task>(2)
            {
                SpeechInNoiseHandler?.SetDNRtoNonDNRTransfer(EarSide.Left),
                SpeechInNoiseHandler?.SetDNRtoNonDNRTransfer(EarSide.Right)
            };

            // ConfigureAwait(false) means nothing after this await may rely on the captured
            // context.
            await Task.WhenAll(discardRampingTasks).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Works out and sets the required correct Acc settings on the Session AP based on if they are Not Supported on next to MSL & Up
        /// </summary>
        private Task SetAccelerometerOptionsBasedOnPreference(EarSide side)
        {
            // The tap-control preference matters only when the destination product supports the
            // accelerometer and the source session product does not. In every other case the
            // source options are copied.
            bool accTapControlSetting = _PreferenceService.GetValue<bool>("EnableTapControl");

            if (side.ContainsSide(EarSide.Left))
            {
                if (_TempLeftActiveProduct != null &&
                    _TempLeftActiveProduct.ProductStore.IsAccelerometerSupported &&
                    _TempLeftSessionActiveProduct != null &&
                    !_TempLeftSessionActiveProduct.ProductStore.IsAccelerometerSupported)
                {
                    if (accTapControlSetting)
                    {
                        // Set all accs supported
                        _TempLeftActiveProduct.AccelerometerOptions = AccelerometerOptions.SupportsDoubleTap |
                                                                      AccelerometerOptions.SupportsLeft |
                                                                      AccelerometerOptions.SupportsRight |
                                                                      AccelerometerOptions.SupportsTap;
                    }
                    else
                    {
                        _TempLeftActiveProduct.AccelerometerOptions = AccelerometerOptions.None;
                    }
                }
                else if (_TempLeftActiveProduct != null)
                {
                    // A missing source product yields None rather than keeping the destination's
                    // current options.
                    _TempLeftActiveProduct.AccelerometerOptions = _TempLeftSessionActiveProduct?.AccelerometerOptions ?? AccelerometerOptions.None;
                }
            }
 
            if (side.ContainsSide(EarSide.Right))
            {
                if (_TempRightActiveProduct != null &&
                    _TempRightActiveProduct.ProductStore.IsAccelerometerSupported &&
                    _TempRightSessionActiveProduct != null &&
                    !_TempRightSessionActiveProduct.ProductStore.IsAccelerometerSupported)
                {
                    if (accTapControlSetting)
                    {
                        // Set all accs supported
                        _TempRightActiveProduct.AccelerometerOptions = AccelerometerOptions.SupportsDoubleTap |
                                                                       AccelerometerOptions.SupportsLeft |
                                                                       AccelerometerOptions.SupportsRight |
                                                                       AccelerometerOptions.SupportsTap;

                    }
                    else
                    {
                        _TempRightActiveProduct.AccelerometerOptions = AccelerometerOptions.None;
                    }
                }
                else if (_TempRightActiveProduct != null)
                {
                    _TempRightActiveProduct.AccelerometerOptions = _TempRightSessionActiveProduct?.AccelerometerOptions ?? AccelerometerOptions.None;
                }
            }

            // The work is synchronous, and the Task return only fits the async callers.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Synchronize the beast mode with the alternate environment
        /// </summary>
        /// <param name="side"></param>
        private async Task SynchronizeBeastModeAlternative(EarSide side)
        {
            var ap = side == EarSide.Left ? this.Session.LeftActiveProduct as ActiveProduct :
                     side == EarSide.Right ? this.Session.RightActiveProduct as ActiveProduct :
                     null;

            if (ap == null)
            {
                return;
            }

            for (int i = 0; i < ap.AvailablePrograms.Count; i++)
            {
                var program = ap.AvailablePrograms[i];

                if (program?.EnvironmentId == 15)
                {
                    // Get Alternate Env ItsEnvironmentId.
                    string alternateEnvID = ConfigMan.Instance.GetAlternateEnvironmentID((short)15);
                    DomainEnvironment environment = GetEnvironment(ap, alternateEnvID);

                    if (environment != null)
                    {
                        // Every program with environment 15 is switched to the alternate
                        // environment. Programs whose alternate cannot be resolved keep
                        // environment 15.
                        await ProgramsHandler.SetProgramEnvironment(side, program.ProgramIndex, environment.EnvironmentID, false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the Legacy custom targets into the legacy preference.
        /// This is needed for when legacy custom target transfer is needed,
        /// this function ensures the legacy offsets being transfered are accurate
        /// per the current FW legacy extraction code base.
        /// </summary>
        private async Task AddLegacyCustomRuleAsync(RulePrefValue rulePreference)
        {
            Preference defaultRulePref = _PreferenceService.GetPreference("TargetRule");

            if (defaultRulePref != null)
            {
                // Validation runs only when the TargetRule preference exists. Otherwise the legacy
                // custom rule is not registered.
                await ValidateRuleIntegrityAsync(defaultRulePref, rulePreference).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks to ensure the Rule for transfer is in list of available preferences,
        /// if the Rule is not in the list, it will add the rule to the list.
        /// </summary>
        /// <param name="defaultRulePref"></param>
        /// <param name="rulePreference"></param>
        private async Task ValidateRuleIntegrityAsync(Preference defaultRulePref, RulePrefValue rulePreference)
        {
            PreferenceValue currentRule = null;
            string currentRuleId = rulePreference.Id;

            foreach (var rule in defaultRulePref.Values)
            {
                if (currentRuleId == rule.Id)
                {
                    currentRule = rule;
                    break;
                }
            }

            // The rule is added only when its ID is missing, and the offsets come from the
            // handler's current target rule rather than from rulePreference.
            if (currentRule == null)
            {
                await FittingRuleHandler.UpdateCustomFittingRuleAsync(currentRuleId,
                                                               FittingRuleHandler.TargetRule.Offsets,
                                                               FittingRuleHandler.TargetRule.GetBaseTypeEnum()).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Updating the accessories if need.
        /// </summary>
        private async Task SynchronizeAccessories()
        {
            // The status must be set before it is read on the next line, since it decides between
            // copying session accessories and keeping transferred ones.
            SetTransferAccessoriesStatus();

            if (AccessoriesHandler.SessionAccessoriesStatus != AccessoriesStatus.TransferFromSession)
            {
                SetSessionAccessories();
                // ConfigureAwait(true) keeps the continuation on the captured context for the
                // observation-mode checks that follow.
                await UpdateAccessoriesAfterTransfer().ConfigureAwait(true);
            }

            // The mismatch is checked only in observation mode.
            bool hasReadSessionMismatch = _SessionHandler.Mode == FittingMode.Observation && this.IsReadSessionMismatch();

            if (AccessoriesHandler.SessionAccessoriesStatus == AccessoriesStatus.TransferFromSession && hasReadSessionMismatch)
            {
                this.UnpairAccesssoriesIfSimultingMimatched();
            }
        }

        /// <summary>
        /// For each accessory UnPair if not JSp.
        /// </summary>
        private void UnpairAccesssoriesIfSimultingMimatched()
        {
            // A new collection wraps the handler's accessories, and it is assigned back to the
            // session once the non-streamer items are unpaired.
            var accessories = new FuseAccessoriesCollection(AccessoriesHandler.Accessories);
            accessories.ToList().ForEach(delegate (FuseAccessory acc)
            {
                if (!AccessoriesHandler.IsLegacyStreamerAccessory(acc.Type))
                {
                    acc.UnPair();
                }
            });

            Session.Accessories = accessories;
        }

        /// <summary>
        /// If the session is in read mode and the session patient is not the app patient 
        /// we should show an message informing the user that the session transfer 
        /// can not be completed without saving it first. Returns true when this is the situation.
        /// </summary>
        private bool IsReadSessionMismatch()
        {
            var isReadSessionMismatch = false;
            if (_SessionHandler.IsBinaural)
            {
                // In a binaural session a mismatch on either ear counts.
                isReadSessionMismatch = _SessionHandler.GetInstrumentConnectionStatus(EarSide.Right).HasFlag(InstrumentConnectionStatus.ReadSessionMismatch) ||
                                _SessionHandler.GetInstrumentConnectionStatus(EarSide.Left).HasFlag(InstrumentConnectionStatus.ReadSessionMismatch);
            }
            else
            {
                // A monaural session checks only the side of its active product.
                isReadSessionMismatch = _SessionHandler.GetInstrumentConnectionStatus(_SessionHandler.GetActiveProductSide()).HasFlag(InstrumentConnectionStatus.ReadSessionMismatch);
            }

            return isReadSessionMismatch;
        }

        /// <summary>
        /// Get all notes from session to report and add them in session.
        /// </summary>
        private void LegacyDataToSession()
        {
            // Legacy data is fetched lazily. Fetching it also applies the experience level as a
            // side effect.
            if (_LegacyFittingData == null)
            {
                _LegacyFittingData = GetLegacyFittingData();
            }

            if (_LegacyFittingData != null)
            {
                TransferLegacy.AddSessionNotes(_LegacyFittingData, this.Session);
            }
        }

        /// <summary>
        /// Sets the transfer accessories status
        /// </summary>
        private void SetTransferAccessoriesStatus()
        {
            ActiveProduct sessionApWithAcc = null;
            // The right source product is preferred. The left one is used only when the right one
            // is missing or has no accessories.
            if (_TempRightSessionActiveProduct != null && (_TempRightSessionActiveProduct as ActiveProduct).Accessories != null)
            {
                sessionApWithAcc = _TempRightSessionActiveProduct as ActiveProduct;
            }
            else if (_TempLeftSessionActiveProduct != null && (_TempLeftSessionActiveProduct as ActiveProduct).Accessories != null)
            {
                sessionApWithAcc = _TempLeftSessionActiveProduct as ActiveProduct;
            }

            // The status is only ever raised to TransferFromSession here and never lowered, so an
            // earlier value stays when no accessory qualifies.
            if (sessionApWithAcc != null && _SessionHandler.Accessories.Any(a => a.IsPaired && a.IsValid && AccessoryCanBeTransfered(a)))
            {
                AccessoriesHandler.SessionAccessoriesStatus = AccessoriesStatus.TransferFromSession;
            }
        }

        private bool AccessoryCanBeTransfered(FuseAccessory accessory)
        {
            // Only the five listed accessory types can be transferred. A null accessory counts as
            // not transferable.
            return accessory != null && (
                accessory.Type == FuseAccessoryType.RemoteControlCircular ||
                accessory.Type == FuseAccessoryType.StreamerPlus ||
                accessory.Type == FuseAccessoryType.StreamerPro ||
                accessory.Type == FuseAccessoryType.ExternalControlUSBPC ||
                accessory.Type == FuseAccessoryType.ExternalControlUSBMac);
        }

        /// <summary>
        /// Synchronize Manual control events between the session and transferred session.
        /// If the session does not contain information about manual control events, then the 
        /// current programs and accessories configuration will be used to evaluate if 
        /// manual control events should be supported in the session.
        /// </summary>
        private void SynchronizeManualControlEvents()
        {
            // A null device manager service gives null main programs, which are passed on as they
            // are.
            IDevicePrograms devicePrograms = DeviceManager.Get<IDevicePrograms>();

            IProgramWrapper currentLeftMainProgram = devicePrograms?.GetMainProgram(EarSide.Left);
            IProgramWrapper currentRightMainProgram = devicePrograms?.GetMainProgram(EarSide.Right);

            TransferManualControls.SetManualControlEvents(_TempLeftSessionActiveProduct as ActiveProduct,
                                                          _TempRightSessionActiveProduct as ActiveProduct,
                                                          currentLeftMainProgram,
                                                          currentRightMainProgram,
                                                          FeaturesHandler);
        }

        private void SetExperienceLevel(FittingData fittingData)
        {
            if (fittingData == null || fittingData.Questions == null || this.Session == null || this.Session.Patient == null)
            {
                return;
            }

            var questions = fittingData.Questions;
            var patient = this.Session.Patient as Patient;

            foreach (var question in questions.Question)
            {
                // Each matching question is applied in turn, so the last valid ExperienceLevel
                // answer wins.
                if (question != null && question.ID == "ExperienceLevel" && !string.IsNullOrEmpty(question.Value))
                {
                    var experionceLevelPreferenceGroup = _PreferenceService.GetPreference("ExperienceLevel");

                    if (experionceLevelPreferenceGroup != null && experionceLevelPreferenceGroup.Values != null)
                    {
                        var preferenceValue = experionceLevelPreferenceGroup.Values.Find(pv => pv.Id == question.Value);

                        // The answer must be both listed in the preference values and a valid
                        // ExperienceLevels name. Otherwise the patient keeps the current level.
                        if (preferenceValue != null && Enum.TryParse(preferenceValue.Id, out ExperienceLevels experienceLevel))
                        {
                            patient.ExperienceLevel = experienceLevel;
                        }
                    }
                }
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Reset all member variables and clear temporary session active products.
        /// </summary>
        public override async Task Reset()
        {
            // Locals are cleared before the base reset, so the base reset never sees temp products
            // from the previous transfer.
            await ResetLocalsAsync().ConfigureAwait(false);
            await base.Reset().ConfigureAwait(false);
        }

        #region Private Methods

        /// <summary>
        /// Get legacy target rule preference.
        /// This method will call FittingRuleHandler.GetTargetRule() to get the right rule support
        /// </summary>
        /// <returns>Target rule preference</returns>
        private RulePrefValue GetLegacyTargetRule()
        {
            short fittingRuleID = 0;
            CurveCollection fittingRuleOffsetCurve = null;

            // The rule ID and offset curve are filled in through the ref parameters and are used
            // below both for lookup and for the fallback conversion.
            FittingRuleTypes fittingRuleType = TransferLegacy.GetFittingRule(_LegacyFittingData, this.Session, ref fittingRuleID, ref fittingRuleOffsetCurve);

            //CR408244 - Get target rule for supported rule else fallback to most similar Rule using the Enum type as the ID is changed in SS3
            RulePrefValue resultRule = FittingRuleHandler.GetAllFittingRules().FirstOrDefault(r => r.Id == fittingRuleID.ToString());

            if (resultRule == null)
            {
                // The pediatrics preference bypasses the Cochlea and Bilinear remapping below and
                // always converts offsets and resolves by the legacy rule type.
                bool isFslConfig = _PreferenceService?.GetValue<bool>("FittingRulesPediatricsJallerix") == true;

                if (isFslConfig == false)
                {
                    switch (fittingRuleType)
                    {
                        case FittingRuleTypes.Cochlea:
                            // The curve is cast to its Collection base only to read Count. An
                            // empty or missing curve means there are no custom offsets, so the
                            // plain built-in VCUB rule is looked up by its enum value instead.
                            if (fittingRuleOffsetCurve != null && ((Collection<IDomainCurve>)fittingRuleOffsetCurve).Count > 0)
                            {
                                TransferGainsTargets.ConvertCustomTargetOffsets(GainHandler, ref fittingRuleOffsetCurve);
                                // The rule type is swapped before GetTargetRule, so the converted
                                // offsets are attached to VCUB rather than to the legacy type.
                                fittingRuleType = FittingRuleTypes.VCUB;
                                resultRule = FittingRuleHandler.GetTargetRule(fittingRuleType, fittingRuleID, fittingRuleOffsetCurve);
                            }
                            else
                            {
                                // This lookup uses the same string form of the numeric enum value
                                // as the first lookup, so a missing VCUB entry returns null to the
                                // caller.
                                resultRule = FittingRuleHandler.GetAllFittingRules().FirstOrDefault(r => r.Id == ((int)FittingRuleTypes.VCUB).ToString());
                            }
                            break;

                        case FittingRuleTypes.Bilinear:
                            if (fittingRuleOffsetCurve != null && ((Collection<IDomainCurve>)fittingRuleOffsetCurve).Count > 0)
                            {
                                TransferGainsTargets.ConvertCustomTargetOffsets(GainHandler, ref fittingRuleOffsetCurve);
                                // This mirrors the Cochlea case, with Bilinear mapped onto VCUA.
                                fittingRuleType = FittingRuleTypes.VCUA;
                                resultRule = FittingRuleHandler.GetTargetRule(fittingRuleType, fittingRuleID, fittingRuleOffsetCurve);
                            }
                            else
                            {
                                resultRule = FittingRuleHandler.GetAllFittingRules().FirstOrDefault(r => r.Id == ((int)FittingRuleTypes.VCUA).ToString());
                            }
                            break;

                        default:
                            // Convert the laterality base offsets to the individual offsets
                            TransferGainsTargets.ConvertCustomTargetOffsets(GainHandler, ref fittingRuleOffsetCurve);
                            resultRule = FittingRuleHandler.GetTargetRule(fittingRuleType, fittingRuleID, fittingRuleOffsetCurve);
                            break;
                    }
                }
                else
                {
                    // Convert the laterality base offsets to the individual offsets
                    TransferGainsTargets.ConvertCustomTargetOffsets(GainHandler, ref fittingRuleOffsetCurve);
                    resultRule = FittingRuleHandler.GetTargetRule(fittingRuleType, fittingRuleID, fittingRuleOffsetCurve);
                }
            }

            // The result may be null when neither the ID lookup nor the fallback finds a rule, so
            // callers must handle that case.
            return resultRule;
        }

        /// <summary>
        /// Transfer patient age in months from patient birth date of current session to transferred session
        /// This value is needed by 5.2 and earlier hifus to populate certain gain calculator data so the calculator
        /// will render properly.
        /// </summary>
        private void TransferAgeInMonth()
        {
            Patient sessionPatient = this.Session.Patient as Patient;

            // A non-Patient session patient is skipped silently.
            sessionPatient?.SetAgeInMonthsFromBirthdate();
        }

        /// <summary>
        /// Transfer from Legacy to current session to know whether user wants binaural or monaural session before running fitting rules.
        /// </summary>
        private void TransferBinauralCorrection()
        {
            if (_LegacyFittingData == null || this.Session == null)
            {
                return;
            }

            // bc = 1 for Monaural and bc = 2 for Binaural.
            if (_LegacyFittingData.Others?.BinauralCorrection == 1)
            {
                this.Session.SetAidQuantity(AidQuantities.Unilateral);
            }
            else
            {
                this.Session.SetAidQuantity(AidQuantities.Bilateral);
            }
        }

        /// <summary>
        /// Transfers the RECD data from the passed in data
        /// </summary>
        private void TransferRealEarMeasurementData()
        {
            this.TransferRECDREUGData(_LegacyFittingData?.Others?.MeasurementData?.RECDs, RemDataType.RECD);
            this.TransferRECDREUGData(_LegacyFittingData?.Others?.MeasurementData?.REUGs, RemDataType.REUG);
        }

        /// <summary>
        /// Transfers RECD or REUG data into the session from the legacy data
        /// </summary>
        private void TransferRECDREUGData(ObservableCollection<RECDREUG> recdReugData, RemDataType dataType)
        {
            // The -1 value is treated as "no type", so nothing is transferred for it.
            if (recdReugData == null || dataType == (RemDataType)(-1))
            {
                return;
            }

            foreach (var item in recdReugData)
            {
                RealEarMeasurementData recdReug = null;

                if (dataType == RemDataType.RECD)
                {
                    // Any ear side other than Right, including Both, is written into the left
                    // entry.
                    recdReug = item.EarSide == EarSide.Right ? this.Session.RECDRight : this.Session.RECDLeft;
                }
                else
                {
                    recdReug = item.EarSide == EarSide.Right ? this.Session.REUGRight : this.Session.REUGLeft;
                }

                if (recdReug != null)
                {
                    DateTime creationDate = DateTime.MinValue;

                    if (!string.IsNullOrEmpty(item.CreationDate) &&
                        DateTime.TryParse(item.CreationDate, _EnglishCultureInfo, DateTimeStyles.None, out creationDate))
                    {
                        // A parsed date replaces the session entry only when it is newer than the
                        // stored one, so when one ear appears more than once, the latest dated
                        // item wins whatever its order in the list. An unparsable or empty date
                        // skips the item entirely.
                        if (creationDate > recdReug.CreationDate || creationDate == DateTime.MinValue)
                        {
                            // Only the date part is kept, so two measurements from the same day
                            // compare as equal on a later transfer and the second one is not
                            // taken.
                            recdReug.CreationDate = creationDate.Date;
                            // Enum.Parse throws on a transducer string that does not name an
                            // Acoustic_Transform_Procedures member, and the throw happens after
                            // the date has already been written, leaving the entry partly updated.
                            recdReug.Transducer = (Acoustic_Transform_Procedures)Enum.Parse(typeof(Acoustic_Transform_Procedures), item.Transducer);
                            recdReug.UsingMeasured = item.UsingMeasured;

                            if (item.MeasuredCurve != null)
                            {
                                // A fresh curve is built from the legacy frequency/dB pairs,
                                // replacing any earlier measured curve rather than merging into
                                // it. Frequencies are narrowed to short.
                                DomainCurve measuredCurve = new DomainCurve((dataType == RemDataType.RECD ? CurveType.RECD : CurveType.REUG));

                                foreach (var pair in item.MeasuredCurve)
                                {
                                    IPoint point = new DomainPoint((short)pair.Frequency, pair.Db);
                                    measuredCurve.CurvePoints.Add(point);
                                }

                                recdReug.Measured = measuredCurve;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Transfers audiogram measurments from the legacy data
        /// </summary>
        private void TransferAudiogramMeasurements()
        {
            var measurement = _LegacyFittingData?.Others?.MeasurementData?.AudiogramMeasurement;

            if (measurement != null)
            {
                // The method starts as -1 so that a failed parse leaves the session value
                // untouched and the PTA branch below is not taken.
                var method = (MeasurementMethod)(-1);
                if (Enum.TryParse(measurement.MeasurementMethod, out method))
                {
                    this.Session.AudiogramMeasurementMethod = method;
                }

                // For PTA the measured-in and transducer values are cleared to -1 on purpose, even
                // if the legacy data carries them.
                if (method == MeasurementMethod.PureToneAudiometry)
                {
                    this.Session.AudiogramMeasuredIn = (AudiometricMeasurement)(-1);
                    this.Session.AudiogramTransducer = (Transducer)(-1);
                }
                else
                {
                    // These start at -1 for the same reason: a string that does not parse leaves
                    // the session value as it was.
                    var measuredIn = (AudiometricMeasurement)(-1);
                    if (Enum.TryParse(measurement.MeasuredIn, out measuredIn))
                    {
                        this.Session.AudiogramMeasuredIn = measuredIn;
                    }

                    var transducer = (Transducer)(-1);
                    if (Enum.TryParse(measurement.Transducer, out transducer))
                    {
                        this.Session.AudiogramTransducer = transducer;
                    }
                }
            }
        }

        /// <summary>
        /// Reset all variabled used for transfer session.
        /// </summary>
        private async Task ResetLocalsAsync()
        {
            // Clear temporary sessions.
            await ClearLocalTempProductsAsync(EarSide.Both).ConfigureAwait(false);

            // All transfer flags return to their neutral values so the next transfer starts clean.
            // _IsLegacyTransfer and _LegacyE2EAvailableButOff are not cleared here.
            TransferManualControls.Clear();
            _NeedToTurnE2EOff = false;
            _DstDirectionalityRestrictions = false;
            _SrcDirectionalityRestrictions = false;
            _IsCrosToNonCrosTransfer = false;
            _CrosTransferSettingsType = CrosTransferSettingsType.Unknown;
            _OriginalSessionTxSide = EarSide.None;
            _NewForcedCrosTxSide = EarSide.None;
        }

        /// <summary>
        /// Initializes the temp session active products from legacy or session data as appropriate
        /// </summary>
        /// <param name="rightId">the right side product id</param>
        /// <param name="leftId">the left side product id</param>
        private void InitializeTempSessionActiveProducts(string rightId, string leftId)
        {
            _TempRightSessionActiveProduct = null;
            _TempLeftSessionActiveProduct = null;
            _LegacyFittingData = null;
            _LegacyE2EAvailableButOff = false; // CR202401: WC11 CT312

            // All temp and legacy fields were cleared first, so a run without legacy data cannot
            // pick up products from a previous transfer.
            if (HostHandler?.HasLegacyFittingData ?? false)
            {
                _LegacyFittingData = GetLegacyFittingData();

                //CR202401: WC11 CT312 - Check for Legacy E2E availability.
                _LegacyE2EAvailableButOff = IsLegacyE2EAvailableButOff();

                if (_LegacyFittingData != null)
                {
                    // "id" parameter used by HandsetDLL is a FuseProductIdentifier.NormalisedIdAsString
                    // While the Fuse development harness is defined with a FuseProductIdentifier.NormalisedId
                    // which is only the algo package. So we need to handlethe two scenarios
                    var legacyIdentifier = new FuseProductIdentifier(rightId ?? leftId, islegacy: true);
                    var algoPackage = legacyIdentifier.AlgoPackage;

                    IActiveProduct rightActiveProduct = GetLegacyActiveProductFromAPE(EarSide.Right, algoPackage);
                    IActiveProduct leftActiveProduct = GetLegacyActiveProductFromAPE(EarSide.Left, algoPackage);

                    if (rightActiveProduct != null)
                    {
                        _TempRightSessionActiveProduct = rightActiveProduct;
                    }

                    if (leftActiveProduct != null)
                    {
                        _TempLeftSessionActiveProduct = leftActiveProduct;
                    }
                }

                // This guard is reached even when legacy data is null and no product was found.
                // The TargetPercentageValue read below relies on both products having been created
                // from non-null legacy data.
                if (_TempRightSessionActiveProduct != null || _TempLeftSessionActiveProduct != null)
                {
                    _IsLegacyTransfer = true;

                    this.Session.TargetPercentageValue = _LegacyFittingData.Others.TargetPercentageValue;

                    LegacyDataToSession();
                }
            }

            // We should set soft switching names for legacy products accordingly.
            if (_IsLegacyTransfer)
            {
                // Soft switching names are set here only when E2E is not switched off and both
                // products support synchronized autosteering.
                if (!IsLegacyWithE2ESetOff() && EarToEarHandler.IsFeatureAvailableOnProducts(_TempRightSessionActiveProduct as ActiveProduct, _TempLeftSessionActiveProduct as ActiveProduct, "E2E.SynchronizedAutosteering"))
                {
                    TransferEarToEar.SetTempSoftSwitchingNames(EarToEarHandler, _TempRightSessionActiveProduct as ActiveProduct, _TempLeftSessionActiveProduct as ActiveProduct, _NeedToTurnE2EOff, true);
                }
            }
            else
            {
                // A non-legacy transfer uses the current session products themselves as the
                // source.
                _TempRightSessionActiveProduct = this.Session.RightActiveProduct;
                _TempLeftSessionActiveProduct = this.Session.LeftActiveProduct;

                TransferEarToEar.SetSoftSwitchingNames(EarToEarHandler, _TempRightSessionActiveProduct as ActiveProduct, _TempLeftSessionActiveProduct as ActiveProduct, _NeedToTurnE2EOff);
            }
        }

        /// <summary>
        /// CR202401: WC11 CT312
        /// Legacy data returns Enable False so there is no way to know if legacy E2E is available but switched off.
        /// This method returns the info if legacy E2E was available but was switched off.
        /// </summary>
        private bool IsLegacyE2EAvailableButOff()
        {
            var legacyFittingData = _LegacyFittingData;
            if (legacyFittingData == null)
            {
                return false;
            }

            // This returns false when no legacy data has been loaded yet, so the call order in
            // InitializeTempSessionActiveProducts matters.
            return TransferLegacy.IsLegacyE2EAvailableButOff(legacyFittingData, this.Session);
        }

        /// <summary>
        /// Extracts the legacy session data from the fitting session
        /// </summary>
        private FittingData GetLegacyFittingData()
        {
            FittingDataFactory factory = this.Session.FittingDataFactory as FittingDataFactory;
            // The patient's experience level is set each time legacy data is fetched, even when
            // the caller wants only the data.
            SetExperienceLevel(factory?.FittingData);
            return factory?.FittingData;
        }

        /// <summary>
        /// CR209665: the ParMACi software requires the MFIV2 flag to be enabled on next-to-MSL devices
        /// </summary>
        /// <param name="side"></param>
        private void SetMFIV2EnabledOnDevice(EarSide side)
        {
            var product = this.Session.GetActiveProduct(side)?.ProductStore as Product;

            //Ensure the store is MFI2 enabled and this feature is applicable for next to msl version (see CR209665)
            if (product?.IsMFI2Supported == true)
            {
                // Only the Core, Premium and MainstreamLow price points get the flag, and all
                // others are left unchanged.
                var isNextToMSLOrHigher = product.PricePoint == PricePoint.Core ||
                    product.PricePoint == PricePoint.Top ||
                    product.PricePoint == PricePoint.MainstreamLow;

                if (isNextToMSLOrHigher)
                {
                    // A missing main program or property is skipped without error.
                    DevicePrograms.GetMainProgram(side)?.GetProperty("Os.IsMFIV2Enabled")?.Set(true);
                }
            }
        }
        #endregion Private Methods
    }
}
