/*
 * Reads and writes gain, MPO, response and related curves on hearing instrument programs,
 * converting between Ratatosk.Numeric.Curve (frequency-keyed values) and DomainCurve. Program
 * handles come from DevicePrograms and instrument data from DeviceSession, both reached through
 * the DeviceHandler base. SetGains first writes the desired curves through SetDesiredGainCurves
 * and only then reads them back with GetActualGains. Outside the Current mode, GetActualGains
 * compares a read-back property with its written counterpart and rewrites up to five times until
 * they agree. Curve arrays are labelled by position: index 0 soft, 1 medium, 2 loud, anything else
 * unknown. When a program cannot be obtained, the methods return null or an empty collection, and
 * several also require a monaural side.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Gaintables 
    /// </summary>
    internal class DeviceGains : DeviceHandler, IDeviceGains
    {
        /// <summary>
        /// Frequency grid used by GetDeviceMPO for raw MPO values: the i-th raw value is placed at
        /// the i-th frequency here, so the order of this array decides where each value lands.
        /// </summary>
        public static readonly short[] DefaultGainFrequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceGains"/> class.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        internal DeviceGains(DeviceManager deviceManager) : base(deviceManager)
        { }

        /// <summary>
        /// <see cref="IDeviceGains.GetDeviceMPO"/>
        /// </summary>
        public DomainCurve GetDeviceMPO(EarSide side)
        {
            DomainCurve deviceMPO = null;

            // A temporary program is created for this read and removed in the finally block, so it
            // is released whether the read succeeds or throws.
            IProgramWrapper program = DevicePrograms.CreateProgram(side, -1);
            if (program != null)
            {
                try
                {
                    // The raw knee-point array is used when the program has it; otherwise the
                    // method falls back to the OutputGainKneePoints curve, which carries its own
                    // frequencies.
                    if(program.PropertyExist("RawMaximumOutputGainKneePoints"))
                    {
                        double[] MPOs = program.GetProperty("RawMaximumOutputGainKneePoints").Get() as double[];
                        if (MPOs != null)
                        {
                            deviceMPO = new DomainCurve(CurveType.MPO);
                            // With 7 raw values the points go to 250 through 3000 and the
                            // remaining frequencies get no point; with 10 every frequency is
                            // filled. With 11 the throw below is caught and logged, and the method
                            // returns the empty MPO curve created above, not null.
                            if (MPOs.Length <= DefaultGainFrequencies.Length)
                            {
                                int mpoIndex = 0;
                                foreach (double frequency in DefaultGainFrequencies)
                                {
                                    // The index guard stops adding points once the raw values run
                                    // out.
                                    if (mpoIndex < MPOs.Length)
                                    {
                                        DomainPoint mpo = new DomainPoint((short)frequency, MPOs[mpoIndex++]);
                                        deviceMPO.CurvePoints.Add(mpo);
                                    }
                                }
                            }
                            else
                            {
                                throw new CyveZo.Fuse3.Exceptions.DFuseException("PopulateMaxMPOValues: Number of frequencies do not match expected value.", CyveZo.Fuse3.Exceptions.ExceptionSeverity.Error, -1);
                            }
                        }
                    }
                    else
                    {
                        Ratatosk.Numeric.Curve ratatoskCurve = program.GetProperty("OutputGainKneePoints").Get() as Ratatosk.Numeric.Curve;
                        if (ratatoskCurve != null)
                        {
                            // Unlike the raw path above, this conversion rounds the values with
                            // ConvertToIntegers.
                            deviceMPO = CreateDomainCurveFromRatatoskCurve(ratatoskCurve, CurveType.MPO, InputLevel.Unknown, true);
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, so callers see null or a partly
                    // built curve rather than an error.
                    CyveZoLogger.Instance.LogException(ex);
                }
                finally
                {
                    if (program != null)
                    {
                        DevicePrograms.DeleteProgram(program, false);
                    }
                    program = null;
                }
            }

            return deviceMPO;
        }

        /// <summary>
        /// <see cref="IDeviceGains.SetGains"/>
        /// </summary>
        public async Task<CurveCollection> SetGains(EarSide side, CurveCollection gains, int programIndex, SatisfyCurves eCurves = SatisfyCurves.EndNone, IProgramWrapper deviceProgram = null)
        {
            CurveCollection actualGains = null;

            // A non-monaural side or null gains returns null, not an empty collection.
            if (EarSideExtentions.IsMonaural(side) && (gains != null))
            {
                if (deviceProgram == null)
                {
                    // A program passed in by the caller is used as is; otherwise it is looked up
                    // by index, and a null DevicePrograms also leads to a null result.
                    deviceProgram = DevicePrograms?.GetProgram(side, programIndex);
                }
                if (deviceProgram != null)
                {
                    // The write has to finish before the read-back below, because GetActualGains
                    // reads the same properties this call writes.
                    await SetDesiredGainCurves(side, programIndex, gains, eCurves, deviceProgram).ConfigureAwait(false);

                    // The number of curves in gains limits how many actual curves come back.
                    actualGains = GetActualGains(deviceProgram, gains, eCurves);
                }
            }

            return actualGains;
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetInstrumentGains"/>
        /// </summary>
        public CurveCollection GetInstrumentGains(IProgramWrapper deviceProgram)
        {
            CurveCollection returnedGains = new CurveCollection();

            if (deviceProgram != null)
            {
                Ratatosk.Numeric.Curve[] compressorGain = null;

                // Reads the ReadCompressorGain property; each array element becomes one Gain
                // curve, labelled by its position.
                compressorGain = deviceProgram.GetProperty("ReadCompressorGain").Get() as Ratatosk.Numeric.Curve[];
                
                if (compressorGain != null)
                {
                    int index = 0;
                    foreach (Ratatosk.Numeric.Curve curve in compressorGain)
                    {
                        Ratatosk.Numeric.Curve ratatoskCurve = compressorGain[index];
                        DomainCurve convertedDomainCurve = CreateDomainCurveFromRatatoskCurve(ratatoskCurve, CurveType.Gain, GetInputLevelBasedOnCurveIndex(index));
                        returnedGains.Add(convertedDomainCurve);
                        index++;
                    }
                }
            }

            return returnedGains;
        }

        /// <summary>
        /// <see cref="IDeviceGains.SetProgramMPO"/>
        /// </summary>
        public void SetProgramMPO(EarSide side, DomainCurve curveMPO, int programIndex)
        {
            if (EarSideExtentions.IsMonaural(side) && curveMPO != null)
            {
                IProgramWrapper program = DevicePrograms?.GetProgram(side, programIndex);
                if (program != null && program.PropertyExist("OutputGainKneePoints"))
                {
                    // ConvertToIntegers is called on the caller's own curve before it is converted
                    // and written to OutputGainKneePoints.
                    curveMPO.ConvertToIntegers();
                    Ratatosk.Numeric.Curve ratatoskCurve = CreateRatatoskCurveFromDomainCurve(curveMPO);
                    IPropertyWrapper curveProperty = program.GetProperty("OutputGainKneePoints");
                    if (curveProperty != null)
                    {
                        // The property is written first, and the log entry follows only when a
                        // property object was returned.
                        curveProperty.Set(ratatoskCurve);
                        CyveZoLogger.Instance.Log($"MPO:: Set Property={"OutputGainKneePoints"} {side} Program={programIndex} ProgramMPO={curveMPO}", Category.Information);
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetProgramMPO"/>
        /// </summary>
        public DomainCurve GetProgramMPO(EarSide side, int programIndex)
        {
            DomainCurve mpo = null;

            if (EarSideExtentions.IsMonaural(side))
            {
                IProgramWrapper program = DevicePrograms.GetProgram(side, programIndex);
                if (program != null)
                {
                    if (program != null && program.PropertyExist("OutputGainKneePoints"))
                    {
                        IPropertyWrapper curveProperty = program.GetProperty("OutputGainKneePoints");
                        if (curveProperty != null)
                        {
                            Ratatosk.Numeric.Curve ratatoskCurve = curveProperty.Get() as Ratatosk.Numeric.Curve;
                            if (ratatoskCurve != null)
                            {
                                // Null is returned when the side is not monaural, the program or
                                // property is missing, or the value is not a single curve.
                                mpo = CreateDomainCurveFromRatatoskCurve(ratatoskCurve, CurveType.MPO, InputLevel.Unknown, true);
                            }
                        }                        
                    }
                }
            }

            return mpo;
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetProgramSatisfyCurrentGains"/>
        /// </summary>
        public CurveCollection GetProgramSatisfyCurrentGains(EarSide side, int programIndex)
        {
            CurveCollection convertedDomainCurves = new CurveCollection();

            var program = DevicePrograms.GetProgram(side, programIndex);
            if (program != null)
            {
                // The direct cast means a value of another type throws InvalidCastException
                // instead of giving null; unlike the MPO methods, no monaural check is made on the
                // side.
                Ratatosk.Numeric.Curve[] ratatoskCurves = (Ratatosk.Numeric.Curve[])program.GetProperty("ReadCurrentCompressorGain").Get();

                if (ratatoskCurves != null)
                {
                    if (ratatoskCurves.Length > 0)
                    {
                        for (int f = 0; f < ratatoskCurves.Length; f++)
                        {
                            Ratatosk.Numeric.Curve ratatoskCurve = ratatoskCurves[f];
                            // Curve f gets its input level from its position, so a fourth or later
                            // curve is labelled Unknown.
                            DomainCurve convertedDomainCurve = CreateDomainCurveFromRatatoskCurve(ratatoskCurve, CurveType.Gain, GetInputLevelBasedOnCurveIndex(f));
                            convertedDomainCurves.Add(convertedDomainCurve);
                        }
                    }
                }
            }


            return convertedDomainCurves;
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetResponses"/>
        /// </summary>
        public CurveCollection GetResponses(EarSide side, int programIndex, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            CurveCollection responses = new CurveCollection();

            var program = DevicePrograms.GetProgram(side, programIndex);
            if (program != null)
            {
                string responsePropertyName;
                // Start reads InitialResponseCurve and Current reads CurrentResponseCurve; any
                // other value, including the EndNone default, reads ResponseCurve.
                if (eCurves == SatisfyCurves.Start)
                {
                    responsePropertyName = "InitialResponseCurve";
                }
                else if (eCurves == SatisfyCurves.Current)
                {
                    responsePropertyName = "CurrentResponseCurve";
                }
                else
                {
                    responsePropertyName = "ResponseCurve";
                    
                }
                Ratatosk.Numeric.Curve[] ratatoskCurves = (Ratatosk.Numeric.Curve[])program.GetProperty(responsePropertyName).Get();

                if (ratatoskCurves != null)
                {
                    if (ratatoskCurves.Length > 0)
                    {
                        for (int i = 0; i < ratatoskCurves.Length; i++)
                        {
                            DomainCurve convertedDomainCurve = CreateDomainCurveFromRatatoskCurve(ratatoskCurves[i], CurveType.ResponseCurve, GetInputLevelBasedOnCurveIndex(i));
                            responses.Add(convertedDomainCurve);
                        }
                    }
                }
            }

            return responses;
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetMaximumStableGain"/>
        /// </summary>
        public async Task<DomainCurve> GetMaximumStableGain(EarSide side, int programIndex)
        {
            DomainCurve msgCurve = null;

            // The result must be a ProgramWrapper; a program of another IProgramWrapper type gives
            // null here and the method returns null.
            var program = DevicePrograms?.GetProgram(side, programIndex) as ProgramWrapper;
            if (program != null)
            {
                // The offline synchronization is awaited before MaximumStableGain is read, so the
                // read happens after it completes.
                await DevicePrograms.SynchronizeOffline();
                Ratatosk.Numeric.Curve ratatoskCurve = program.GetProperty("MaximumStableGain").Get() as Ratatosk.Numeric.Curve;
                if (ratatoskCurve != null)
                {
                    // The stable-gain curve is always labelled Soft, whatever the program holds.
                    msgCurve = CreateDomainCurveFromRatatoskCurve(ratatoskCurve, CurveType.MSGCurve, InputLevel.Soft);
                }
            }

            return msgCurve;
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetActualGains"/>
        /// </summary>
        public CurveCollection GetActualGains(IProgramWrapper programCommunication, CurveCollection newGains, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            CurveCollection returnedGains = new CurveCollection();

            if (programCommunication != null)
            {
                Ratatosk.Numeric.Curve[] ratatoskCurves = null;
                Ratatosk.Numeric.Curve[] compressorGain = null;
                // In Current mode the current compressor gain is only read, with no comparison or
                // rewrite.
                if (eCurves == SatisfyCurves.Current)
                {
                    compressorGain = programCommunication.GetProperty("ReadCurrentCompressorGain").Get() as Ratatosk.Numeric.Curve[];
                }
                else
                {
                    string compressorGainPropertyNameStr;
                    string readCompressorGainPropertyNameStr;

                    if(eCurves == SatisfyCurves.Start)
                    {
                        readCompressorGainPropertyNameStr = "ReadInitialCompressorGain";
                        compressorGainPropertyNameStr = "InitialCompressorGain";
                    }
                    else
                    {
                        readCompressorGainPropertyNameStr = "ReadCompressorGain";
                        compressorGainPropertyNameStr = "CompressorGain";
                    }

                    // The Read property holds the value read back from the device, and the other
                    // holds the value written; both are fetched so they can be compared.
                    ratatoskCurves = programCommunication.GetProperty(readCompressorGainPropertyNameStr).Get() as Ratatosk.Numeric.Curve[];
                    compressorGain = programCommunication.GetProperty(compressorGainPropertyNameStr).Get() as Ratatosk.Numeric.Curve[];
                    bool areCurvesEqual = AreCurvesEqual(ratatoskCurves, compressorGain);

                    // Up to five rewrites: each pass writes the read-back curves into the written
                    // property and reads both again. For example, if they match after the second
                    // write, the loop ends at the start of the third pass; if they never match,
                    // the last read values are used anyway.
                    for (int index = 0; index < 5; index++)
                    {
                        if (areCurvesEqual)
                        {
                            break;
                        }
                        programCommunication.GetProperty(compressorGainPropertyNameStr).Set(ratatoskCurves);
                        ratatoskCurves = programCommunication.GetProperty(readCompressorGainPropertyNameStr).Get() as Ratatosk.Numeric.Curve[];
                        compressorGain = programCommunication.GetProperty(compressorGainPropertyNameStr).Get() as Ratatosk.Numeric.Curve[];

                        areCurvesEqual = AreCurvesEqual(ratatoskCurves, compressorGain);
                    }
                }

                
                // One curve is returned per requested curve, indexed into the device array. When
                // the device array is null or shorter, only the curves it holds are returned.
                int j = 0;
                foreach (DomainCurve domainCurve in newGains)
                {
                    if (compressorGain == null || j >= compressorGain.Length)
                    {
                        break;
                    }
                    Ratatosk.Numeric.Curve ratatoskCurve = compressorGain[j];
                    // The returned curves come from the written property (compressorGain), not
                    // from the read-back array.
                    DomainCurve convertedDomainCurve = CreateDomainCurveFromRatatoskCurve(ratatoskCurve, CurveType.Gain, GetInputLevelBasedOnCurveIndex(j));
                    returnedGains.Add(convertedDomainCurve);
                    j++;
                }
            }

            return returnedGains;
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetCompressorGain"/>
        /// </summary>
        public CurveCollection GetCompressorGain(IProgramWrapper programCommunication)
        {
            CurveCollection returnedGains = new CurveCollection();
            
            if (programCommunication != null)
            {
                Ratatosk.Numeric.Curve[] ratatoskCurves = null;

                // Reads the written CompressorGain property directly, with no read-back
                // comparison.
                ratatoskCurves = programCommunication.GetProperty("CompressorGain").Get() as Ratatosk.Numeric.Curve[];

                if (ratatoskCurves != null)
                {
                    int index = 0;
                    foreach (Ratatosk.Numeric.Curve curve in ratatoskCurves)
                    {
                        Ratatosk.Numeric.Curve ratatoskCurve = ratatoskCurves[index];
                        DomainCurve convertedDomainCurve = CreateDomainCurveFromRatatoskCurve(ratatoskCurve, CurveType.Gain, GetInputLevelBasedOnCurveIndex(index));
                        returnedGains.Add(convertedDomainCurve);
                        index++;
                    }
                }
            }

            return returnedGains;
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetCorfigCorrectionCurve"/>
        /// </summary>
        public DomainCurve GetCorfigCorrectionCurve(EarSide side)
        {
            // Any missing link in this null-conditional chain gives a null curve, and the
            // converter then returns null.
            Ratatosk.Numeric.Curve ratatoskCurve = DevicePrograms.GetMainProgram(side)?.GetProperty("CorfigCorrectionCurve")?.Get() as Ratatosk.Numeric.Curve;
            return CreateDomainCurveFromRatatoskCurve(ratatoskCurve, CurveType.CorrectionMeasuredCurve, InputLevel.Unknown);
       
        }
        /// <summary>
        /// <see cref="IDeviceGains.GetMaximumGains"/>
        /// </summary>
        public CurveCollection GetMaximumGains(EarSide side)
        {
            CurveCollection maximumGains = new CurveCollection();

            var instrument = DeviceSession.GetHearingInstrument(side);
            if (instrument != null)
            {
                // When the instrument lacks the MaximumGain property the result is an empty
                // collection; when it has the property but no curves, the method throws instead.
                if (instrument.HearingInstrumentProperties.ContainsKey("MaximumGain"))
                {
                    Ratatosk.Product.HearingInstrumentProperty hearingInstrumentProperty = instrument.HearingInstrumentProperties["MaximumGain"];

                    Ratatosk.Numeric.Curve[] ratatoskCurves = (Ratatosk.Numeric.Curve[])hearingInstrumentProperty.Value;
                    if (ratatoskCurves != null && ratatoskCurves.Length > 0)
                    {
                        for (int i = 0; i < ratatoskCurves.Length; i++)
                        {
                            // Curve i is labelled by its position and typed as MPO.
                            DomainCurve convertedDomainCurve = CreateDomainCurveFromRatatoskCurve(ratatoskCurves[i], CurveType.MPO, GetInputLevelBasedOnCurveIndex(i));
                            convertedDomainCurve.CurveType = CurveType.MPO;
                            maximumGains.Add(convertedDomainCurve);
                        }
                    }
                    else
                    {
                        throw new Exception("There is no maximum gains property for this instrument");
                    }
                }
            }

            return maximumGains;
        }

        /// <summary>
        /// <see cref="IDeviceGains.GetBandSplitCutOffFrequencies"/>
        /// </summary>
        public Dictionary<string, int> GetBandSplitCutOffFrequencies(EarSide side)
        {
            Dictionary<string, int> cutOffFrequency = new Dictionary<string, int>();

            var instrument = DeviceSession.GetHearingInstrument(side);

            if (instrument != null)
            {
                // Only the first SoundProcessing program of the instrument is examined.
                var program = instrument.Programs.FirstOrDefault(p => p.ProgramType == Ratatosk.Product.ProgramType.SoundProcessing);

                if (program != null)
                {
                    Ratatosk.Product.BlackboardProperty blackboardProperty;

                    // The dotted property name is tried first, then the undotted one.
                    bool isFound = program.Blackboard.Properties.TryGetValue("Directionality.BandSplitCutOffFrequency", out blackboardProperty);

                    if (!isFound) //checking new name for this property
                    {
                        isFound = program.Blackboard.Properties.TryGetValue("DirectionalityBandSplitCutOffFrequency", out blackboardProperty);
                    }

                    if (isFound)
                    {
                        Object value = blackboardProperty.Value;

                        Ratatosk.Product.HearingInstrumentProperty hipPropBandsplitLevel;

                        // Three conditions must all hold: a non-null value, a BandsplitLevel
                        // property on the program, and a runtime type named System.Int32[], which
                        // is checked by comparing the type name as a string.
                        if (value != null && program.Properties.TryGetValue("Directionality.BandsplitLevel", out hipPropBandsplitLevel)  &&
                            string.Equals(value.GetType().ToString(), "System.Int32[]"))
                        {
                            int[] cutOff = (int[])value;

                            // The allowed values and the cut-off array are paired by position:
                            // with three allowed values and a three-element array, the first
                            // allowed value gets element 0, and so on. If the counts differ, only
                            // a log entry is written and the dictionary stays empty.
                            if (cutOff.Length == hipPropBandsplitLevel.AllowedValues.Length)
                            {
                                int index = 0;
                                foreach(string key in hipPropBandsplitLevel.AllowedValues)
                                {                                    
                                    // The indexer assignment overwrites, so a repeated allowed
                                    // value keeps the later cut-off.
                                    cutOffFrequency[key] = cutOff[index++];
                                }
                            }
                            else
                            {
                                CyveZoLogger.Instance.Log("RAT - BandsplitLevel enum count does not match blackboard property value count", Category.Information);
                            }
                        }
                    }
                }
            }
            return cutOffFrequency;
        }

        #region Internal methods

        /// <summary>
        /// Creates DomainCurve from an existing Ratatosk curve.
        /// Ratatosk.Numeric.Curve is of type IDictionary{double, double}
        /// </summary>
        /// <param name="ratatoskCurve">
        /// The Ratatosk.Numeric.Curve to convert.
        /// </param>
        /// <param name="type">
        /// Type of the curve.
        /// </param>
        /// <param name="level">
        /// Input level of the curve.
        /// </param>
        /// <param name="convertToIntegers">
        /// Whether the values are converted to integers.
        /// </param>
        /// <returns>
        /// The converted curve.
        /// </returns>
        internal DomainCurve CreateDomainCurveFromRatatoskCurve(Ratatosk.Numeric.Curve ratatoskCurve, CurveType type, InputLevel level = InputLevel.Unknown, bool convertToIntegers = true)
        {
            DomainCurve domainCurves = null;
            
            if (ratatoskCurve != null)
            {
                domainCurves = new DomainCurve(type, level);
                // Each frequency is truncated by the cast to short, so 1500.7 becomes the point
                // 1500, while the value is still looked up with the original double key.
                foreach (double frequency in ratatoskCurve.Frequencies)
                {
                    DomainPoint domainPoint = new DomainPoint((short)frequency, ratatoskCurve[frequency]);
                    domainCurves.CurvePoints.Add(domainPoint);
                }
                // Rounding is on by default, so callers that omit the flag get integer values.
                if (convertToIntegers)
                {
                    domainCurves.ConvertToIntegers();
                }
            }

            // A null input curve gives null, not an empty DomainCurve.
            return domainCurves;
        }

        /// <summary>
        /// Converts a DomainCurve to a Ratatosk curve.  
        /// Ratatosk.Numeric.Curve is of type IDictionary{double, double}
        /// </summary>
        /// <param name="curve">
        /// The domain curve to convert.
        /// </param>
        /// <returns>
        /// The converted curve.
        /// </returns>
        internal Ratatosk.Numeric.Curve CreateRatatoskCurveFromDomainCurve(DomainCurve curve)
        {
            Ratatosk.Numeric.Curve ratatoskCurve = null;
            
            if (curve != null)
            {
                ratatoskCurve = new Ratatosk.Numeric.Curve();
                // Only the frequencies the DomainCurve reports as assigned are copied, and each
                // becomes a double key paired with its value.
                foreach (short frequency in curve.AssignedFrequencies)
                {
                    ratatoskCurve.Pairs.Add((double)frequency, curve[frequency]);
                }
            }

            return ratatoskCurve;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Sets the desired gain curves.
        /// </summary>
        /// <param name="newGains">New gains.</param>
        /// <param name="eCurves">The ECurves.</param>
        /// <param name="programCommunication">Program Communication</param>
        private async Task SetDesiredGainCurves(EarSide side, int programIndex, CurveCollection newGains, SatisfyCurves eCurves, IProgramWrapper programCommunication)
        {
            // Convert to ratatosk curves and assign
            Ratatosk.Numeric.Curve[] curves = GetDesiredGainCurves(newGains);

            // In Current mode the existing current gains are compared with the requested ones, and
            // the offline command runs only when they differ and the program reports at least one
            // current curve; with no current curves nothing is written.
            if (eCurves == SatisfyCurves.Current)
            {
                CurveCollection gains = GetProgramSatisfyCurrentGains(side, programIndex);
                if (!gains.Equals(newGains) && gains.Any((g) => true))
                {
                    // The whole curve array is passed as the single argument of the command.
                    await programCommunication.ExecuteCommandOffline("GainCoordination.SetCurrentCompressorGain", new object[] { curves })
                        .ConfigureAwait(false);
                }
            }
            else
            {
                string propertyName;
                if (eCurves == SatisfyCurves.Start)
                {
                    propertyName = "InitialCompressorGain";
                }
                else
                {
                    propertyName = "CompressorGain";
                }

                // Start writes InitialCompressorGain and every other mode writes CompressorGain,
                // as a synchronous property set.
                programCommunication.GetProperty(propertyName).Set(curves);
            }
        }

        /// <summary>
        /// Gets the desired gain curves.
        /// </summary>
        /// <param name="newGains">New gains.</param>
        /// <returns>An array of Ratatosk.Numeric.Curve.</returns>
        private Ratatosk.Numeric.Curve[] GetDesiredGainCurves(CurveCollection newGains)
        {
            // The output array has the same length and order as the collection, so curve i of the
            // collection becomes element i.
            Ratatosk.Numeric.Curve[] ratatoskCurves = new Ratatosk.Numeric.Curve[newGains.Count];

            int count = 0;
            foreach (DomainCurve domainCurve in newGains)
            {
                // Each curve is cloned before conversion; if the clone is not a DomainCurve, the
                // cast gives null and that array slot stays null.
                DomainCurve curveClone = Utils.Clone(domainCurve) as DomainCurve;
                ratatoskCurves[count] = CreateRatatoskCurveFromDomainCurve(curveClone);
                count++;
            }

            return ratatoskCurves;
        }

        /// <summary>
        /// Gets the input level that matches the index of a gain curve.
        /// </summary>
        /// <param name="index">Index in gain curves array.</param>
        /// <returns></returns>
        private InputLevel GetInputLevelBasedOnCurveIndex(int index)
        {
            InputLevel inputLevel = InputLevel.Unknown;

            // For example, index 1 gives Medium and index 3 gives Unknown.
            switch (index)
            {
                case 0:
                    inputLevel = InputLevel.Soft;
                    break;
                case 1:
                    inputLevel = InputLevel.Medium;
                    break;
                case 2:
                    inputLevel = InputLevel.Loud;
                    break;
            }

            return inputLevel;
        }

        /// <summary>
        /// Determines if they are the same. if any of the curves are null, returns false
        /// </summary>
        /// <param name="readCompressorGain"></param>
        /// <param name="compressorGain"></param>
        /// <returns></returns>
        private bool AreCurvesEqual(Ratatosk.Numeric.Curve[] readCompressorGain, Ratatosk.Numeric.Curve[] compressorGain)
        {
            // A null read-back array counts as unequal, which keeps the retry loop in
            // GetActualGains running.
            if (readCompressorGain == null)
            {
                return false;
            }

            // Arrays of different lengths are unequal; two empty arrays of the same length are
            // equal.
            if (readCompressorGain.Length != compressorGain.Length)
            {
                return false;
            }

            bool areEqual = true;

            int index = 0;
            // The curves are compared pairwise by position, and the loop stops at the first pair
            // that differs.
            foreach (var curve in readCompressorGain)
            {
                if (index < compressorGain.Length)
                {
                    if (IsCurveEqual(compressorGain[index++], curve))
                    {
                        continue;
                    }
                }
                areEqual = false;
                break;
            }

            return areEqual;
        }

        /// <summary>
        /// Determines if both instances are not null, and are also the same values.
        /// </summary>
        /// <param name="curve1"></param>
        /// <param name="curve2"></param>
        /// <returns></returns>
        private bool IsCurveEqual(Ratatosk.Numeric.Curve curve1, Ratatosk.Numeric.Curve curve2)
        {
            bool isEqual = false;

            if (curve1 != null && curve2 != null)
            {
                // Equality is whatever Curve.Equals defines; a null on either side counts as
                // unequal, so two null entries do not match.
                if (curve1.Equals(curve2))
                {
                    isEqual = true;
                }
            }

            return isEqual;
        }

        /// <summary>
        /// Compares with the type's default equality comparer; the field is passed by ref but only
        /// read.
        /// </summary>
        private bool IsSameValue<T>(ref T field, T value)
        {
            return EqualityComparer<T>.Default.Equals(field, value);
        }
        #endregion

        /// <summary>
        /// The body is empty, so Reset in the base class, which calls Dispose, has no effect on
        /// this handler.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
