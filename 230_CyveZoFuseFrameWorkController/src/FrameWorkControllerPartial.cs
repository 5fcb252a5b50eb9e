/*
 * Moves hearing-instrument data between the device-side Ratatosk objects and the domain
 * ActiveProduct and Program objects. The device-side objects come from GetInstrumentObject and
 * GetProgramObject. A coupler change is written to the device, and the correction curve the device
 * then reports is read back and passed to the active product. UpdateCouplerConfigFromDevice works
 * the other way, bringing the session coupler type into line with what the device holds. Gain
 * writes run in a fixed order in SetGain: validate the curves, write the desired curves, read back
 * the settled gains, refresh the domain program, then synchronize. Reads pair device curves with
 * the caller's input levels by position. MPO writes store on the domain program the value the
 * device actually kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk.Numeric;
using CurveTypes = CyveZo.Fuse.Common.CurveTypes;

namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    /// Class : FrameWorkController
    /// Description : Partial class that implements Device IO specific functionality methods
    /// NOTE:-
    /// We should try to avoid exceptions Handling in following Framework controller Device I/O methods
    /// 1) GetDeviceMPO
    /// 2) GetInstrumentObject
    /// 3) GetProgramObject
    /// 4) GetDeviceMPO
    /// 5) GetActualGains
    /// 6) GetGain
    /// 7) GetActualMPO
    /// 8) ValidateCurves
    /// reason being performance improvement during fit
    /// Framework Implementation (see regions) :
    ///  Session
    ///  DataActions
    /// </summary>
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Session
        /// <summary>
        /// Set Physical Properties
        /// Note : This method is for features belongs to tabs CorfigCurve, or features only from program independent part
        /// In addition it does not depends on fitting rules
        /// </summary>
        /// <param name="side"> side of the instrument</param>
        /// <param name="featureId">Identifier of feature</param>
        /// <param name="featurevalue">Value of feature</param>
        public void SetPhysicalPropertiesFeature(EarSide side, string featureId, object featurevalue)
        {
            // This check comes before the instrument lookup, so no device property is read or
            // written while the flag is set.
            if (this.IsTempProductCreationInProgress)
            {
                // Skip device set on the Product. 
                // Product will be set when the fitting is finished and the actual product is saved. 
                return;
            } 
            // Get Instrument object from registered Ratatosk List (Common lookup  container
            var productObject = this.GetInstrumentObject(side);
            // With no instrument for the side the call does nothing. Only the two feature ids
            // tested below are handled; any other featureId is ignored without error.
            if (productObject != null)
            {
                if (featureId == "CorfigConfiguration" || featureId == "VentConfiguration")
                {
                    // The feature id is also the device property name. The as-cast yields null for
                    // any other object type, and the null check below then skips all work.
                    IRatatoskProperty ratatoskProperty = productObject.GetPropertyObject(featureId) as IRatatoskProperty;
                    ActiveProduct activeProduct = this._Session.GetActiveProduct(side);
                    if (ratatoskProperty != null && activeProduct != null)
                    {
                        if (featureId == "CorfigConfiguration")
                        {
                            // Maps the incoming value to the property's full allowed-value name. A
                            // null or empty result means the value is not accepted, so nothing is
                            // set and the correction curve is left alone.
                            string allowedValue = ratatoskProperty.GetFullNameFromAllowedValues(featureId, featurevalue.ToString());
                            if (!string.IsNullOrEmpty(allowedValue))
                            {
                                Curve initialCouplerCurve = null;
                                Curve finalCouplerCurve = null;
                                string initialCoupler = ratatoskProperty.Get() as string;
                                // If the device already holds the requested full name, the method
                                // returns before any Set, so an unchanged coupler costs only these
                                // two reads.
                                if (initialCoupler == allowedValue) return;
                                // The correction curve is captured before the Set so the loop
                                // below can tell when the device has produced a new one.
                                initialCouplerCurve =
                                    productObject.GetPropertyObject("CorfigCorrectionCurve")
                                        .Get() as Curve;  
                                {
                                    ratatoskProperty.Set(featurevalue);

                                    bool gotCouplerCorrections = false;
                                    // When vent validation applies and IsSameCouplerValue accepts
                                    // the upper-cased old and new names as the same coupler, the
                                    // loop is skipped. finalCouplerCurve then stays null and the
                                    // active product receives no curve.
                                    if (
                                        activeProduct.ProductStore
                                            .ShouldValidateVent && IsSameCouplerValue(initialCoupler.ToUpper(), allowedValue.ToUpper()))
                                    {
                                        gotCouplerCorrections = true;
                                    }

                                    // Reads at most five times, like the settling loop in
                                    // GetActualGains, until the device reports a
                                    // CorfigCorrectionCurve that differs from the one read before
                                    // the coupler was set. Only a matching coupler name under
                                    // ShouldValidateVent skips the loop. If the device never
                                    // changes the curve, the last curve read is used.
                                    int couplerReadCount = 0;
                                    while (!gotCouplerCorrections && couplerReadCount++ < 5)
                                    {
                                        finalCouplerCurve =
                                            productObject.GetPropertyObject("CorfigCorrectionCurve")
                                                .Get() as Curve;
                                        // The loop ends on the first read that differs from the
                                        // captured curve, so finalCouplerCurve then holds that new
                                        // curve.
                                        gotCouplerCorrections = !IsCurveEqual(initialCouplerCurve, finalCouplerCurve);
                                    }

                                    SysCurve couperCurve = null;
                                    if (finalCouplerCurve != null)
                                    {
                                        // The device curve is wrapped as an Offset-type SysCurve
                                        // before it is handed to the active product.
                                        couperCurve = new SysCurve(
                                            finalCouplerCurve.Pairs.ToCurvePairs(),
                                            CurveTypes.Offset);
                                        activeProduct.SetCouplerCorfigFromInstrument(couperCurve);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // VentConfiguration is written as given, with no allowed-value
                            // translation. The active product's responses are reloaded right
                            // after, so they are computed against the new vent.
                            ratatoskProperty.Set(featurevalue);
                            activeProduct.ReloadResponses();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get Two CC Coupler OffSet Curve
        /// </summary>
        /// <param name="side">which ear coupler OffSet get</param>
        /// <param name="powerLevelConfigure">select power Level for fine tuning curve</param>
        /// <returns>SysCurve object</returns>
        public SysCurve GetTwoCCCouplerOffsetCurve(EarSide side, string powerLevelConfigure)
        {
            // Stays null when the side has no instrument. Otherwise the device product builds the
            // 2cc coupler curve for the given power level string.
            SysCurve twoCCCoupler = null;
            var productObject = GetInstrumentObject(side);
            if (productObject != null)
            {
                twoCCCoupler = productObject.Get2ccCorfigCurve(powerLevelConfigure);
            }
            return twoCCCoupler;
        }
        
        /// <summary>
        /// Update the configurations that are possibly changed from the ratatosk itself 
        /// This method will be called after the device is fully loaded
        /// </summary>
        /// <param name="side"></param>
        private void UpdateCouplerConfigFromDevice(EarSide side)
        {
            // Reads the coupler configuration the device reports and maps it to a CouplerType
            // preference. When that differs from the session's type, it selects the matching
            // feature value and updates the session and the fitting rules. Whenever the guards
            // pass, it then pushes the device's correction curve to the active product.
            object currentConfigurationInHI = null;
            IRatatoskProduct productObject = GetInstrumentObject(side);
            if (productObject != null)
            {
                IRatatoskProperty ratatoskProperty =
                    productObject.GetPropertyObject("CorfigConfiguration") as IRatatoskProperty;
                ActiveProduct activeProduct = this._Session.GetActiveProduct(side);
                if (ratatoskProperty != null && activeProduct != null)
                {
                    // A null feature, a missing CouplerType preference or an empty device value
                    // makes the check below skip all synchronisation.
                    Feature coupler = activeProduct.HIFeatures["CorfigConfiguration"];
                    PreferenceEnum couplerPref = this._Session.FindPreference("CouplerType") as PreferenceEnum;
                    currentConfigurationInHI = ratatoskProperty.Get();
                    if (coupler != null && couplerPref != null &&
                        (currentConfigurationInHI != null &&
                         !string.IsNullOrEmpty(currentConfigurationInHI.ToString())))
                    {
                        string couplerDescription = string.Empty;
                        {
                            string correctionConfiguration = currentConfigurationInHI.ToString().ToUpper();
                            // This starting value is overwritten in every branch below.
                            PreferenceValue couplerType = Session.Instance.CouplerType;
                            // Matching is a substring test on the upper-cased device value. A
                            // value containing "2CC" maps to TwoCCGain and one containing "711"
                            // maps to Clinical. Any other non-empty value maps to Unknown with the
                            // description "NONE". Because "2CC" is tested first, a value
                            // containing both strings maps to TwoCCGain.
                            if (correctionConfiguration.Contains("2CC"))
                            {
                                couplerType = couplerPref[CouplerTypes.TwoCCGain.ToString()];
                                couplerDescription = "2CC".ToUpper();
                            }
                            else if (correctionConfiguration.Contains("711"))
                            {
                                couplerType = couplerPref[CouplerTypes.Clinical.ToString()];
                                couplerDescription = "711".ToUpper();
                            }
                            else
                            {
                                couplerType = couplerPref[CouplerTypes.Unknown.ToString()];
                                couplerDescription = "None".ToUpper();
                            }

                            // Session state changes only when the mapped preference differs by ID
                            // from the current session coupler type. couplerDescription is always
                            // non-empty at this point.
                            if (couplerType != null && couplerType.ID != Session.Instance.CouplerType.ID &&
                                !string.IsNullOrEmpty(couplerDescription))
                            {
                                // Takes the first feature value whose upper-cased RatatoskID
                                // contains the description. When none matches, FirstOrDefault
                                // returns a default pair whose Key is null, and nothing is
                                // changed.
                                var selectedConfig =
                                    coupler.Values.FirstOrDefault(
                                        v => v.Value.RatatoskID.ToUpper().Contains(couplerDescription));
                                if (selectedConfig.Key != null)
                                {
                                    coupler.Value = selectedConfig.Value;
                                    Session.Instance.CouplerType = couplerType;
                                    // The preference ID is parsed back into CouplerTypes. This
                                    // works because the preference was looked up by the enum's own
                                    // name above. Enum.Parse throws for a name that is not in the
                                    // enum.
                                    CouplerTypes ct =
                                        (CouplerTypes)Enum.Parse(typeof(CouplerTypes),
                                            Session.Instance.CouplerType.ID);
                                    // The fitting rule manager is told the new coupler type for
                                    // this side, with true passed as the third argument.
                                    this._Session.FittingRuleManager.SetCouplerType(side, ct, true);
                                }
                            }
                        }

                        // This runs whether or not the coupler type changed, so the active product
                        // receives the device's current correction curve whenever the device
                        // returns one.
                        Curve corfigCorrectionCurve = null;
                        corfigCorrectionCurve =
                            productObject.GetPropertyObject("CorfigCorrectionCurve").Get() as Curve;
                        SysCurve couperCurve = null;
                        if (corfigCorrectionCurve != null)
                        {
                            couperCurve = new SysCurve(corfigCorrectionCurve.Pairs.ToCurvePairs(),
                                CurveTypes.Offset);
                            activeProduct.SetCouplerCorfigFromInstrument(couperCurve);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the default equality comparer for T, so Equals overrides are honoured and two nulls
        /// compare equal. The ref parameter is only read.
        /// </summary>
        private bool IsSameValue<T>(ref T field, T value)
        {
                return EqualityComparer<T>.Default.Equals(field, value);
        }
        #endregion Session

        #region Data Actions
        /// <summary>
        /// GetProgramResponses method will return the client responses for the specified program
        /// </summary>
        /// <param name="programIndex"></param>
        /// <param name="side">EarSide</param>
        /// <param name="eCurves"></param>
        /// <param name="inputlevels"></param>
        /// <returns>CurveCollection</returns>
        public CurveCollection GetProgramResponses(EarSide side,int programIndex, List<InputLevels> inputlevels, SatisfyCurves eCurves = SatisfyCurves.Both)
        { 
            // An empty collection is returned when the program or instrument is missing, or when
            // the device returns no response curves.
            CurveCollection responses = new CurveCollection();
            //Ratatask driver syntax looks for real device object to perform these operations.
            IRatatoskProgram programCommunication = GetProgramObject(side, programIndex);
            IRatatoskProduct instrument = GetInstrumentObject(side);
            SysCurve couplerCorrection = null;
            if (programCommunication != null && instrument!=null)
            {
                string reponseCurveIdentifier;
                // Start reads the initial responses and Current reads the current ones. Both, or
                // any other value, reads the plain ResponseCurve.
                switch (eCurves)
                {
                        case SatisfyCurves.Start:
                        reponseCurveIdentifier = "InitialResponseCurve";
                        break;
                        case SatisfyCurves.Current:
                        reponseCurveIdentifier = "CurrentResponseCurve";
                        break;
                    default:
                        reponseCurveIdentifier = "ResponseCurve";
                        break;
                }

                // This is a direct cast, so a non-array value throws while null passes to the
                // check below.
                Curve[] Responses = (Curve[])programCommunication.GetPropertyObject(reponseCurveIdentifier).Get();
                if (Responses != null && Responses.Count() > 0)
                {
                    if (this._Session.CouplerType != null)
                    {
                        // The vent correction is subtracted unless the coupler is Unknown and vent
                        // corrections are enabled. With no session coupler type, no correction is
                        // applied at all.
                        if (!(this._Session.CouplerType.ID == CouplerTypes.Unknown.ToString() &&
                              this._Session.ApplyVentCorrections == true))
                        {
                            if (instrument.DoesPropertyExistOnHI("VentCorrectionCurve"))
                            {
                                Curve vcurve = instrument.GetPropertyObject("VentCorrectionCurve").Get() as Curve;
                                if (vcurve != null)
                                {
                                    couplerCorrection = new SysCurve(vcurve.Pairs.ToCurvePairs());
                                }
                            }
                        }
                    }
                    //NOTE: The curve type should come from the instrument
                    for (int input = 0; input < inputlevels.Count(); input++)
                    {
                        // Device curves pair with input levels by position, so Responses must hold
                        // at least as many curves as inputlevels has entries. Extra device curves
                        // are ignored. For example, three input levels use Responses[0] to
                        // Responses[2].
                        SysCurve sysCurve = new SysCurve(Responses[input].Pairs.ToCurvePairs(), CurveTypes.Response,
                            inputlevels[input]);
                        if (couplerCorrection != null)
                        {
                            // The correction is subtracted before rounding, so the rounding
                            // applies to the corrected values.
                            sysCurve.Subtract(couplerCorrection);
                        }
                        sysCurve.ConvertToIntegers();
                        responses.Add(sysCurve);
                    }
                }
            }//object null check
            return responses;            
        }

        public CurveCollection GetProgramSatisfyCurrentGains(EarSide side,int programIndex, List<InputLevels> inputlevels)
        {
            // Reads ReadCurrentCompressorGain and wraps each curve as a Gain SysCurve for the
            // input level at the same index, rounded to integers. The result is empty when the
            // program or instrument is missing or the device returns nothing.
            CurveCollection satisfyCurrentGains = new CurveCollection();
            IRatatoskProgram program = GetProgramObject(side ,programIndex);
            IRatatoskProduct instrument = GetInstrumentObject(side);
            if (program != null && instrument!=null)
            {
                Curve[] readSatisfyGains =
                    (Curve[])program.GetPropertyObject("ReadCurrentCompressorGain").Get();
                if (readSatisfyGains != null && readSatisfyGains.Count() > 0)
                {
                    for (int i = 0; i < inputlevels.Count(); i++)
                    {
                        SysCurve sysCurve = new SysCurve(readSatisfyGains[i].Pairs.ToCurvePairs(),
                            CurveTypes.Gain, inputlevels[i]);
                        sysCurve.ConvertToIntegers();
                        satisfyCurrentGains.Add(sysCurve);
                    }
                }
            }
            return satisfyCurrentGains;
        }
        /// <summary>
        /// ConvertToIntegers
        /// </summary>
        /// <param name="curves"></param>
        private void ConvertToIntegers(ref Curve[] curves)
        {
            // Rounds every value of every curve in place. The rounded values are built in a
            // SortedList copy first, so the curve's own Pairs are not enumerated while they are
            // being written. Math.Round uses midpoint-to-even by default, so 2.5 becomes 2 and 3.5
            // becomes 4. The array must not be null.
            for (int index = 0; index < curves.Length; index++)
            {
                Curve curve = curves[index];
                SortedList<double, double> pairs = new SortedList<double, double>(curve.Pairs);
                foreach (KeyValuePair<double, double> values in curve.Pairs)
                {
                    pairs[values.Key] = Math.Round(values.Value);
                }
                foreach (KeyValuePair<double, double> rounded in pairs) curve[rounded.Key] = rounded.Value;
            }
        }
        /// <summary>
        /// A very special method allows some values to settle (equaliza) in the HI. 
        /// </summary>
        /// <param name="newGains"></param>
        /// <returns></returns>
        private CurveCollection GetActualGains(IRatatoskProgram programCommunication, CurveCollection newGains, SatisfyCurves eCurves = SatisfyCurves.Both)
        {
            // For Current, the current compressor gain is read once with no settling. For Start or
            // Both, the device's read-back gain is compared with the compressor gain. While they
            // differ, the read-back values are written back into the compressor property and both
            // are read again, up to five times.
            CurveCollection actualGains = new CurveCollection();
            if (programCommunication != null) 
            {
                Curve[] readVals = null;
                Curve[] settledValues = null;
                if (eCurves == SatisfyCurves.Current)
                {
                    settledValues = programCommunication.GetPropertyObject("ReadCurrentCompressorGain").Get() as Curve[];
                    ConvertToIntegers(ref settledValues);
                }
                else
                {
                    string readCompressorIdentifier;
                    string compressorIdentifier;

                    if (eCurves == SatisfyCurves.Start)
                    {
                        readCompressorIdentifier = "ReadInitialCompressorGain";
                        compressorIdentifier = "InitialCompressorGain";
                    }
                    else
                    {
                        readCompressorIdentifier = "ReadCompressorGain";
                        compressorIdentifier = "CompressorGain";
                    }
                      
                    readVals = programCommunication.GetPropertyObject(readCompressorIdentifier).Get() as Curve[];
                    ConvertToIntegers(ref readVals);
                    settledValues = programCommunication.GetPropertyObject(compressorIdentifier).Get() as Curve[];
                    ConvertToIntegers(ref settledValues);
                    bool equal = AreCurvesEqual(readVals, settledValues);
                    // If the first comparison already matches, nothing is written. Otherwise each
                    // of at most five rounds does one Set and two Gets, so the worst case is five
                    // writes.
                    for (int nCount = 0; nCount < 5; nCount++)
                    {
                        if (equal) break;
                        programCommunication.GetPropertyObject(compressorIdentifier).Set(readVals);
                        readVals = programCommunication.GetPropertyObject(readCompressorIdentifier).Get() as Curve[];
                        settledValues =
                            programCommunication.GetPropertyObject(compressorIdentifier).Get() as Curve[];
                        equal = AreCurvesEqual(readVals, settledValues);
                    }
                }

                //Note: The Input Levels must match here. No question. 
                //optimization of getting curve value from the instrument, we should get all as like below
                int i = 0;
                foreach (SysCurve curve in newGains)
                {
                    // One output curve is built per newGains entry. It takes settledValues by
                    // position and the input level from that entry. The result comes from
                    // settledValues, not readVals, so settledValues needs at least newGains.Count
                    // curves.
                    SysCurve finalCurve = new SysCurve(settledValues[i++].Pairs.ToCurvePairs(),
                        CurveTypes.Gain, curve.SoundInputLevel);
                    actualGains.Add(finalCurve);
                }
            }
            return actualGains;
        }

        
        /// <summary>
        /// Reads gains once with no settling. Start reads InitialCompressorGain, Current reads
        /// ReadCurrentCompressorGain, and any other value reads CompressorGain. The curves are not
        /// rounded, and they pair with inputlevels by position.
        /// </summary>
        private CurveCollection GetGain(IRatatoskProgram programCommunication, List<InputLevels> inputlevels, SatisfyCurves eCurves = SatisfyCurves.Both)
        {
            CurveCollection actualGains = new CurveCollection();
            if (programCommunication != null)
            {
                string compressorIdentifier = "CompressorGain";
                if (eCurves == SatisfyCurves.Start)
                {
                    compressorIdentifier = "InitialCompressorGain";
                }
                else
                {
                    if (eCurves == SatisfyCurves.Current)
                    {
                        compressorIdentifier = "ReadCurrentCompressorGain";
                    }
                }
                Curve[] settledValues =
                    programCommunication.GetPropertyObject(compressorIdentifier).Get() as Curve[];
                for (int i = 0; i < inputlevels.Count(); i++)
                {
                    SysCurve finalCurve = new SysCurve(settledValues[i].Pairs.ToCurvePairs(),
                        CurveTypes.Gain, inputlevels[i]);
                    actualGains.Add(finalCurve);
                }
            } //object null check 
            return actualGains;
        }

        #endregion Data Actions

        #region MPO

        /// <summary>
        /// Returns a collection with one MPO curve read from OutputGainKneePoints. An empty
        /// collection is returned only when there is no program object.
        /// </summary>
        private CurveCollection GetActualMPO(IRatatoskProgram programCommunication)
        {
            CurveCollection actualMPO = new CurveCollection();
            if (programCommunication != null)
            {
                SysCurve finalCurve = new SysCurve(
                    (programCommunication.GetPropertyObject("OutputGainKneePoints").Get() as Curve).Pairs.ToCurvePairs(),
                    CurveTypes.MPO);
                actualMPO.Add(finalCurve);
            }
            return actualMPO;
        }

        #endregion MPO

        /// <summary>
        /// Utility function to validate the curves. 
        /// We have a problem in the HI settling sometimes of omitting channels. We have to take care of this issue by creating curves for those channels here. 
        /// NOTE - This will impact performance (most cases - performance issue we need to remove the usage) - but we do not have any alternative approach for the HI settling problem
        /// </summary>
        /// <param name="curves"></param>
        private void ValidateCurves(ref CurveCollection curves)
        {
            // A single curve with no assigned frequencies is enough to replace the whole
            // collection. Each new curve keeps the old curve's frequency keys, type and input
            // level, with 0 passed as the last constructor argument. The ref parameter lets the
            // caller's variable point to the new collection. Otherwise the collection is left as
            // it was.
            bool channelsMissingInHI = false;
            foreach (SysCurve curve in curves)
            {
                if (curve.AssignedFrequencies.Count == 0)
                {
                    channelsMissingInHI = true;
                    break;
                }
            }

            if (channelsMissingInHI)
            {
                CurveCollection validCurves = new CurveCollection();
                foreach (SysCurve curve in curves)
                {
                    SysCurve cval = new SysCurve(curve.Pairs.Keys.ToArray(), curve.Type, curve.SoundInputLevel, 0);
                    validCurves.Add(cval);
                }
                curves = validCurves;
            }
        }

        /// <summary>
        /// Set Gains for current program in hearing instrument and Desired State
        /// </summary>
        /// <param name="side">Which side of the ear the curves should be changed </param>
        /// <param name="programIndex">The index of the current program</param>
        /// <param name="newGains">New Gain Values</param>
        /// <param name="eCurves"></param>
        public void SetGain(EarSide side,int programIndex, CurveCollection newGains, SatisfyCurves eCurves = SatisfyCurves.Both)
        {
            // Any exception in the sequence, including the ArgumentException for an empty
            // collection, is caught and passed to ExceptionHandler.HandleException.
            try
            {
                // Get Program object from registered Ratatosk List Common lookup container
                IRatatoskProgram programCommunication = GetProgramObject(side, programIndex);
                if (programCommunication != null)
                {
                    // The emptiness check runs only after a program object is found. When there is
                    // no program, an empty collection returns without error.
                    if (newGains.Any() == false) throw new ArgumentException("CurveCollection is not valid", "newGains");

                    // Validation runs before the write, so the device and the read-back both see
                    // the replaced curves when any channel was missing.
                    ValidateCurves(ref newGains);
                    SetDesiredGainCurves(side, programIndex, newGains, eCurves, programCommunication);

                    // The read-back follows the write, and the domain refresh uses the read-back
                    // values, so the Program reflects what the device kept rather than what was
                    // requested.
                    CurveCollection readActualGains = GetActualGains(programCommunication, newGains, eCurves);
                    RefreshDomainProgramGains(side, programIndex, newGains, eCurves, programCommunication, readActualGains);

                    SynchronizeProgram(side, programIndex);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// With no domain program, nothing is refreshed. Start replaces SatisfyStartGains and
        /// re-reads current satisfy gains only when the start gains changed. Current replaces
        /// SatisfyCurrentGains when changed and always re-reads the start gains. Both replaces
        /// Gains when changed and always re-reads current satisfy gains. In each case responses are
        /// reloaded for the chosen curve set.
        /// </summary>
        private void RefreshDomainProgramGains(EarSide side, int programIndex, CurveCollection newGains, SatisfyCurves eCurves, IRatatoskProgram programCommunication, CurveCollection readActualGains)
        {
            Program program =
                GetDomainProgram(side, programIndex);
            if (program != null)
            {
                if (eCurves == SatisfyCurves.Start)
                {
                    if (program.SatisfyStartGains.Equals(readActualGains) == false)
                    {
                        program.SatisfyStartGains = readActualGains;
                        RefreshSatisfyCurrentGains(side, programIndex, newGains, program);
                    }
                }
                else
                {
                    if (eCurves == SatisfyCurves.Current)
                    {
                        if (program.SatisfyCurrentGains.Equals(readActualGains) == false)
                        {
                            program.SatisfyCurrentGains = readActualGains;
                        } //second data, satisfy starting gains
                        RefreshSatisfyStartGains(newGains, programCommunication, program);
                    }
                    else
                    {
                        if (program.Gains.Equals(readActualGains) == false)
                        {
                            program.Gains = readActualGains;
                        }
                        //first data, gains
                        RefreshSatisfyCurrentGains(side, programIndex, newGains, program);
                    }
                }
                program.ReloadResponses(eCurves);
            }
        }
        

        /// <summary>
        /// For Current, the curves go through an offline GainCoordination command. This is sent
        /// only when the device's current gains differ from newGains and the device returned some
        /// gains. For Start and Both, the compressor property is set directly.
        /// </summary>
        private void SetDesiredGainCurves(EarSide side, int programIndex, CurveCollection newGains, SatisfyCurves eCurves , IRatatoskProgram programCommunication)
        {
            Curve[] desiredGangCurves = GetDesiredGainCurves(newGains);
            if (eCurves == SatisfyCurves.Current)
            {
                CurveCollection currentGangValues = GetProgramSatisfyCurrentGains(side, programIndex, newGains.GetInputLevels());
                if (!currentGangValues.Equals(newGains) && currentGangValues.Any())
                {
                    programCommunication.ExecuteCommandOffline("GainCoordination.SetCurrentCompressorGain", new object[] { desiredGangCurves });
                }
            }
            else
            {
                string compressorIdentifier;
                if (eCurves == SatisfyCurves.Start)
                {
                    compressorIdentifier = "InitialCompressorGain";
                }
                else
                {
                    compressorIdentifier = "CompressorGain";
                }
                programCommunication.GetPropertyObject(compressorIdentifier).Set(desiredGangCurves);
            }
        }


        /// <summary>
        /// Any 8000 Hz point is removed from the caller's curves themselves, not from the clone, so
        /// newGains also loses it. Each curve is then cloned, rounded and wrapped as a device
        /// Curve, keeping the order of newGains. For example, a curve with points up to 8000 Hz
        /// reaches the device without its 8000 Hz point.
        /// </summary>
        private static Curve[] GetDesiredGainCurves(CurveCollection newGains)
        {
            Curve[] wantedRatatoskCurves = new Curve[newGains.Count];
            int i = 0;
            foreach (SysCurve systemCurve in newGains)
            {
                if (systemCurve.Pairs.ContainsKey(8000))
                {
                    systemCurve.Pairs.Remove(8000);
                }
                //Note: The curve types should come from the instrument
                SysCurve integerroundedCurve = systemCurve.Clone();
                integerroundedCurve.ConvertToIntegers();
                wantedRatatoskCurves[i] = new Curve(integerroundedCurve.Pairs.ToCurvePairs());
                i++;
            }
            return wantedRatatoskCurves;
        }

        private void RefreshSatisfyStartGains(CurveCollection newGains, IRatatoskProgram programCommunication, Program program)
        {
            // Uses the settling read for the start gains, which may write to InitialCompressorGain
            // before the values are compared with the program.
            CurveCollection readActualGains = GetActualGains(programCommunication, newGains, SatisfyCurves.Start);
            if (program.SatisfyStartGains.Equals(readActualGains) == false)
            {
                program.SatisfyStartGains = readActualGains;
            }
        }


        /// <summary>
        /// Current satisfy gains are re-read only when the instrument has a Satisfy.Enabled
        /// property and it reads true. Without the property, the program is left unchanged.
        /// </summary>
        private void RefreshSatisfyCurrentGains(EarSide side, int programIndex, CurveCollection newGains, Program program)
        {
            bool isSatisfyApplied = false;
            IRatatoskProduct productObject = GetInstrumentObject(side);
            if (productObject.DoesPropertyExistOnHI("Satisfy.Enabled"))
            {
               isSatisfyApplied= (bool) productObject.GetPropertyObject("Satisfy.Enabled").Get();
            }

            if (isSatisfyApplied)
            {
                CurveCollection readSatisfyGains = GetProgramSatisfyCurrentGains(side,programIndex, newGains.GetInputLevels());
                if (program.SatisfyCurrentGains.Equals(readSatisfyGains) == false)
                {
                    program.SatisfyCurrentGains = readSatisfyGains;
                }
            }
        }
        
        /// <summary>
        /// Set MPO for current program in hearing instrument
        /// </summary>
        /// <param name="side">Which ear side</param>
        /// <param name="programIndex">index of the current program</param>
        /// <param name="newMPO">MPO Value to set</param>
        public void SetMPO(EarSide side,int programIndex, CurveCollection newMPO)
        {
            // Takes the MPO curve from newMPO and rounds it in place. It writes the curve to
            // OutputGainKneePoints, then reads back the value the device keeps. That value is
            // stored on the domain program only if it differs from what was sent. The program is
            // synchronized afterwards in either case.
            IRatatoskProgram programCommunication = GetProgramObject(side, programIndex);
            if (programCommunication != null)
            {
                SysCurve mpoCurve = newMPO.GetCurveByType(CurveTypes.MPO);
                mpoCurve.ConvertToIntegers();
                Curve ratatosKMPOCurve = new Curve(mpoCurve.Pairs.ToCurvePairs());
                IRatatoskProperty mpoProperty =
                    programCommunication.GetPropertyObject("OutputGainKneePoints") as IRatatoskProperty;
                if (mpoProperty != null)
                {
                    mpoProperty.Set(ratatosKMPOCurve);
                }
                
                Program program = GetDomainProgram(side, programIndex);
                if (program != null)
                {
                    // The value read back here may differ from what was written. That difference
                    // is the only case in which the domain MPO is replaced.
                    Curve actualShavedMPO = mpoProperty.Get() as Curve;
                    CurveCollection mpo = new CurveCollection();
                    // Actual shaved MPO set on the device.
                    SysCurve finalCurve = new SysCurve(actualShavedMPO.Pairs.ToCurvePairs(), CurveTypes.MPO, mpoCurve.SoundInputLevel);
                    // If the device kept exactly the rounded curve, program.MPO is not reassigned.
                    if (finalCurve.Equals(mpoCurve) == false)
                    {
                        mpo.Clear();
                        mpo.Add(finalCurve);
                        program.MPO = mpo;
                    }

                }                
                SynchronizeProgram(side, programIndex);
            }
        }


        /// <summary>
        /// Get Device MPO (in desired state)
        /// </summary>
        /// <param name="instrument">Instance of proxy object to get MPO from </param>
        /// <returns>curveCollection object with single value</returns>
        private CurveCollection GetDeviceMPO(IRatatoskProduct instrument)
        {
            // Creates a temporary program on the instrument to read the MPO. The finally block
            // deletes it whether the read succeeded or threw. Exceptions are passed to
            // ExceptionHandler, and the method then returns whatever was collected, which may be
            // empty.
            IRatatoskProgram Device = null;
            CurveCollection deivceMPO = new CurveCollection();
            try
            {
                if (instrument != null)
                {
                    Device = instrument.CreateProgram();
                    if (Device != null)
                    {
                        double[] frequencies = null;
                        Curve mpoCurve = null;
                        // The raw property gives MPO values with no frequencies attached. They are
                        // paired by position with DefaultGainFrequencies, so the first value goes
                        // to the first default frequency, and so on.
                        if (Device.DoesPropertyExistOnProgram("RawMaximumOutputGainKneePoints"))
                        {
                            // The device provides the shavedDefaultMpo for this frequencies - which we then just set into mpo curve
                            frequencies = Device.GetPropertyObject("RawMaximumOutputGainKneePoints").Get() as double[];
                            mpoCurve = new Curve();

                            // To get the shaved MPO we need to create a curve with the following frequencies
                            if (frequencies.Length == FittingRuleConstants.DefaultGainFrequencies.Length)
                            {
                                int i = 0;
                                foreach (double freq in FittingRuleConstants.DefaultGainFrequencies)
                                {
                                    mpoCurve[freq] = frequencies[i++];
                                }
                            }
                            else
                            {
                                // A count mismatch throws here. The catch below handles it, so the
                                // caller receives an empty collection.
                                throw new DFuseException("PopulateMaxMPOValues: Number of frequencies do not match expected value.", ExceptionSeverity.Warning, -1);
                            }
                        }
                        else
                        {
                            mpoCurve = Device.GetPropertyObject("OutputGainKneePoints").Get() as Curve;
                        }

                        // A missing or empty curve leaves the collection empty. Otherwise it holds
                        // exactly one MPO curve.
                        if (mpoCurve != null && mpoCurve.Pairs.Count > 0)
                            deivceMPO.Add(new SysCurve(mpoCurve.Pairs.ToCurvePairs(), CurveTypes.MPO));                        
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                if (Device != null)
                {
                    Device.Delete();
                }
                Device = null;
            }
            return deivceMPO;
        }

        /// <summary>
        /// Get Device MPO (in desired state)
        /// </summary>
        /// <returns>curveCollection object with single value</returns>
        public CurveCollection GetDeviceMPO(EarSide side)
        {
            // Looks up the instrument for the side. With no instrument, the overload below returns
            // an empty collection.
            IRatatoskProduct instrument = GetInstrumentObject(side);
            return GetDeviceMPO(instrument);
        }
    }
}
