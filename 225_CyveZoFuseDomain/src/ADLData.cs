using System;
using System.Collections.Generic;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.ADLEVFTCommon;
using System.Linq;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    ///  The ADLData contains all the statistics, calculations and observations made on the product.
    /// </summary>
    public class ADLData : IDisposable
    {
        /// <summary>
        /// Static, so every ADLData instance shares the session passed to the most recently
        /// constructed one; GetActiveProduct and GetADLData go through whichever session was set
        /// last.
        /// </summary>
        private static ISession _Session;

        private List<ADLParameter> ADLHistogramOnClassifiedEnvironmentProgramParameters;

        private IStringServiceManager _StringServiceMgr;

        /// <summary>
        /// Both session and stringMgr are required and are checked before any field is assigned, so
        /// a failed construction leaves the static session unchanged.
        /// </summary>
        public ADLData(ADLSource source, ISession session, IStringServiceManager stringMgr)
        {
            if (session ==null)
                throw new ArgumentNullException("Session cannot be null");

            if (stringMgr == null)
                throw new ArgumentNullException("String Manager is null in ADL Data");

            _Session = session;
            _StringServiceMgr = stringMgr;

            Source = source;
            Observations = new ADLObservations();
            Parameters = new ADLParameters();
            // Reset and load dates both start at construction time, so until a caller sets them
            // UseTimePerDay divides by zero days and returns the raw total, capped at 24.
            ADLResetDate = DateTime.Now;
            LastLoadDate = DateTime.Now;
        }

        /// <summary>
        /// Observations holds the list of probalble usuages of a hearing instruments.
        /// This is proprietary calculated information which is based on the raw ADLParameters provided by NOAH.
        /// </summary>
        public ADLObservations Observations { get; set; }

        /// <summary>
        /// Parameters holds the raw data collected by NOAH.
        /// </summary>
        public ADLParameters Parameters { get; set; }
        
        /// <summary>
        /// Source, describes where the ADL data originated from.     
        /// </summary>
        public ADLSource Source
        {
            get;
            set;
        }      

        /// <summary>
        /// ADLResetDate cotains the date which the hearing instrument was lasted resetted
        /// </summary>
        public DateTime ADLResetDate { get; set; }

        /// <summary>
        /// Side, which ear does this ADL data belong to
        /// </summary>
        public EarSide Side { get; set; }

        /// <summary>
        /// LastLoadDate, When was the ADL data lasted loaded.
        /// </summary>
        public DateTime LastLoadDate { get; set; }

        /// <summary>
        /// TotalUsageHours calculates the total number of hours the hearing instrument has been used.
        /// </summary>
        public int TotalUsageHours
        {
            get
            {
                int count = 0;

                // Per-preset use time takes precedence over the total; when both exist the total
                // is ignored. Returns 0 when neither parameter is present.
                if (Parameters.ContainsKey("ADLUseTimePerPreset"))
                {
                    foreach (ADLDataPoint dp in Parameters["ADLUseTimePerPreset"].ADLDataPoints)
                    {
                        // Sums the hours of every preset data point, for example presets of 120,
                        // 30 and 0 hours give 150.
                        count += dp.YValue;
                    }
                }
                else if (Parameters.ContainsKey("ADLTotalUseTime"))
                {
                    // Reads only the first data point; this throws if the parameter exists with no
                    // data points.
                    count = Parameters["ADLTotalUseTime"].ADLDataPoints[0].YValue;
                }

                return count;
            }
        }

        /// <summary>
        /// UseTimePerDay calculates the number of hours the hearing instrument is used per day
        /// </summary>
        public int UseTimePerDay
        {
            get
            {
                int useTimePerDay = 0;
                // Truncated to whole days, so a span of 1.9 days counts as 1 and anything under a
                // day counts as 0.
                int days = (int)(LastLoadDate - ADLResetDate).TotalDays;

                // A span of zero or negative days would divide by zero or flip the sign, so the
                // total is used as is instead.
                if (days > 0)
                {
                    // Integer division; 150 hours over 20 days gives 7, not 7.5.
                    useTimePerDay = TotalUsageHours / days;
                }
                else
                {
                    useTimePerDay = TotalUsageHours;
                }

                // Clamped because no average can exceed the hours in a day, for example 30 hours
                // on the reset day reports 24.
                if (useTimePerDay > 24)
                {
                    useTimePerDay = 24;
                }

                return useTimePerDay;
            }
        }

        /// <summary>
        /// DaysSinceReset, calculates the number of days since last reset
        /// </summary>
        public int DaysSinceReset
        {
            get
            {
                // Measured against the current time, not LastLoadDate, so this value differs from
                // the span used in UseTimePerDay.
                DateTime now = DateTime.Now;
                int days = now.Subtract(ADLResetDate).Days;

                // Forced to at least 1 so the tests that divide by it never divide by zero. A
                // reset date in the future still gives a negative result.
                if (days == 0)
                    days = 1;

                return days;
            }
        }

        /// <summary>
        /// GetADLParameter, returns a parameter of type ADLParameter for a certain classifier(s), determined by handle type (Program/FrequencyBand)
        /// </summary>
        /// <param name="parameter">Parameter name a parameter can be for example "ADLUseTimePerPreset"</param>
        /// <param name="hndlType">ADL Parameters can be connected to either Program or FrequencyBand</param>
        /// <returns></returns>
        public ADLParameter GetADLParameter(string parameter, ClassifierHandleTypes hndlType)
        {
            ADLParameter result = null;

            if ((Parameters != null) && (Parameters.ContainsKey(parameter)))
            {
                result = Parameters[parameter];

                // Mutates the shared parameter stored in Parameters, so the handle type sticks for
                // later callers of the same key.
                result.ClassifierHandleType = hndlType;

                if (result.HasClassifierHandlesAffectedID)
                {
                    // The converted result replaces the stored reference only in the return value;
                    // Parameters keeps the original.
                    result = ADLClassifierConverters.ConvertADLParameterData(result, _StringServiceMgr);
                }
            }
            return result;
        }


        /// <summary>
        /// CalculateObservations, calculates all the potential problems, based a certain hearing instrument
        /// </summary>
        /// <param name="side"></param>
        public void CalculateObservations(EarSide side)
        {
            try
            {
                // Only one ear per call is accepted, because the product lookups and the per-ear
                // observation keys depend on a single side.
                if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
                    throw new ArgumentException("CalculateObservations only accepts Left or Right ear values");

                Side = side;

                // Observations are rebuilt from scratch on every call, so earlier results never
                // accumulate.
                Observations.Clear();

                // Environment histograms are collected for programs P1 to P4 in order; any program
                // without a histogram is skipped, so list positions do not always map to program
                // numbers.
                ADLHistogramOnClassifiedEnvironmentProgramParameters = new List<ADLParameter>();

                if (Parameters.ContainsKey("ADLHistogramOnClassifiedEnvironmentP1"))
                {
                    ADLHistogramOnClassifiedEnvironmentProgramParameters.Add(Parameters["ADLHistogramOnClassifiedEnvironmentP1"]);
                }
                if (Parameters.ContainsKey("ADLHistogramOnClassifiedEnvironmentP2"))
                {
                    ADLHistogramOnClassifiedEnvironmentProgramParameters.Add(Parameters["ADLHistogramOnClassifiedEnvironmentP2"]);
                }
                if (Parameters.ContainsKey("ADLHistogramOnClassifiedEnvironmentP3"))
                {
                    ADLHistogramOnClassifiedEnvironmentProgramParameters.Add(Parameters["ADLHistogramOnClassifiedEnvironmentP3"]);
                }
                if (Parameters.ContainsKey("ADLHistogramOnClassifiedEnvironmentP4"))
                {
                    ADLHistogramOnClassifiedEnvironmentProgramParameters.Add(Parameters["ADLHistogramOnClassifiedEnvironmentP4"]);
                }

                // If the usuage time is too low then skip all the observations !!!
                if (TotalUsageHours < 10)
                {
                    return;
                }

                // Throws if no product is active on this side; the catch below reports it and the
                // remaining tests are skipped.
                var activeProduct = _Session.GetActiveProduct(side);
                var isVolumeControlConfigured = activeProduct.HasFeature("VolumeControl");
                var isOpenDevice = activeProduct.IsOpenDevice;
                
                //---------------------------------------------------------------
                ADLTests.TestUseHIMostlyInNoisyEnv(this.Observations, 
                                                    this.Parameters,
                                                    this.ADLHistogramOnClassifiedEnvironmentProgramParameters, 
                                                    this._StringServiceMgr, 
                                                    this.TotalUsageHours, 
                                                    isVolumeControlConfigured);
                //---------------------------------------------------------------
                ADLTests.TestUseHIMainlyInQuietEnv(this.Observations, 
                                                    this.ADLHistogramOnClassifiedEnvironmentProgramParameters, 
                                                    this._StringServiceMgr);
                //---------------------------------------------------------------
                ADLTests.TestHiIsOnForLongIntervals(this.Observations, 
                                                     this.Parameters, 
                                                     this._StringServiceMgr, 
                                                     this.DaysSinceReset);
                //---------------------------------------------------------------
                ADLTests.TestUseHIRegularly(this.Observations, side, this._StringServiceMgr, this.DaysSinceReset, this.TotalUsageHours);
                //---------------------------------------------------------------
                ADLTests.TestMoreTotalBootsThanExpected(this.Observations, this.Parameters, this._StringServiceMgr, this.DaysSinceReset);
                //---------------------------------------------------------------
                ADLTests.TestTotalSwitchesAreMoreThanExpected(this.Observations, this.Parameters, this._StringServiceMgr, this.DaysSinceReset);
                //---------------------------------------------------------------
                TestPatientDoesNotUseProgramTelecoil(side);
                //---------------------------------------------------------------
                TestPatientDoesNotUseProgramNotTelecoil(side);
                //---------------------------------------------------------------
                TestUsedMostlyHIRightOrLeft(side, isOpenDevice);
                //---------------------------------------------------------------
                TestUsedNoProgramsNotSSActiveNotTelcoil(side);
                //---------------------------------------------------------------
                ADLTests.TestHINotMuchUsedForADLA(this.Observations, this._StringServiceMgr, this.DaysSinceReset, this.TotalUsageHours);
                //---------------------------------------------------------------
                ADLTests.TestUseHIinSpeechEnv(this.Observations, this.ADLHistogramOnClassifiedEnvironmentProgramParameters, this._StringServiceMgr);
                //---------------------------------------------------------------
                ADLTests.TestPatientInListeningEnv(this.Observations, this.ADLHistogramOnClassifiedEnvironmentProgramParameters, this._StringServiceMgr);
            }
            catch (Exception ex)
            {
                // Any failure in one test aborts every test after it, but observations already
                // added are kept.
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// AddProgramSpecificObservation, adds an observation on a certain program.
        /// </summary>
        /// <param name="pgmNumber">program number</param>
        /// <param name="stringId">StringId, for a certain string observation</param>
        /// <param name="lsAdls">ADL parameters the observation is based on</param>
        private void AddProgramSpecificObservation(int pgmNumber, int stringId, List<ADLParameter> lsAdls)
        {
            // The string id is formatted with InvariantCulture so the lookup key never depends on
            // the user's locale.
            ObjectName convertedString = _StringServiceMgr.GetString(stringId.ToString(System.Globalization.CultureInfo.InvariantCulture));

            string programNameAppendix = convertedString.StringValue;

            // Program 1 has id = 0 and so on
            ObjectName on = new ObjectName(-1, String.Format(programNameAppendix, pgmNumber + 1));

            // Keys are spaced 100000 apart per program, so the same base id gives a distinct key
            // for each program, for example program index 2 gives 201940. The base is the
            // stringId, so different program-specific tests hitting the same program get
            // different keys.
            long key = stringId + (100000L * pgmNumber);

            // Observations.Add with a key that already exists depends on ADLObservations'
            // duplicate handling; the outer catch handles whatever it throws.
            Observations.Add(key, new ADLObservation(key, on, lsAdls));
        }


        /// <summary>
        /// Returns the ADL data for the given side;
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private ADLData GetADLData(EarSide side)
        {
            ADLData result = null;
            var ap = _Session.GetActiveProduct(side);

            if (ap != null)
            {
                // Picks the counterpart data from the same source as this instance, so demo data
                // is compared only with demo data.
                switch (Source)
                {
                    case ADLSource.Demo:
                        result = ap.ADL.DemoData;
                        break;
                    case ADLSource.HI:
                        result = ap.ADL.HIData;
                        break;
                    case ADLSource.Host:
                        result = ap.ADL.HostData;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }




        #region TestMethods

        // TEST 4
        private void TestPatientDoesNotUseProgramTelecoil(EarSide side)
        {           
            try
            {
                ActiveProduct ap = _Session.GetActiveProduct(side);

                // Assumes ADLUseTimePerPreset has at least ActiveCount data points, indexed by
                // program; a shorter list throws and ends this test.
                for (int i = 0; i < ap.AvailablePrograms.ActiveCount; i++)
                {
                    if (Parameters.ContainsKey("ADLUseTimePerPreset") && ap.AvailablePrograms[i].Program != null)
                    {
                        ADLParameter p = Parameters["ADLUseTimePerPreset"];

                        List<ADLParameter> lsAddl = new List<ADLParameter>();
                        lsAddl.Add(p);

                        // First we check whether the usage time for a program is zero
                        if (p.ADLDataPoints[i].YValue < 1   // First we check whether the usage time for a program is zero
                            &&
                            ap.IsTelcoilActive(i)           // We check wheter the program is a Telcoil program
                            && !ap.IsSoftSwitchingActive()) 
                        {
                            AddProgramSpecificObservation(i, 1940, lsAddl);                                    
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        // TEST 5
        private void TestPatientDoesNotUseProgramNotTelecoil(EarSide side)
        {      
            try
            {
                // Checking Usuage across programs
                ActiveProduct ap = _Session.GetActiveProduct(side);

                for (int i = 0; i < ap.AvailablePrograms.ActiveCount; i++)
                {
                    if (Parameters.ContainsKey("ADLUseTimePerPreset") && ap.AvailablePrograms[i].Program != null)
                    {
                        ADLParameter p = Parameters["ADLUseTimePerPreset"];

                        List<ADLParameter> lsAddl = new List<ADLParameter>();
                        lsAddl.Add(p);

                        // First we check whether the usage time for a program is zero
                        if (p.ADLDataPoints[i].YValue < 1   // First we check whether the usage time for a program is zero
                            && !ap.IsTelcoilActive(i)       // We check wheter the program is NOT a Telcoil program
                            && ap.IsSoftSwitchingActive())  
                        {
                            AddProgramSpecificObservation(i, 1944, lsAddl);                                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        //TEST 12
        /// <summary>
        /// Test if one side is used more than the other and the device topology is either first side BTE/Other, or first side RIC/Mini canal 
        /// </summary>
        private void TestUsedMostlyHIRightOrLeft(EarSide side, Boolean isOpenDevice)
        {
            try
            {
                // Needs both ears fitted; for a single device there is nothing to compare, so the
                // test is silent.
                if (_Session.GetActiveProduct(EarSide.RIGHT_EAR) != null
                    && _Session.GetActiveProduct(EarSide.LEFT_EAR) != null)
                {                    
                    ADLData adlDatRight = GetADLData(EarSide.RIGHT_EAR);
                    ADLData adlDatLeft = GetADLData(EarSide.LEFT_EAR);

                    // Data that is missing for one side counts as zero hours of use.
                    int usageTimeRight = (adlDatRight != null) ? adlDatRight.TotalUsageHours : 0;
                    int usageTimeLeft = (adlDatLeft != null) ? adlDatLeft.TotalUsageHours : 0;

                    //Right HI is OpenDevice
                    if (side == EarSide.RIGHT_EAR)
                    {
                       // Runs twice with the open-device flag inverted, so exactly one of the two
                       // string ids applies for a given device type. The order of the two usage
                       // arguments puts the side being calculated first.
                       ADLTests.TestFirstSideUsedMoreThanTheSecond(this.Observations, 
                                                                    this.Parameters, 
                                                                    this._StringServiceMgr, 
                                                                    usageTimeRight, 
                                                                    usageTimeLeft, 
                                                                    isOpenDevice, 
                                                                    1908);
                       //---------------------------------------------------------------
                       ADLTests.TestFirstSideUsedMoreThanTheSecond(this.Observations, 
                                                                    this.Parameters, 
                                                                    this._StringServiceMgr, 
                                                                    usageTimeRight, 
                                                                    usageTimeLeft,
                                                                    !isOpenDevice, 
                                                                    1909);
                    }
                    //---------------------------------------------------------------
                    //Left HI is OpenDevice
                    if (side == EarSide.LEFT_EAR)
                    {
                        ADLTests.TestFirstSideUsedMoreThanTheSecond(this.Observations, 
                                                                     this.Parameters, 
                                                                     this._StringServiceMgr, 
                                                                     usageTimeLeft, 
                                                                     usageTimeRight, 
                                                                     isOpenDevice, 
                                                                     1910);
                        //---------------------------------------------------------------  
                        ADLTests.TestFirstSideUsedMoreThanTheSecond(this.Observations, 
                                                                     this.Parameters, 
                                                                     this._StringServiceMgr, 
                                                                     usageTimeLeft, 
                                                                     usageTimeRight,
                                                                    !isOpenDevice, 
                                                                     1911);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        // TEST 14
        /// <summary>
        /// No user defined programs are used, and no telecoil program, and SSActive is off
        /// </summary>
        private void TestUsedNoProgramsNotSSActiveNotTelcoil(EarSide side)
        {
            try
            {
                ActiveProduct ap = _Session.GetActiveProduct(side);

                for (int i = 0; i < ap.AvailablePrograms.ActiveCount; i++)
                {
                    // The list is built even when the per-preset parameter is missing;
                    // TestUsePerPreset then returns false, so no observation is added.
                    List<ADLParameter> lsAddl = new List<ADLParameter>();

                    if (Parameters.ContainsKey("ADLUseTimePerPreset"))
                    {
                        lsAddl.Add(Parameters["ADLUseTimePerPreset"]);
                    }

                    // Flags an unused program only when neither telecoil nor soft switching
                    // explains why it went unused.
                    if (TestUsePerPreset(side, i)
                        && !ap.IsTelcoilActive(i) 
                        && !ap.IsSoftSwitchingActive())                    
                    {
                        AddProgramSpecificObservation(i, 1948, lsAddl);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        
        /// <summary>
        /// Returns true if time usage for a specific programNumber is zero
        /// </summary>
        /// <param name="side"></param>
        /// <param name="programNumber"></param>
        /// <returns></returns>
        private bool TestUsePerPreset(EarSide side, int programNumber)
        {
            try
            {
                ActiveProduct ap = _Session.GetActiveProduct(side);

                if (Parameters.ContainsKey("ADLUseTimePerPreset"))
                {
                    ADLParameter p = Parameters["ADLUseTimePerPreset"];
                    if (ap.AvailablePrograms[programNumber].Program != null
                        && p.ADLDataPoints[programNumber].YValue < 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An index past the data points is reported here and counts as "not zero use".
                ExceptionHandler.HandleException(ex);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// All resources to dispose are located here.
        /// </summary>
        public void Dispose()
        {
            // Each observation is disposed before the dictionary is cleared, because Clear alone
            // would not release the children.
            if (Observations != null)
            {
                foreach (long key in Observations.Keys)
                {
                    // Explicit dispose of children
                    Observations[key].Dispose();
                }

                Observations.Clear();
                Observations = null;
            }

            if (Parameters != null)
            {
                Parameters.Dispose();
                Parameters = null;
            }


            if (ADLHistogramOnClassifiedEnvironmentProgramParameters != null)
            {
                ADLHistogramOnClassifiedEnvironmentProgramParameters.Clear();
                ADLHistogramOnClassifiedEnvironmentProgramParameters = null;
            }
        }
    }

}
