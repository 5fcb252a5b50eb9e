/*
 * Checks data-logging values for usage patterns, one pattern per static Test method. When a
 * threshold is met, the method adds an ADLObservation to the sorted observations list under a
 * fixed numeric key. That same key is the resource ID the observation uses to look up its name
 * through the string service. Each method except TestFirstSideUsedMoreThanTheSecond wraps its work
 * in try/catch and passes any exception to ExceptionHandler.HandleException. These exceptions
 * include a missing point index and a key that SortedList.Add rejects as already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.ADL
{
    /// <summary>
    /// All the ADL tests that can provide advice are placed in this static class.
    /// All tests needed to be a method name that starts with 'Test' in the
    /// file ending with 'Tests'
    /// </summary>
    public static class ADLTests
    {
        /// <summary>
        /// Adds observation 1901 when the Y values of on-time histogram points 4 and 5 together
        /// exceed half the days since reset. For example, with 20 days the threshold is 10, so Y
        /// values of 6 and 5 (sum 11) trigger it.
        /// </summary>
        public static void TestHiIsOnForLongIntervals(ADLObservations observations, ADLParameters parameters, IStringServiceManager stringServiceMgr, int daysSinceReset)
        {
            try
            {
                if (parameters.ContainsKey("ADLHistogramOnTime"))
                {
                    ADLParameter param = parameters["ADLHistogramOnTime"];
                    // A histogram with fewer than six points throws here, and the catch below
                    // handles it.
                    if ((param.ADLDataPoints[4].YValue + param.ADLDataPoints[5].YValue) > (daysSinceReset * 0.5))
                    {
                        List<ADLParameter> lsADLParas = new List<ADLParameter>();
                        lsADLParas.Add(param);
                        observations.Add(1901, new ADLObservation(1901, stringServiceMgr, lsADLParas));
                    }
                }                
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Runs only when the device has no volume control. It adds observation 1900, carrying the
        /// per-preset environment list, when noisy-environment use exceeds 20% of total usage
        /// hours.
        /// </summary>
        public static void TestUseHIMostlyInNoisyEnv(ADLObservations observations, ADLParameters parameters, List<ADLParameter> adlHistogramOnClassifiedEnvironmentProgramParameters, IStringServiceManager stringServiceMgr, int totalUsageHours, bool hiHasVolumeControl)
        {
            try
            {
                if (hiHasVolumeControl == false)
                {
                    if (parameters.Values.Where(p => p.RatatoskID.Contains("DataLogging.HistogramOnClassifiedEnvironmentPerPreset")) != null)
                    {
                        int numberOfNoisyEnvironmentUse = 0;
                        foreach (ADLParameter parameter in adlHistogramOnClassifiedEnvironmentProgramParameters)
                        {
                            // Reads point index 6 from every parameter in the list. A parameter
                            // with fewer than seven points throws and is caught below.
                            numberOfNoisyEnvironmentUse += parameter.ADLDataPoints[6].YValue;
                        }
                        // Example: 100 total hours gives a threshold of 20.0, so a summed Y of 25
                        // adds the observation.
                        if (numberOfNoisyEnvironmentUse > totalUsageHours * 0.2)
                        {
                            observations.Add(1900, new ADLObservation(1900, stringServiceMgr, adlHistogramOnClassifiedEnvironmentProgramParameters));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Adds observation 1902 when usage hours exceed two per day since reset. For example, 10
        /// days needs more than 20 hours. Either ear side adds the same entry.
        /// </summary>
        public static void TestUseHIRegularly(ADLObservations observations, EarSide side, IStringServiceManager stringServiceMgr, int daysSinceReset, int totalUsageHours)
        {
            try
            {
                if (totalUsageHours > daysSinceReset * 2)
                {
                    if (side != EarSide.LEFT_EAR)
                    {
                        observations.Add(1902, new ADLObservation(1902, stringServiceMgr));
                    }
                    else
                    {
                        observations.Add(1902, new ADLObservation(1902, stringServiceMgr));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This method has no try/catch. The lookup of "ADLUseTimePerPreset" runs before the
        /// condition, so a missing key throws KeyNotFoundException to the caller.
        /// </summary>
        public static void TestFirstSideUsedMoreThanTheSecond(ADLObservations observations, ADLParameters parameters, IStringServiceManager stringServiceMgr, int useTimeFirst, int useTimeSecond, bool isOpen, int strID)
        {
            List<ADLParameter> before = new List<ADLParameter>();
            before.Add(parameters["ADLUseTimePerPreset"]);
            // & binds tighter than &&, so the zero check guards the division and isOpen must also
            // hold. Example: 131 first against 100 second gives 0.31 and adds strID; 130 gives
            // exactly 0.3 and does not.
            if (useTimeSecond !=0 && ((double)(useTimeFirst - useTimeSecond) / useTimeSecond) > 0.3 & isOpen)
            {
                observations.Add(strID, new ADLObservation(strID, stringServiceMgr, before));
            }
        }

        /// <summary>
        /// Treats point indices 0 and 1 of every listed parameter as quiet use. It adds observation
        /// 1903 when quiet use is more than 70% of all points summed.
        /// </summary>
        public static void TestUseHIMainlyInQuietEnv(ADLObservations observations, List<ADLParameter> adlHistogramOnClassifiedEnvironmentProgramParameters, IStringServiceManager stringServiceMgr)
        {
            try
            {
                int numberOfAllEnvironmentUse = 0;
                int numberOfQuietEnvironmentUse = 0;
                foreach (ADLParameter parameter in adlHistogramOnClassifiedEnvironmentProgramParameters)
                {
                    for (int i = 0; i < parameter.ADLDataPoints.Count; i++)
                    {
                        ADLDataPoint point = parameter.ADLDataPoints[i];
                        numberOfAllEnvironmentUse += point.YValue;
                        if (i == 0 || i == 1) //Quite and quite in noise
                        {
                            numberOfQuietEnvironmentUse += point.YValue;
                        }
                    }
                }
                // An empty list leaves both sums at 0, and 0 > 0 is false, so nothing is added.
                // Example: 71 quiet out of 100 total passes.
                if (numberOfQuietEnvironmentUse > numberOfAllEnvironmentUse * 0.7)
                {
                    observations.Add(1903, new ADLObservation(1903, stringServiceMgr, adlHistogramOnClassifiedEnvironmentProgramParameters));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Adds observation 1904 when the boot count in point 0 exceeds ten per day since reset.
        /// For example, 3 days needs more than 30 boots.
        /// </summary>
        public static void TestMoreTotalBootsThanExpected(ADLObservations observations, ADLParameters parameters, IStringServiceManager stringServiceMgr, int daysSinceReset)
        {
            try
            {
                if (parameters.ContainsKey("ADLNumberOfDeviceBoots"))
                {
                    if (parameters["ADLNumberOfDeviceBoots"].ADLDataPoints[0].YValue > (daysSinceReset * 10)) // Hardcoded
                    {
                        observations.Add(1904, new ADLObservation(1904, stringServiceMgr));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        /// <summary>
        /// Same rule as the boot test, applied to the preset-switch count, and it adds observation
        /// 1905.
        /// </summary>
        public static void TestTotalSwitchesAreMoreThanExpected(ADLObservations observations, ADLParameters parameters, IStringServiceManager stringServiceMgr, int daysSinceReset)
        {
            try
            {
                if (parameters.ContainsKey("ADLNumberOfPresetSwitches"))
                {
                    if (parameters["ADLNumberOfPresetSwitches"].ADLDataPoints[0].YValue > (daysSinceReset * 10)) // Hardcoded
                    {
                        observations.Add(1905, new ADLObservation(1905, stringServiceMgr));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Under 50 usage hours, at least six days since reset adds 1913 and fewer days adds 1914.
        /// The day conditions exclude each other, so at most one observation is added.
        /// </summary>
        public static void TestHINotMuchUsedForADLA(ADLObservations observations, IStringServiceManager stringServiceMgr, int daysSinceReset, int totalUsageHours)
        { 
            try
            {
                if ((totalUsageHours < 50) && (daysSinceReset >= 6))
                {
                    observations.Add(1913, new ADLObservation(1913, stringServiceMgr));
                }
                if ((totalUsageHours < 50) && (daysSinceReset < 6))
                {
                    observations.Add(1914, new ADLObservation(1914, stringServiceMgr));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Sums indices 1 and 2 of every listed parameter. Index 1 is also part of the quiet sum in
        /// TestUseHIMainlyInQuietEnv.
        /// </summary>
        public static void TestUseHIinSpeechEnv(ADLObservations observations, List<ADLParameter> adlHistogramOnClassifiedEnvironmentProgramParameters, IStringServiceManager stringServiceMgr)
        {
            try
            {
                int numberOfAllEnvironmentUse = 0;
                int numberOfQuietEnvironmentUse = 0;
                foreach (ADLParameter parameter in adlHistogramOnClassifiedEnvironmentProgramParameters)
                {
                    for (int i = 0; i < parameter.ADLDataPoints.Count; i++)
                    {
                        ADLDataPoint point = parameter.ADLDataPoints[i];
                        numberOfAllEnvironmentUse += point.YValue;
                        if (i == 1 || i == 2) //SpeechInNoise and Speech
                        {
                            numberOfQuietEnvironmentUse += point.YValue;
                        }
                    }
                }
                // More than half of all use is needed. For example, 101 out of 200 adds
                // observation 1917.
                if (numberOfQuietEnvironmentUse > numberOfAllEnvironmentUse * 0.5)
                {
                    observations.Add(1917, new ADLObservation(1917, stringServiceMgr, adlHistogramOnClassifiedEnvironmentProgramParameters));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Puts points into three buckets: indices 0–2, 3–4 and 5–6. Points beyond index 6 count
        /// only toward the total.
        /// </summary>
        public static void TestPatientInListeningEnv(ADLObservations observations, List<ADLParameter> adlHistogramOnClassifiedEnvironmentProgramParameters, IStringServiceManager stringServiceMgr)
        {
            try
            {
                double totalNumOfEnv = 0;
                double numOfQuietEnv = 0;
                double numOfSpeechEnv = 0;
                double numOfNoisyEnv = 0;

                foreach (ADLParameter parameter in adlHistogramOnClassifiedEnvironmentProgramParameters)
                {
                    for (int i = 0; i < parameter.ADLDataPoints.Count; i++)
                    {
                        ADLDataPoint point = parameter.ADLDataPoints[i];
                        totalNumOfEnv += point.YValue;
                        switch(i)
                        {
                            case 0:
                            case 1:
                            case 2:
                              {
                                  numOfQuietEnv += point.YValue;
                                  // continue leaves the switch and moves on to the next point
                                  // index.
                                  continue;
                              }
                            case 3:
                            case 4:
                               {
                                   numOfSpeechEnv += point.YValue;
                                   continue;
                               }
                            case 5:
                            case 6:
                               {
                                   numOfNoisyEnv += point.YValue;
                                   continue;
                               }
                        }
                    }
                }

                // Every bucket must exceed 10% of the total, for example 20, 30 and 50 out of 100.
                // With an empty list, the double divisions give NaN, every comparison is false,
                // and no observation 1918 is added.
                if (numOfQuietEnv / totalNumOfEnv > 0.1 &&
                    numOfSpeechEnv / totalNumOfEnv > 0.1 &&
                    numOfNoisyEnv /totalNumOfEnv > 0.1)
                {
                    observations.Add(1918, new ADLObservation(1918, stringServiceMgr, adlHistogramOnClassifiedEnvironmentProgramParameters));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }    
}
