/*
 * Turns per-side usage logs (IADL) into numbered observations collected in a caller-supplied
 * dictionary keyed by observation id. Calculate stores that dictionary, runs the monaural tests
 * for the left log and then the right log, and then runs the binaural comparison, which needs the
 * session's active product for both sides. Each monaural test reads usage totals, day counts or
 * preset/environment histograms from a log, compares them with a fixed threshold and, when the
 * threshold is crossed, adds an entry through AddObservationToList. That method merges a repeated
 * id into the existing entry by changing its side id. A test that throws is logged and adds
 * nothing, while the other tests still run.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Domain
{
    public class ObservationCalculator
    {
        #region private variables

        /// <summary>
        /// Used to look up the active product for each side; set once in the constructor.
        /// </summary>
        private ISession _Session;
        /// <summary>
        /// The caller's dictionary, set by Calculate and filled in place. AddObservationToList
        /// needs it set, so AddMonauralObservations and AddBinauralObservations rely on Calculate
        /// having run first.
        /// </summary>
        private Dictionary<Int64, IObservation> _Observations;
        private IStringServiceManager _StringServiceManager;

        #endregion

        #region constructor

        /// <summary>
        /// Reads the string service manager from the session's configuration immediately, so the
        /// session and its ConfigMan must be non-null at construction.
        /// </summary>
        public ObservationCalculator(ISession session)
        {
            this._Session = session;
            this._StringServiceManager = _Session.ConfigMan.StrServiceManager;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Left is processed before right, so an id found on both sides is first stored with the
        /// left side id and then rewritten by the right-side call. The dictionary is used as given,
        /// so ids already present in it also count as repeats.
        /// </summary>
        public void Calculate(Dictionary<Int64, IObservation> observations, IADL adlLeft, IADL adlRight)
        {
            this._Observations = observations;
            AddMonauralObservations(adlLeft);
            AddMonauralObservations(adlRight);
            AddBinauralObservations(adlRight, adlLeft);
        }

        #endregion

        #region Monoaural

        /// <summary>
        /// Does nothing for a null log or one whose data is flagged invalid. Each simple test adds
        /// at most its own id. The three program-based tests can add one id per program.
        /// </summary>
        public void AddMonauralObservations(IADL adl)
        {
            if (adl == null)
                return;
            if (!adl.IsDataValid)
                return;

            TestPatientInListeningEnv(adl);
            TestUseHIMostlyInNoisyEnv(adl);
            TestUseHIinSpeechEnv(adl);

            TestUseHIMainlyInQuietEnv(adl);
            TestHiIsOnForLongIntervals(adl);

            TestUseHIRegularly(adl);
            TestMoreTotalBootsThanExpected(adl);
            TestTotalSwitchesAreMoreThanExpected(adl);

            TestPatientDoesNotUseProgramTelecoil(adl);
            TestPatientDoesNotUseProgramNotTelecoil(adl);

            TestUsedNoProgramsNotSSActiveNotTelcoil(adl);

            TestHINotMuchUsedForADLA(adl);
        }

        #endregion

        #region Binaural 

        /// <summary>
        /// Requires active products and logs for both sides; if any of the four is missing, the
        /// method returns without adding anything. Unlike the monaural path, IsDataValid is not
        /// checked here.
        /// </summary>
        public void AddBinauralObservations(IADL rightSide, IADL leftSide)
        {
            // The products come from the session, not from the logs, and their ProductStore
            // supplies the current device configuration.
            var productRight = this._Session.GetActiveProduct(EarSide.Right);
            var productLeft = this._Session.GetActiveProduct(EarSide.Left);
            if (productRight == null) 
                return;
            if (productLeft == null) 
                return;
            if (rightSide == null)
                return;
            if (leftSide == null)
                return;

            this.TestUsedMostlyHIRightOrLeft(rightSide, leftSide, productRight.ProductStore, productLeft.ProductStore);
        }

        #endregion

        #region Tests Binaural

        //        10.Mostly unilateral HIs :

        private void TestUsedMostlyHIRightOrLeft(IADL rightSide, IADL leftSide, IProduct productRight, IProduct productLeft)
        {

            var deviceConfigRight = productRight.CurrentDeviceConfig;
            var deviceConfigLeft = productLeft.CurrentDeviceConfig;

            // Whether a side's device is open decides which id of each pair can fire: 1908 and
            // 1910 only for an open configuration, 1909 and 1911 only for any other. Each side can
            // therefore produce at most one of its two ids.
            var isRightIsOpen = IsDeviceOpen(deviceConfigRight);
            var isLeftIsOpen = IsDeviceOpen(deviceConfigLeft);

            const int RightUsedMoreThanLeftObservationId = 1908;
            TestFirstSideUsedMoreThanTheSecond(rightSide.TotalUseTime, leftSide.TotalUseTime, isRightIsOpen, RightUsedMoreThanLeftObservationId, rightSide);

            const int RightUsedSoftBasedwithRinglessObservationId = 1909;
            TestFirstSideUsedMoreThanTheSecond(rightSide.TotalUseTime, leftSide.TotalUseTime, !isRightIsOpen, RightUsedSoftBasedwithRinglessObservationId, rightSide);

            const int LeftUsedMoreThanRightObservationId = 1910;
            TestFirstSideUsedMoreThanTheSecond(leftSide.TotalUseTime, rightSide.TotalUseTime, isLeftIsOpen, LeftUsedMoreThanRightObservationId, leftSide);

            const int LeftUsedSoftBasedWithRingOrLessObservationId = 1911;
            TestFirstSideUsedMoreThanTheSecond(leftSide.TotalUseTime, rightSide.TotalUseTime, !isLeftIsOpen, LeftUsedSoftBasedWithRingOrLessObservationId, leftSide);
        }

        /// <summary>
        /// True only for the four listed open configurations; every other value gives false.
        /// </summary>
        private bool IsDeviceOpen(DeviceConfiguration deviceConfig)
        {
            var isOpen = false;
            switch (deviceConfig)
            {
                case DeviceConfiguration.NormalPowerOpen:
                case DeviceConfiguration.HighPowerOpen:
                case DeviceConfiguration.LowPowerLowNoiseOpen:
                case DeviceConfiguration.ExtendedBandwidthOpen:
                    isOpen = true;
                    break;
            }

            return isOpen;
        }

        #endregion

        #region Tests Monoaural 

        private bool TelecoilIsOn(IProgram program, IADL adl)
        {
            var telecoilIsOn = false;
            // Scans the program's features for a 'Tel' feature whose value id is MicPlusTel or
            // Telecoil, stopping at the first match. The program must be a Program instance and a
            // 'Tel' feature value must be an IFeatureValue, otherwise a NullReferenceException
            // reaches the calling test's catch.
            var prog = program as Program;
            foreach (IFeature feature in prog.Features)
            {
                // Check for Telecoil
                if (feature.FeatureID == "Tel")
                {
                    var featValue = feature.FeatureValue as IFeatureValue;
                    if (featValue.FeatureValueId == "MicPlusTel" || featValue.FeatureValueId == "Telecoil")
                    {
                        telecoilIsOn = true;
                        break;
                    }
                }
            }

            return telecoilIsOn;
        }

        private bool IsSoftSwitchOn(IProgram program, IADL adl)
        {
            var softSwitchIsOn = false;
            // Same scan as TelecoilIsOn but for a 'Directionality' feature set to SoftSwitching;
            // here a feature value that is not an IFeatureValue simply counts as off.
            var prog = program as Program;
            foreach (IFeature feature in prog.Features)
            {
                // Check for soft switching
                if (feature.FeatureID == "Directionality")
                {
                    var featValue = feature.FeatureValue as IFeatureValue;
                    if (featValue?.FeatureValueId == "SoftSwitching")
                    {
                        softSwitchIsOn = true;
                        break;
                    }
                }
            }

            return softSwitchIsOn;
        }

        /// <summary>
        /// Single-id form: the observation id doubles as its string id, and no program is attached.
        /// </summary>
        private void AddObservationToList(IADL adl, int id)
        {
            AddObservationToList(adl, id, id);
        }

        private void AddObservationToList(IADL adl, int id, int stringID, int programNumber = -1, Int64 programStringId = -1)
        {
            // Right logs get side id 9225; any other side gets 9224.
            int SideID = (adl.Side == EarSide.Right) ? 9225 : 9224;

            // A second add for an existing id keeps the first entry, including its string and
            // program ids, and only replaces its side id with 9226. The stored entry must be an
            // Observation for this to work.
            if (this._Observations.ContainsKey(id))
            {
                var obs = this._Observations[id] as Observation;
                obs.SideID = 9226;
                return;
            }
            // New entries carry the side id from above. Program-specific entries also carry the
            // program number and its name string id; plain observations use -1 for both.
            this._Observations.Add(id, new Observation(id, stringID, SideID, programNumber, programStringId));
        }

        /// <summary>
        /// Add Program Specific Observation 
        /// </summary>
        /// <param name="adl"></param>
        /// <param name="stringId"></param>
        /// <param name="programNumber"></param>
        /// <param name="programStringId"></param>
        private void AddProgramSpecificObservation(IADL adl, int stringId, int programNumber, Int64 programStringId)
        {
            // Gives each program and finding its own id, so the same finding can be listed for
            // several programs; e.g. string 1940 on program 2 gives 1940 + 200000 = 201940.
            int id = stringId + 100000 * programNumber;
            AddObservationToList(adl, id, stringId, programNumber, programStringId);
        }

        private Int64 GetProgramNameId(IActiveProduct product, IProgram program)
        {
            // Programs with no environment give 0, which the program tests treat as a reason to
            // skip that program.
            if (program.EnvironmentId == 0)
            {
                return 0;
            }
            // Otherwise the name's string id comes from the product's supported environment whose
            // id matches the program's environment id.
            DomainEnvironment environment = product.SupportedEnvironments.Find(ev => ev.EnvironmentID == program.EnvironmentId);
            return environment.EnvironmentName.StringID;
        }


        private void TestFirstSideUsedMoreThanTheSecond(double useTimeFirst, double useTimeSecond, bool isOpen, int id, IADL adl)
        {
            // Zero use on the second side skips the test, which also avoids dividing by zero.
            if (useTimeSecond == 0)
                return;
            var diff = useTimeFirst - useTimeSecond;
            // Relative excess over the second side. For example, 14 against 10 gives (14 - 10) /
            // 10 = 0.4, which passes the 0.3 limit, while 13 against 10 gives exactly 0.3 and does
            // not.
            var deltaUsage = (diff / useTimeSecond);
            if (deltaUsage > 0.3 & isOpen)
            {
                AddObservationToList(adl, id, id);
            }
        }

        #endregion

        #region Observation - You use your HIs in various listening environments

        private void TestPatientInListeningEnv(IADL adl)
        {
            const int ExPatientInListeningEnvironmentsObservationId = 1918;
            try
            {
                double totalTime = 0;
                double quietAndSpeechTime = 0;
                double moderateTime = 0;
                double noisyTime = 0;
                // With no histogram all sums stay 0, and the totalTime check below then skips the
                // observation.
                if (((AdlPropertiesBasic)adl.Properties)?.HistogramOnClassifiedEnvironmentPerPreset != null)
                {
                    // The histogram is read as 4 presets by 7 environment classes. Classes 0 to 2
                    // are grouped as quiet/speech, 3 and 4 as moderate, and 5 and 6 as noisy.
                    for (int preset = 0; preset < 4; preset++)
                    {
                        for (int env = 0; env < 7; env++)
                        {
                            var time = ((AdlPropertiesBasic)adl.Properties).HistogramOnClassifiedEnvironmentPerPreset[preset, env];
                            totalTime += time;
                            switch (env)
                            {
                                case 0:
                                case 1:
                                case 2:
                                    quietAndSpeechTime += time;
                                    break;
                                case 3:
                                case 4:
                                    moderateTime += time;
                                    break;
                                case 5:
                                case 6:
                                    noisyTime += time;
                                    break;
                            }
                        }
                    }
                }
                if (totalTime > 0)
                {
                    // Multiplying by the reciprocal turns each group sum into its fraction of all
                    // classified time.
                    var share = 1 / totalTime;
                    // Each of the three groups must exceed 10% of the total. For example, 20, 30
                    // and 50 out of 100 pass, but 5, 45 and 50 fail because the first share is
                    // only 0.05.
                    if (quietAndSpeechTime * share > 0.1 && moderateTime * share > 0.1 && noisyTime * share > 0.1)
                    {
                        AddObservationToList(adl, ExPatientInListeningEnvironmentsObservationId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as Properties not being an AdlPropertiesBasic, is logged
                // and this test adds nothing; the remaining tests still run.
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        #endregion

        #region Observation - You often use your HI in noisy/busy environments

        private void TestUseHIMostlyInNoisyEnv(IADL adl)
        {
            const int ExOftenUsedHiInNoisyObservationId = 1900;
            const int BusyDistractingEnvironmentIndex = 6;
            try
            {
                var product = _Session.GetActiveProduct(adl.Side);
                if (product != null)
                {
                    // Only products with a VolumeControl feature are tested; for all others 1900
                    // is never added.
                    bool hasVolumeCustomizedSetting = product.HasFeature("VolumeControl");
                    if (hasVolumeCustomizedSetting)
                    {
                        var noisyEnvironmentUsage = 0.0;
                        for (int preset = 0; preset < 4; preset++)
                        {
                            // Sums environment class 6 over all four presets.
                            noisyEnvironmentUsage += ((AdlPropertiesBasic)adl.Properties).HistogramOnClassifiedEnvironmentPerPreset[preset, BusyDistractingEnvironmentIndex];
                        }

                        // For example, a TotalUseTime of 50 needs a class-6 sum above 10.
                        if (noisyEnvironmentUsage > adl.TotalUseTime * 0.2)
                        {
                            AddObservationToList(adl, ExOftenUsedHiInNoisyObservationId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        #endregion

        #region Observation ExHiIsOnForLongIntervals- Your HIs are often on for long intervals

        private void TestHiIsOnForLongIntervals(IADL adl)
        {
            const int ExHiIsOnForLongIntervalsObservationId = 1901;
            try
            {
                var numberOfObservations = 0;
                if (((AdlPropertiesBasic)adl.Properties)?.HistogramOnTime != null)
                {
                    // Buckets 4 and 5 are added only if the array is long enough, so a shorter
                    // histogram contributes nothing instead of throwing.
                    if (((AdlPropertiesBasic)adl.Properties).HistogramOnTime.Length >= 5) numberOfObservations += ((AdlPropertiesBasic)adl.Properties).HistogramOnTime[4];
                    if (((AdlPropertiesBasic)adl.Properties).HistogramOnTime.Length >= 6) numberOfObservations += ((AdlPropertiesBasic)adl.Properties).HistogramOnTime[5];
                }
                // Compared against half the days since reset; over 14 days the two buckets must
                // sum to more than 7.
                if (numberOfObservations > adl.DaysSinceReset * 0.5)
                {
                    AddObservationToList(adl, ExHiIsOnForLongIntervalsObservationId);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        #endregion

        #region Observation ExUseHIInSpeechEnv - You often use your HIs in speech environments

        private void TestUseHIinSpeechEnv(IADL adl)
        {
            const int ExUseHIInSpeechEnvironmentObservationId = 1917;
            try
            {
                double totalTime = 0;
                double speechTime = 0;
                // A null histogram, or Properties that is not an AdlPropertiesBasic, throws here
                // and ends in the catch below, so no observation is added.
                for (int preset = 0; preset < 4; preset++)
                {
                    for (int env = 0; env < 7; env++)
                    {
                        totalTime += ((AdlPropertiesBasic)adl.Properties).HistogramOnClassifiedEnvironmentPerPreset[preset, env];
                        // Classes 1 and 2 count as speech and must exceed half the total, e.g. 51
                        // out of 100.
                        if (env is 1 or 2)
                        {
                            speechTime += ((AdlPropertiesBasic)adl.Properties).HistogramOnClassifiedEnvironmentPerPreset[preset, env];
                        }
                    }
                }
                if (speechTime > totalTime * 0.5)
                {
                    AddObservationToList(adl, ExUseHIInSpeechEnvironmentObservationId);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        #endregion

        #region Observation ExMustUseHIInStillEnv  - Only turn your HIs on in quiet/calm environments

        private void TestUseHIMainlyInQuietEnv(IADL adl)
        {
            const int ExMustUseHIInStillEnvironmentObservationId = 1903;
            try
            {
                double totalTime = 0;
                double quietTime = 0;
                for (int preset = 0; preset < 4; preset++)
                {
                    for (int env = 0; env < 7; env++)
                    {
                        totalTime += ((AdlPropertiesBasic)adl.Properties).HistogramOnClassifiedEnvironmentPerPreset[preset, env];
                        // Classes 0 and 1 count as quiet and must exceed 70% of the total. Class 1
                        // is shared with the speech test. With class 0 at 20, class 1 at 40 and
                        // class 2 at 20 out of 100, quiet is 60 (no 1903) and speech is 60 (1917
                        // added).
                        if (env is 0 or 1)
                        {
                            quietTime += ((AdlPropertiesBasic)adl.Properties).HistogramOnClassifiedEnvironmentPerPreset[preset, env];
                        }
                    }
                }
                if (quietTime > totalTime * 0.7)
                {
                    AddObservationToList(adl, ExMustUseHIInStillEnvironmentObservationId);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        #endregion

        #region Observation ExUseHIRegularly - You regularly use your HIs for at least 2 hours a day

        private void TestUseHIRegularly(IADL adl)
        {
            const int ExUseHIRegularlyObservationId = 1902;
            try
            {
                // Needs more than 2 units of total use per day since reset; e.g. over 7 days
                // TotalUseTime must exceed 14.
                if (adl.TotalUseTime > adl.DaysSinceReset * 2)
                {
                    var observationId = ExUseHIRegularlyObservationId;
                    if (adl.Side == EarSide.Left)
                    {
                        observationId = ExUseHIRegularlyObservationId;
                    }

                    AddObservationToList(adl, observationId);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        #endregion

        #region Observation ExOftenSwitchesHIOnAndOff - You often switch your HIs on and off (more than 10 times per day)

        private void TestMoreTotalBootsThanExpected(IADL adl)
        {
            const int ExMoreTotalBootsThanExpectedObservationId = 1904;
            try
            {
                // Missing properties count as 0 boots. The limit is 10 boots per day since reset,
                // e.g. more than 70 over 7 days.
                var numberBoots = ((AdlPropertiesBasic)adl.Properties)?.NumberOfDeviceBoots ?? 0;
                if (numberBoots > adl.DaysSinceReset * 10)
                {
                    AddObservationToList(adl, ExMoreTotalBootsThanExpectedObservationId);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        #endregion
        #region Observation ExOftenSwitchesPresetsOnHIs - You often switch between programs on your HIs (more than 10 times per day)

        private void TestTotalSwitchesAreMoreThanExpected(IADL adl)
        {
            const int ExTotalSwitchesAreMoreThanExpectedObservationId = 1905;
            try
            {
                // The limit is 10 preset switches per day since reset, e.g. more than 70 over 7
                // days.
                if (((AdlPropertiesBasic)adl.Properties)?.NumberOfPresetSwitches != null & ((AdlPropertiesBasic)adl.Properties).NumberOfPresetSwitches > adl.DaysSinceReset * 10)
                {
                    AddObservationToList(adl, ExTotalSwitchesAreMoreThanExpectedObservationId);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        #endregion

        #region Observation ExProgramWithTelecoilRarelyUsed - Telecoil not used

        /// <summary>
        /// TestUseTelecoilButNotApplied
        /// </summary>
        private void TestPatientDoesNotUseProgramTelecoil(IADL adl)
        {
            // Program-specific: each qualifying program gets its own dictionary key, so several
            // programs can report this finding at once.
            const int ExProgramWithTelecoilRarelyUsedStringID = 1940;
            try
            {
                var product = this._Session.GetActiveProduct(adl.Side);
                if (product?.AllPrograms != null)
                {
                    foreach (var program in product.AllPrograms)
                    {
                        // Programs are only checked when the log has per-preset use times; without
                        // them the loop adds nothing.
                        if (((AdlPropertiesBasic)adl.Properties).UseTimePerPreset != null)
                        {
                            var telecoilOn = TelecoilIsOn(program, adl);
                            var softswitch = IsSoftSwitchOn(program, adl);
                            // UseTimePerPreset is indexed by ProgramIndex - 1, so program indexes
                            // are 1-based and must fit the array. 1940 needs under 1 unit of use
                            // with telecoil on and soft switching off.
                            if (((AdlPropertiesBasic)adl.Properties).UseTimePerPreset[program.ProgramIndex - 1] < 1 && (telecoilOn) && !softswitch)
                            {
                                var programStringId = GetProgramNameId(product, program);
                                if (programStringId > 0)
                                {
                                    AddProgramSpecificObservation(adl, ExProgramWithTelecoilRarelyUsedStringID, program.ProgramIndex, programStringId);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        #endregion

        #region Observation ExUnusedProgramRecommendReview -Program has less than 1 minute usage

        /// <summary>
        /// TestDoesNotUse ProgramNotTelecoil
        /// TestPatientDoesNotUseProgramNotTelecoil
        /// </summary>
        private void TestPatientDoesNotUseProgramNotTelecoil(IADL adl)
        {
            const int ExUnUsedProgramRecommendReviewStringId = 1944;
            try
            {
                var product = this._Session.GetActiveProduct(adl.Side);
                if (product != null)
                {
                    foreach (var program in product.AllPrograms)
                    {
                        if (((AdlPropertiesBasic)adl.Properties).UseTimePerPreset != null)
                        {
                            var telecoilOn = TelecoilIsOn(program, adl);

                            // GetSSActive
                            var isSoftSwitforProgramOn = IsSoftSwitchOn(program, adl);

                            // 1944 covers the case of telecoil off and soft switching on.
                            if ((((AdlPropertiesBasic)adl.Properties).UseTimePerPreset[program.ProgramIndex - 1] < 1) && (!telecoilOn) && isSoftSwitforProgramOn)
                            {
                                var programStringId = GetProgramNameId(product, program);
                                if (programStringId > 0)
                                {
                                    AddProgramSpecificObservation(adl, ExUnUsedProgramRecommendReviewStringId, program.ProgramIndex, programStringId);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        #endregion

        #region Observation ExProgramWithNoSwitchRarelyUsed - Program is often used with  no feature switch

        /// <summary>
        /// TestPatientDoesNotUseProgramWithNoSoftSwitch
        /// </summary>
        private void TestUsedNoProgramsNotSSActiveNotTelcoil(IADL adl)
        {
            const int ExProgramWithNoSwitchRarelyUsedStringID = 1948;
            try
            {
                var product = this._Session.GetActiveProduct(adl.Side);
                if (product != null)
                {
                    foreach (var program in product.AllPrograms)
                    {
                        if (((AdlPropertiesBasic)adl.Properties).UseTimePerPreset != null)
                        {
                            var telecoilOn = TelecoilIsOn(program, adl);
                            var softswitch = IsSoftSwitchOn(program, adl);
                            // 1948 covers the case of both features off. Together the three
                            // program tests give a rarely used program at most one of their ids,
                            // and none when telecoil and soft switching are both on.
                            if (((AdlPropertiesBasic)adl.Properties).UseTimePerPreset[program.ProgramIndex - 1] < 1
                                & !telecoilOn // No Telecoil 
                                & !softswitch) //SoftSwitch is Off
                            {
                                var programStringId = GetProgramNameId(product, program);
                                if (programStringId > 0)
                                {
                                    AddProgramSpecificObservation(adl, ExProgramWithNoSwitchRarelyUsedStringID, program.ProgramIndex, programStringId);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        #endregion

        #region Observation total usage for ADLA is less than 50 hours
        /// <summary>
        /// Adds an observation when the total usage is less than 50 hours.
        /// </summary>
        /// <param name="adl"></param>
        private void TestHINotMuchUsedForADLA(IADL adl)
        {
            const int ExEadUsageOver6DaysId = 1913;
            const int ExEadUsageUnder6DaysId = 1914;
            try
            {
                // With under 50 units of total use, exactly one of 1913 or 1914 is added,
                // depending on whether at least 6 days have passed since reset. For example, 40
                // over 10 days gives 1913, and 40 over 3 days gives 1914.
                if (adl.TotalUseTime < 50 && adl.DaysSinceReset >= 6)
                {
                    var observationId = ExEadUsageOver6DaysId;
                    AddObservationToList(adl, observationId);
                }

                if(adl.TotalUseTime < 50 && adl.DaysSinceReset < 6)
                {
                    AddObservationToList(adl, ExEadUsageUnder6DaysId);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        #endregion
    }
}
