/*
 * Manages per-ear fitting data for the active product in two groups. The first group builds each
 * program's MSG curve by merging it with the product's maximum-gain curve at the lowest input
 * level, then derives the product's MSG gain clamping curve from the current program's MSG curve.
 * The second group routes feature and fitting-software data reads and writes to the Ratatosk
 * program or instrument objects, the temporary instrument, or the AlgoInfoSpace and InfoSpace
 * stores. The clamping anchor frequencies live in MsgGainClampingCurveFrequencies, a map shared
 * across calls that is filled lazily under _DFSSyncLock. Most entry points return early for
 * BOTH_EARS or NO_EARS, or while a temporary product is being created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;
using ProgramSlot = CyveZo.Fuse.Domain.ProgramSlot;

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region dFuse Calibration related methods

        
        /// <summary>
        /// Rebuilds the MSG curve of one program on one ear; nothing happens if the ear has no
        /// active product or no program in AllPrograms has this index.
        /// </summary>
        public void LoadMSGCurve(EarSide side, int ProgramIndex)
        {
            // Only a single ear can be handled, because an active product is looked up per side.
            if ((side == EarSide.BOTH_EARS) || (side == EarSide.NO_EARS))
            {
                return;
            }
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct != null)
            {
                Program program = activeProduct.AllPrograms.Find(ps => ps.ProgramIndex == ProgramIndex);
                if (program != null)
                {
                    LoadMSGCurve(activeProduct, program);
                }
            }
        }

        /// <summary>
        /// Rebuilds the MSG curves of all regular programs and of the programs held in the virtual
        /// program slots for one ear.
        /// </summary>
        public void LoadMSGCurve(EarSide side)
        {
            if ((side == EarSide.BOTH_EARS) || (side == EarSide.NO_EARS))
            {
                return;
            }
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct != null)
            {
                foreach (Program program in activeProduct.AllPrograms)
                {
                    LoadMSGCurve(activeProduct, program);
                }
                // Virtual programs are kept apart from AllPrograms, so they need a separate pass.
                foreach (ProgramSlot virtualProgram in activeProduct.VirtualPrograms)
                {
                    LoadMSGCurve(activeProduct, virtualProgram.Program);
                }
            }
        }

        /// <summary>
        /// Derives the product's MSG gain clamping curve from msgCurve, stores it on the active
        /// product and then has the product clamp its current program against it. A null or empty
        /// msgCurve stores null, which clears the clamping curve; LoadMSGCurve relies on this when
        /// no program is current.
        /// </summary>
        public void CalculateGainClampingCurve(EarSide side, SysCurve msgCurve)
        {
            if ((side == EarSide.BOTH_EARS) || (side == EarSide.NO_EARS))
            {
                return;
            }

            SysCurve clampingCurve = null;

            // Anchor frequencies are filled before the active product check, so they exist even
            // when this call returns early.
            InitializeGainClampingFrequencies();

            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct == null)
            {
                return;
            }

            // If this block fails partway, clampingCurve keeps whatever was built before the
            // exception and is still stored below.
            if (msgCurve != null && msgCurve.AssignedFrequencies.Count > 0)
            {
                try
                {
                    // Maps each anchor frequency to the nearest frequency present in the MSG
                    // curve. The mappings are collected first and written back only after the scan
                    // over the anchor keys ends.
                    Dictionary<double, double> GainClampingfMsgFrequencies = new Dictionary<double, double>();
                    foreach (double freq in MsgGainClampingCurveFrequencies.Keys)
                    {
                        // Starts the search window at 8000 Hz, so an MSG frequency only counts if
                        // it lies closer than that. If none does, the anchor maps to 0. On a tie
                        // the strict comparison keeps the earlier frequency in enumeration order,
                        // e.g. anchor 750 with MSG points 700 and 800 maps to whichever comes
                        // first.
                        double diffrence = 8000;
                        double closestFrequency = 0;
                        foreach (double curveFrequency in msgCurve.Pairs.Keys)
                        {
                            if (Math.Abs(curveFrequency - freq) < diffrence)
                            {
                                diffrence = Math.Abs(curveFrequency - freq);
                                closestFrequency = curveFrequency;
                            }
                        }
                        // Two anchors can map to the same MSG frequency; the curve then gets one
                        // point there, because the later test checks only whether a frequency
                        // appears among the mapped values.
                        GainClampingfMsgFrequencies.Add(freq, closestFrequency);
                    }

                    foreach (double key in GainClampingfMsgFrequencies.Keys)
                    {
                        MsgGainClampingCurveFrequencies[key] = GainClampingfMsgFrequencies[key];
                    }

                    //msg curve is used for clamping curve, its at 50dBSPL
                    clampingCurve = new SysCurve(CurveTypes.MaxSoundGainClamping, msgCurve.SoundInputLevel);

                    // Running minimum of MSG values since the last anchor point, capped at 132. It
                    // is reset after each anchor is written.
                    double extrapolatedValue = 132;
                    foreach (double freq in msgCurve.Pairs.Keys)
                    {
                        // MSG points below 250 Hz do not take part in clamping.
                        if (freq < 250)
                        {
                            continue;
                        }

                        double val = msgCurve[freq];
                        // Above 1000 Hz the product-specific clamping offset is added before the
                        // minimum is taken. A point at exactly 1000 Hz gets no offset.
                        if (freq > 1000)
                        {
                            val += activeProduct.ProductStore.MSGGainClampingOffset;
                        }

                        if (val < extrapolatedValue)
                        {
                            extrapolatedValue = val;
                        }

                        //add points evenly in octaves Gain Clampingg
                        if (MsgGainClampingCurveFrequencies.ContainsValue(freq))
                        {
                            // Each point is placed at the mapped MSG frequency, not at the nominal
                            // anchor. It takes the lowest value seen since the previous anchor.
                            // Example: MSG values 60 at 500, 55 at 600 and 58 at 740, with 740 the
                            // frequency mapped for 750, give a point (740, 55). Values after the
                            // last mapped frequency are dropped.
                            clampingCurve.Pairs.Add(freq, new SysCurvePoint(freq, extrapolatedValue));
                            //reset test values
                            extrapolatedValue = 132;
                        }
                    }

                    // Slope limiting runs in two passes, forward then backward. In each pass, when
                    // neighbouring points differ by more than 3 dB, the higher point is lowered to
                    // the lower one plus 3. Changes are collected from the values as they stand
                    // and applied after the pass, so one pass does not chain them.
                    List<DataHolder> diff = new List<DataHolder>();

                    //we can't have uniform slope
                    for (int i = 0; i < clampingCurve.Pairs.Count - 1; i++)
                    {
                        // Example: neighbours 70 and 60 differ by 10, so the 70 point is replaced
                        // by 63. Neighbours 60 and 62 stay as they are.
                        if (Math.Abs(clampingCurve.Pairs.Values[i].Intensity - clampingCurve.Pairs.Values[i + 1].Intensity) > 3)
                        {
                            if (clampingCurve.Pairs.Values[i].Intensity > clampingCurve.Pairs.Values[i + 1].Intensity)
                            {
                                diff.Add(new DataHolder(clampingCurve.Pairs.Keys[i], clampingCurve.Pairs.Values[i + 1].Intensity + 3));
                            }
                            else
                            {
                                diff.Add(new DataHolder(clampingCurve.Pairs.Keys[i + 1], clampingCurve.Pairs.Values[i].Intensity + 3));
                            }
                        }
                    }

                    // Points are removed and added back because the new value belongs to an
                    // existing key.
                    foreach (DataHolder data in diff)
                    {
                        clampingCurve.Pairs.Remove(data.Key);
                        clampingCurve.Pairs.Add(data.Key, new SysCurvePoint(data.Key, data.Value));
                    }

                    diff.Clear();
                    // The backward pass catches steps that the forward pass created or did not
                    // chain. For example, 70, 60, 50 becomes 63, 53, 50 after the forward pass,
                    // and the backward pass then lowers 63 to 56.
                    for (int i = clampingCurve.Pairs.Count - 1; i > 0; i--)
                    {
                        if (Math.Abs(clampingCurve.Pairs.Values[i].Intensity - clampingCurve.Pairs.Values[i - 1].Intensity) > 3)
                        {
                            if (clampingCurve.Pairs.Values[i].Intensity > clampingCurve.Pairs.Values[i - 1].Intensity)
                            {
                                diff.Add(new DataHolder(clampingCurve.Pairs.Keys[i], clampingCurve.Pairs.Values[i - 1].Intensity + 3));
                            }
                            else
                            {
                                diff.Add(new DataHolder(clampingCurve.Pairs.Keys[i - 1], ((clampingCurve.Pairs.Values[i].Intensity + 3))));
                            }
                        }
                    }

                    //do a maximum limiting
                    SysCurve limiter = activeProduct.MaximumGains.GetCurveByInputLevel(InputLevels.DB50);

                    // Applies the backward-pass changes. The limiter was fetched above, before
                    // these changes are applied.
                    foreach (DataHolder data in diff)
                    {
                        clampingCurve.Pairs.Remove(data.Key);
                        clampingCurve.Pairs.Add(data.Key, new SysCurvePoint(data.Key, ((data.Value))));
                    }

                    // Rounding happens before limiting, and the limit is taken from the product's
                    // maximum-gain curve at the 50 dB input level.
                    clampingCurve.ConvertToIntegers();
                    clampingCurve.ApplyMaxLimit(limiter);
                }
                catch (Exception e)
                {
                    // Failures are reported as critical dFuse exceptions and are not rethrown, so
                    // the assignment below still runs.
                    ExceptionHandler.HandleException(ExceptionFactory.DFuseException("Exception during calculation of MSG gain clamping curve: " + e.Message, ExceptionSeverity.Critical, 0));
                }
            }

            // Stored even when null, so a missing MSG curve removes any earlier clamping curve.
            activeProduct.MSGClampingCurve = clampingCurve;

            // apply gain clamping in case current programm curve exceeds gain clamping curve
            activeProduct.CheckAndApplyGainClamping();
        }

        /// <summary>
        /// Resets the AFX DFS feature to its default on every regular program of one ear; virtual
        /// programs are not included.
        /// </summary>
        private void ResetToDefault(EarSide side)
        {
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return;
            }
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct != null)
            {
                foreach (Program program in activeProduct.AllPrograms)
                {
                    ResetAfxDFSFeatureToDefault(program, null);
                }
            }
        }

        /// <summary>
        /// Fetches the program's MSG curve and fits it to the product's maximum gains at the lowest
        /// available input level. It then assigns the result to the program, resets the DFS feature
        /// when the curve appears or disappears, and recalculates the clamping curve for the
        /// current program. Either argument may be null; a null program still lets the trailing
        /// product checks run.
        /// </summary>
        private void LoadMSGCurve(ActiveProduct activeProduct, Program program)
        {
            if (program != null && activeProduct != null)
            {
                SysCurve msgCurve = program.LoadMsgCurve();
                if (msgCurve != null)
                {
                    CurveCollection maxGains = activeProduct.MaximumGains;

                    if (maxGains != null && maxGains.Count() > 0)
                    {
                        // The MSG curve takes the lowest input level among the maximum-gain
                        // curves, and the curve at that level becomes the reference.
                        msgCurve.SoundInputLevel = maxGains.Min(x => x.SoundInputLevel);
                        SysCurve fittingRule = maxGains.GetCurveByInputLevel(msgCurve.SoundInputLevel);

                        // The range of the raw MSG curve is captured before any reference points
                        // are added, so AdjustIntensity tests against the measured range only.
                        double firstMsgFrequency = msgCurve.Pairs.Keys.Min();
                        double lastMsgFrequency = msgCurve.Pairs.Keys.Max();

                        // Adds every reference frequency that the MSG curve lacks, with a value
                        // from AdjustIntensity.
                        foreach (double frequency in fittingRule.Pairs.Keys)
                        {
                            if (!msgCurve.Pairs.ContainsKey(frequency))
                            {
                                double value = AdjustIntensity(fittingRule, frequency, firstMsgFrequency, lastMsgFrequency, msgCurve);
                                msgCurve.Pairs.Add(frequency, new SysCurvePoint(frequency, value));
                            }
                        }

                        // Recomputes every point, including the ones just added, so each point
                        // ends up no higher than the reference curve. ToList is needed because the
                        // loop writes into Pairs.
                        foreach (double frequency in msgCurve.Pairs.Keys.ToList())
                        {
                            double value = AdjustIntensity(fittingRule, frequency, firstMsgFrequency, lastMsgFrequency, msgCurve);
                            msgCurve.Pairs[frequency] = new SysCurvePoint(frequency, value);
                        }

                        //remove frequencies above the range
                        lastMsgFrequency = fittingRule.Pairs.Keys.Max();

                        // Drops points above the highest reference frequency; the bound now comes
                        // from the reference curve, not from the MSG data.
                        foreach (double frequency in msgCurve.Pairs.Keys.Where(freq => freq > lastMsgFrequency).ToList())
                        {
                            msgCurve.Pairs.Remove(frequency);
                        }

                        // The lower bound is also taken from the reference curve.
                        firstMsgFrequency = fittingRule.Pairs.Keys.Min();

                        //remove frequencies below the range
                        foreach (double frequency in msgCurve.Pairs.Keys.Where(freq => freq < firstMsgFrequency).ToList())
                        {
                            msgCurve.Pairs.Remove(frequency);
                        }

                        // The 1000 Hz point is removed and the gap around it is filled with NaN
                        // points for Prepare.
                        msgCurve.Pairs.Remove(1000);

                        // Finds the nearest keys on each side of 1000 Hz. If either side is empty,
                        // the sentinel defaults make the fill loop below run zero times.
                        double firstMsgCurveFrequencyEntry = msgCurve.Pairs.Keys.Where(key => key < 1000).DefaultIfEmpty(double.MaxValue).Max();
                        double lastMsgCurveFrequencyEntry = msgCurve.Pairs.Keys.Where(key => key > 1000).DefaultIfEmpty(double.MinValue).Min();
                        // Inserts NaN points every 10 Hz strictly between the two neighbours.
                        // Example: keys 750 and 1500 give new points at 760, 770 and so on up to
                        // 1490.
                        for (double freq = firstMsgCurveFrequencyEntry + 10; freq < lastMsgCurveFrequencyEntry; freq += 10)
                        {
                            msgCurve.Pairs.Add(freq, new SysCurvePoint(freq, double.NaN));
                        }

                        msgCurve.Prepare();
                    }
                }

                // True only when the presence of an MSG curve changes: none before and one now, or
                // the reverse. A curve that is merely replaced does not reset the feature.
                bool reset = (program.MSGCurve == null && msgCurve != null) || (program.MSGCurve != null && msgCurve == null);

                program.MSGCurve = msgCurve;

                if (reset)
                {
                    ResetAfxDFSFeatureToDefault(program, null);
                }
                // Only the current program's curve drives the clamping curve; other programs just
                // store theirs.
                if (activeProduct.CurrentProgram == program)
                {
                    CalculateGainClampingCurve(activeProduct.EarSide, program.MSGCurve);
                }
            }

            if (activeProduct != null)
            {
                // With no current program, an existing clamping curve is cleared by passing null.
                if (activeProduct.CurrentProgram == null && activeProduct.MSGClampingCurve != null)
                {
                    CalculateGainClampingCurve(activeProduct.EarSide, null);
                }
                // Enables or disables initial fitting for all programs depending on whether this
                // program now has an MSG curve.
                if (activeProduct.InitFreeManager != null && program != null)
                { 
                    activeProduct.InitFreeManager.SetEnabledStatusForAllPrograms((program.MSGCurve != null),activeProduct);
                }
               
            }
            
        }

        /// <summary>
        /// Gives the value for one frequency of the merged MSG curve. Below the first MSG frequency
        /// the reference value is used as is. Between the first and last MSG frequency the value is
        /// the lower of reference and MSG. Above the last one it is the lower of the reference and
        /// the last MSG value. Example: with MSG data from 500 to 4000 Hz, 250 Hz takes the
        /// reference value, and 6000 Hz takes min(reference at 6000, MSG at 4000).
        /// </summary>
        private double AdjustIntensity(SysCurve maxGain, double frequency, double firstMsgFrequency, double lastMsgFrequency, SysCurve msgCurve)
        {
            double value = maxGain[frequency];
            if (frequency >= firstMsgFrequency)
            {
                value = Math.Min(maxGain[frequency], msgCurve[frequency]);
            }
            // Overrides the previous branch because every frequency above the last MSG frequency
            // also passes the first test.
            if (frequency > lastMsgFrequency)
            {
                value = Math.Min(maxGain[frequency], msgCurve[lastMsgFrequency]);
            }

            return value;
        }

        /// <summary>
        /// Fills the anchor frequencies once under _DFSSyncLock. The mapped values start at 0 and
        /// are overwritten by CalculateGainClampingCurve. A null map is left alone.
        /// </summary>
        private void InitializeGainClampingFrequencies()
        {
            lock (_DFSSyncLock)
            {
                if (MsgGainClampingCurveFrequencies != null && MsgGainClampingCurveFrequencies.Count == 0)
                {
                    MsgGainClampingCurveFrequencies.Add(250, 0);
                    MsgGainClampingCurveFrequencies.Add(500, 0);
                    MsgGainClampingCurveFrequencies.Add(750, 0);
                    MsgGainClampingCurveFrequencies.Add(1000, 0);
                    MsgGainClampingCurveFrequencies.Add(1500, 0);
                    MsgGainClampingCurveFrequencies.Add(2000, 0);
                    MsgGainClampingCurveFrequencies.Add(3000, 0);
                    MsgGainClampingCurveFrequencies.Add(4000, 0);
                    MsgGainClampingCurveFrequencies.Add(6000, 0);
                }
            }
        }



        #endregion

        #region set and get feature related methods

        /// <summary>
        /// Sets one feature on one program by its Ratatosk id. When the feature belongs to the TSG
        /// group and the program exposes Tsg.OutputCurve, the output curve is read before and after
        /// the write. If it differs, the domain program's TSG output curve is rebuilt from the
        /// device curve.
        /// </summary>
        public void SetFeatureOnProgram(EarSide side, int programIndex, string feature, object featureValue)
        {
            if (IsTempProductCreationInProgress)
            {
                return;
            }
            IRatatoskProgram programCommunication = GetProgramObject(side, programIndex);
            if (programCommunication != null)
            {
                // for safe output remember old output curve
                Ratatosk.Numeric.Curve obj_safeOutput = null;
                if ((feature.StartsWith(TSG)) && (programCommunication.DoesPropertyExistOnProgram("Tsg.OutputCurve")))
                {
                    obj_safeOutput = programCommunication.GetPropertyObject("Tsg.OutputCurve").Get() as Ratatosk.Numeric.Curve;
                }

                // set the not in TSG output curve affected feature
                SetFeatureOnProgram(side, programCommunication, programIndex, feature, featureValue);

                if (obj_safeOutput != null) // check for updating changed security curve
                {
                    Ratatosk.Numeric.Curve obj_changedSafeOutput = programCommunication.GetPropertyObject("Tsg.OutputCurve").Get() as Ratatosk.Numeric.Curve;
                    // Only a changed curve is copied into the domain program; an unchanged one
                    // leaves the domain program untouched.
                    if (!obj_safeOutput.Equals(obj_changedSafeOutput)) // curve changed, then update TSG per program built in curves
                    {
                        Program program = GetDomainProgram(side, programIndex);
                        if (program != null)
                        {
                            SysCurve newSoc = new SysCurve(obj_changedSafeOutput.Pairs.ToCurvePairs(), CurveTypes.Tsg);
                            program.SetupTsgOutputCurve(newSoc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the device's current Tsg.OutputCurve into the matching domain program
        /// unconditionally. Nothing happens if the property, its value or the domain program is
        /// missing.
        /// </summary>
        private void UpdateTsgCurveInDomainProgram(EarSide side, int programIndex)
        {
            IRatatoskProgram programCommunication = GetProgramObject(side, programIndex);
            if ((programCommunication != null) && (programCommunication.DoesPropertyExistOnProgram("Tsg.OutputCurve")))
            {
                IRatatoskProperty featureCommand = programCommunication.GetPropertyObject("Tsg.OutputCurve");
                if (featureCommand != null)
                {
                    Ratatosk.Numeric.Curve obj_ratatoskCurve = featureCommand.Get() as Ratatosk.Numeric.Curve;

                    if (obj_ratatoskCurve != null)
                    {
                        Program program = GetDomainProgram(side, programIndex);
                        if (program != null)
                        {
                            SysCurve newSoc = new SysCurve(obj_ratatoskCurve.Pairs.ToCurvePairs(), CurveTypes.Tsg);
                            program.SetupTsgOutputCurve(newSoc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the RatatoskID of the feature value when the value is an IFeatureValue, and the
        /// raw value otherwise.
        /// </summary>
        public void SetFeatureOnProgram(EarSide side, int programIndex, IFeature feature)
        {
            if (IsTempProductCreationInProgress)
            {
                return;
            }

            if (feature == null)
            {
                return;
            }

            IFeatureValue featVal = feature.Value as IFeatureValue;
            if (featVal == null)
            {
                SetFeatureOnProgram(side, programIndex, feature.RatatoskID, feature.Value);
            }
            else
            {
                SetFeatureOnProgram(side, programIndex, feature.RatatoskID, featVal.RatatoskID);
            }
        }

        /// <summary>
        /// Writes one property on a program object if it exists and is enabled, and synchronizes
        /// only when the value actually changed. Disabled or missing properties are silently
        /// skipped.
        /// </summary>
        private void SetFeatureOnProgram(EarSide side, IRatatoskProgram programCommunication, int programIndex, string feature, object featureValue)
        {
            if (IsTempProductCreationInProgress)
            {
                return;
            }

            if (programCommunication != null && programCommunication.DoesPropertyExistOnProgram(feature))
            {
                IRatatoskProperty featureCommand = programCommunication.GetPropertyObject(feature);
                IRatatoskProperty featureNaturalSoundCommand = null;

                if (featureCommand.IsEnabled())
                {
                    // due to the server side implementation natural sound set to "Off" for strong level resets the level range >5dB to 5dB 
                    // depending on the order of properties Natural Sound and Level. If Natural Sound is set to "Off" before Level then it is not possible to
                    // define a range bigger 5dB
                    // so if Natural Sound is set to "Off" then we remember the Level value and set the level range to 5dB at the same time, after setting
                    // Natural Sound to "Off" we set in the next step Level to the rememberd value
                    object levelFeatureValue = null;
                    // The workaround only runs when Natural Sound is set to "Off" while the
                    // modulation level is not already "Off". The level value is kept in
                    // levelFeatureValue for the restore below.
                    if (feature.Equals(RatFeatureIDTSGNaturalSound) && featureValue.ToString().Equals("Off"))
                    {
                        levelFeatureValue = programCommunication.GetPropertyObject(RatFeatureIDTSGModulationLevel).Get();
                        if (levelFeatureValue != null && !levelFeatureValue.ToString().Equals("Off"))
                        {
                            featureNaturalSoundCommand = programCommunication.GetPropertyObject(RatFeatureIDTSGModulationLevel);
                            featureNaturalSoundCommand.Set("Off");
                        }
                    }

                    // The value is read after the possible level change, so the comparison sees
                    // the device state at that point.
                    object curValue = programCommunication.GetPropertyObject(feature).Get();

                    if (!IsSameValue(ref curValue, featureValue))
                    {
                        featureCommand.Set(featureValue);

                        // take care about refreshing the property beause of 
                        // natatosk bugs we need to syncronisize after setting the both properties

                        if (featureNaturalSoundCommand != null)
                        {
                            // During the workaround only the program object is synchronized;
                            // otherwise the full program sync runs.
                            programCommunication.SynchronizeWithoutTimer();
                        }
                        else
                        {
                            SynchronizeProgram(side, programIndex);
                        }
                    }

                    // Restores the remembered level even when Natural Sound was already at the
                    // requested value, then synchronizes again.
                    if (featureNaturalSoundCommand != null)
                    {
                        featureNaturalSoundCommand.Set(levelFeatureValue);
                        programCommunication.SynchronizeWithoutTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same feature to each regular program of one ear; virtual programs are not
        /// included.
        /// </summary>
        public void SetFeatureOnAllPrograms(EarSide side, string featureID, object featureValueID)
        {
            if (IsTempProductCreationInProgress)
            {
                return;
            }
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct != null)
            {
                foreach (Program program in activeProduct.AllPrograms)
                {
                    SetFeatureOnProgram(side, program.ProgramIndex, featureID, featureValueID);
                }
            }
        }

        /// <summary>
        /// Returns null when the program object or the property is missing, so a null result does
        /// not tell these cases apart from a null value.
        /// </summary>
        public object GetFeatureOnProgram(EarSide side, int programIndex, string FeatureId)
        {
            object returnValue = null;

            IRatatoskProgram programCommunication = GetProgramObject(side, programIndex);

            if (programCommunication != null && programCommunication.DoesPropertyExistOnProgram(FeatureId))
            {
                returnValue = programCommunication.GetPropertyObject(FeatureId).Get();
            }

            return returnValue;
        }

        /// <summary>
        /// Writes one instrument-level property when it exists and is enabled, refreshes any
        /// dependent cached values, and synchronizes the current program.
        /// </summary>
        private void SetInstrumentFeature(EarSide side, IRatatoskProduct instrument, string FeatureId, object FeatureValueID)
        {
            // While a temporary product is being created, only DeviceCalibrationSetup passes
            // through.
            if (IsTempProductCreationInProgress && FeatureId != "DeviceCalibrationSetup")
            {
                return;
            }

            if (instrument != null && instrument.DoesPropertyExistOnHI(FeatureId))
            {
                IRatatoskProperty featureCommand = instrument.GetPropertyObject(FeatureId);

                if (featureCommand.IsEnabled())
                {
                    object curValue = instrument.GetPropertyObject(FeatureId).Get();
                    // DeviceCalibrationSetup is written even when the device already holds the
                    // same value.
                    if (!IsSameValue(ref curValue, FeatureValueID) || (FeatureId == "DeviceCalibrationSetup"))
                    {
                        featureCommand.Set(FeatureValueID);

                        // Dependent properties are refreshed before the program sync.
                        UpdateDependentProperties(side, instrument, FeatureId);
                        //dataloggingparameters reset on instrument, do not synchronize as it would reset our parameters that shall be written to instrument on download.
                        if (!FeatureId.Contains(DataLogging))
                        {
                            int currentProgram = GetCurrentProgramIndex(side);
                            SynchronizeProgram(side, currentProgram);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads features related to Satisfy feature from product and updates the cached data.
        /// This should be performed after calls to product to set these features have been made.
        /// </summary>
        /// <param name="side">The side event is triggered for</param>
        /// <param name="product">The instrument</param>
        /// <param name="FeatureId">The identifier of the feature that was just set</param>
        private void UpdateDependentProperties(EarSide side, IRatatoskProduct product, string FeatureId)
        {
            // Only writes to Satisfy.Duration, Satisfy.Progress or Satisfy.Enabled trigger the
            // refresh, and only when both the device and the cached HIFeatures have
            // Satisfy.RemainingDuration.
            if (FeatureId == "Satisfy.Duration" || FeatureId == "Satisfy.Progress" || FeatureId == "Satisfy.Enabled")
            {
                if (product.DoesPropertyExistOnHI("Satisfy.RemainingDuration"))
                {
                    IRatatoskProperty featureCommand = product.GetPropertyObject("Satisfy.RemainingDuration");
                    ActiveProduct activeProduct = _Session.GetActiveProduct(side);
                    if (activeProduct != null && activeProduct.HIFeatures.ContainsKey("Satisfy.RemainingDuration"))
                    {
                        object curValue = activeProduct.HIFeatures["Satisfy.RemainingDuration"].Value;
                        object newValue = featureCommand.Get();
                        if (!IsSameValue(ref curValue, newValue))
                        {
                            // Update the ActiveProduct
                            activeProduct.HIFeatures["Satisfy.RemainingDuration"].Value = newValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the short/long event features of the volume and push buttons on the temporary instrument.
        /// </summary>
        public void SetTempInstrumentFeature(EarSide side, string FeatureId, object FeatureValueID)
        {
            // Any other feature id is ignored without error.
            if (FeatureId != "Os.VolumeUpShortEvent" &&
                FeatureId != "Os.VolumeDownShortEvent" &&
                FeatureId != "Os.ButtonShortEvent" &&
                FeatureId != "Os.ButtonLongEvent")
            {
                return;
            }

            IRatatoskProduct instrument = GetTempInstrumentObject(side);

            SetTempInstrumentFeature(side, instrument, FeatureId, FeatureValueID);
        }

        /// <summary>
        /// Writes to the temporary instrument skip dependent-property updates and synchronization,
        /// unlike SetInstrumentFeature.
        /// </summary>
        private void SetTempInstrumentFeature(EarSide side, IRatatoskProduct instrument, string FeatureId, object FeatureValueID)
        {
            if (instrument != null && instrument.DoesPropertyExistOnHI(FeatureId))
            {
                IRatatoskProperty featureCommand = instrument.GetPropertyObject(FeatureId);

                if (featureCommand.IsEnabled())
                {
                    object curValue = instrument.GetPropertyObject(FeatureId).Get();
                    if (!IsSameValue(ref curValue, FeatureValueID) || (FeatureId == "DeviceCalibrationSetup"))
                    {
                        featureCommand.Set(FeatureValueID);
                    }
                }
            }
        }

        public void SetInstrumentFeature(EarSide side, string FeatureId, object FeatureValueID)
        {
            IRatatoskProduct instrument = GetInstrumentObject(side);
            SetInstrumentFeature(side, instrument, FeatureId, FeatureValueID);
        }

        /// <summary>
        /// Sends the RatatoskID of the feature value when the value is an IFeatureValue, and the
        /// raw value otherwise.
        /// </summary>
        public void SetInstrumentFeature(EarSide side, IFeature feature)
        {
            if (feature == null)
            {
                return;
            }

            IFeatureValue featVal = feature.Value as IFeatureValue;
            if (featVal == null)
            {
                SetInstrumentFeature(side, feature.RatatoskID, feature.Value);
            }
            else
            {
                SetInstrumentFeature(side, feature.RatatoskID, featVal.RatatoskID);
            }
        }

        /// <summary>
        /// Returns null when no instrument object exists or the property is absent.
        /// </summary>
        public object GetInstrumentFeature(EarSide side, string FeatureId)
        {
            object returnValue = null;

            IRatatoskProduct instrument = GetInstrumentObject(side);

            if (instrument != null && instrument.DoesPropertyExistOnHI(FeatureId))
            {
                returnValue = instrument.GetPropertyObject(FeatureId).Get();
            }

            return returnValue;
        }

        /// <summary>
        /// method to test if property exists on current instrument state
        /// </summary>
        /// <param name="featureId"></param>
        public bool HasFeatureOnProgram(EarSide side, string featureId, int programIndex)
        {
            bool result = false;
            IRatatoskProgram program = GetProgramObject(side, programIndex);

            if (program != null)
            {
                result = program.DoesPropertyExistOnProgram(featureId);
            }

            return result;
        }


        /// <summary>
        /// method to test if property exists on current instrument state
        /// </summary>
        /// <param name="featureId"></param>
        public bool HasFeatureOnInstrument(EarSide side, string featureId)
        {
            bool result = false;
            IRatatoskProduct product = GetInstrumentObject(side);

            if (product != null)
            {
                result = product.DoesPropertyExistOnHI(featureId);
            }

            return result;
        }

        /// <summary>
        /// method to test if property exists on temporary instrument state
        /// </summary>
        /// <param name="featureId"></param>
        public bool HasFeatureOnTempInstrument(EarSide side, string featureId)
        {
            bool result = false;
            IRatatoskProduct product = GetTempInstrumentObject(side);

            if (product != null)
            {
                result = product.DoesPropertyExistOnHI(featureId);
            }

            return result;
        }

        /// <summary>
        /// Stores a fitting-software data item for one ear. If the instrument has a property with
        /// this id, it is written there; otherwise it goes to AlgoInfoSpace. Independently, a
        /// connected instrument with a non-empty serial number also gets the item in InfoSpace
        /// under that serial. Nothing is stored when there is no instrument object.
        /// </summary>
        public void SetFittingSoftWareDataItem(EarSide side, string featureId, object featurevalue)
        {
            IRatatoskProduct obj_algoHi = GetInstrumentObject(side);
            if (obj_algoHi != null)
            {
                // if the featuer id also exitst on the instrument -> set instrument feature
                if (obj_algoHi.DoesPropertyExistOnHI(featureId))
                {
                    // the instrument expects the reset date as UTC date time
                    if ((featureId == "FittingSoftwareData.ADLResetDate") && (featurevalue.GetType() == typeof(DateTimeOffset)))
                    {
                        // The ADL reset date is converted to a UTC DateTime only when the value is
                        // a DateTimeOffset; other types are passed through unchanged.
                        DateTimeOffset dateTimeOffset = (DateTimeOffset)featurevalue;
                        DateTime newResetDate = dateTimeOffset.UtcDateTime; 
                        
                        SetInstrumentFeature(side, obj_algoHi, featureId, newResetDate);
                    }
                    else
                    {
                        SetInstrumentFeature(side, obj_algoHi, featureId, featurevalue);
                    }
                }
                else
                {
                    // set item on instance object state
                    AlgoInfoSpace.SetFittingSoftWareDataItem(side, featureId, featurevalue);
                }

                // if instrument is connected -> set value real online 
                if (obj_algoHi.IsConnected)
                {
                    // Online storage is keyed by serial number, so a missing serial skips it.
                    string serial = obj_algoHi.GetIdentificationField(IdentificationInfo.SerialNumber) as string;
                    if (!string.IsNullOrEmpty(serial))
                    {
                        InfoSpace.SetFittingSoftWareDataItem(serial, featureId, featurevalue);
                    }
                }
            }
        }

        /// <summary>
        /// Program-level variant of the fitting-software item write. A program property with this
        /// id is written directly, otherwise AlgoInfoSpace stores it for the program index. If no
        /// program object exists, nothing is stored locally, but the online write to InfoSpace
        /// still happens for a connected instrument.
        /// </summary>
        public void SetFittingSoftWareDataItem(EarSide side, int programIndex, string featureId, object featureValue)
        {
            IRatatoskProduct obj_algoHi = GetInstrumentObject(side);
            if (obj_algoHi != null)
            {
                IRatatoskProgram programCommunication = GetProgramObject(side, programIndex);
                if (programCommunication != null)
                {
                    // if the featuer id also exitst on the instrument -> set instrument feature
                    if (programCommunication.DoesPropertyExistOnProgram(featureId))
                    {
                        SetFeatureOnProgram(side, programCommunication, programIndex, featureId, featureValue);
                    }
                    else
                    {
                        // set item on instance object state
                        AlgoInfoSpace.SetFittingSoftWareDataItem(side, featureId, featureValue, programIndex);
                    }
                }

                // if instrument is connected -> set value real online 
                if (obj_algoHi.IsConnected)
                {
                    string serial = obj_algoHi.GetIdentificationField(IdentificationInfo.SerialNumber) as string;
                    if (!string.IsNullOrEmpty(serial))
                    {
                        InfoSpace.SetFittingSoftWareDataItem(serial, featureId, programIndex, featureValue);
                    }
                }
            }
        }

        /// <summary>
        /// Reads from InfoSpace by serial number unless the serial is empty or InfoSpace says
        /// AlgoInfoSpace data must be used; in those cases the ear's AlgoInfoSpace is read. No
        /// connection is required.
        /// </summary>
        public object GetFittingSoftWareDataItem(EarSide side, string serialNumber, string featureId)
        {
            object value = null;
            // we need to use instance state while client device manager is running or not all required features defined -> we can't use all overrides
            if (!String.IsNullOrEmpty(serialNumber) && !InfoSpace.ShouldUseAlgoInfoSpaceData(serialNumber))
            {
                value = InfoSpace.GetFittingSoftWareDataItem(serialNumber, featureId);
            }
            else
            {
                value = AlgoInfoSpace.GetFittingSoftWareDataItem(side, featureId);
            }
            return value;
        }

        /// <summary>
        /// Returns null unless the ear's instrument object exists and is connected. Then it chooses
        /// between InfoSpace and AlgoInfoSpace the same way as the serial-number overload.
        /// </summary>
        public object GetFittingSoftWareDataItem(EarSide side, string featureId)
        {
            object value = null;

            IRatatoskProduct obj_algoHi = GetInstrumentObject(side);
            if (obj_algoHi != null && obj_algoHi.IsConnected)
            {
                string serialNumber = obj_algoHi.GetIdentificationField(IdentificationInfo.SerialNumber) as string;
                if (!string.IsNullOrEmpty(serialNumber) && !InfoSpace.ShouldUseAlgoInfoSpaceData(serialNumber))
                {
                    value = InfoSpace.GetFittingSoftWareDataItem(serialNumber, featureId);
                }
                else
                {
                    value = AlgoInfoSpace.GetFittingSoftWareDataItem(side, featureId);
                }
            }
            return value;
        }

        /// <summary>
        /// Program-level read. With checkConnected set to false it also runs without a connected
        /// instrument, or with none at all.
        /// </summary>
        public object GetFittingSoftWareDataItem(EarSide side, string featureId, int programIndex, bool checkConnected = true)
        {
            object value = null;
            
            IRatatoskProduct obj_algoHi = GetInstrumentObject(side);
            if (!checkConnected || (obj_algoHi != null && obj_algoHi.IsConnected))
            {
                // The null-conditional call leaves the serial null when there is no instrument,
                // which sends the read to AlgoInfoSpace.
                string serialNumber = obj_algoHi?.GetIdentificationField(IdentificationInfo.SerialNumber) as string;
                if (!string.IsNullOrEmpty(serialNumber) && !InfoSpace.ShouldUseAlgoInfoSpaceData(serialNumber))
                {
                    value = InfoSpace.GetFittingSoftWareDataItem(serialNumber, featureId, programIndex);
                }
                else
                {
                    value = AlgoInfoSpace.GetFittingSoftWareDataItem(side, featureId, programIndex);
                }
            }
            return value;
        }

        #endregion
        
        /// <summary>
        /// Treats two coupler value strings as the same when both contain the same marker: "2CC",
        /// "711" or "NONE". The ToUpper calls make the markers uppercase, and Contains is
        /// case-sensitive, so "NONE" matches but "None" does not. Empty or null input returns
        /// false.
        /// </summary>
        private bool IsSameCouplerValue(string currentValueSet, string allowedValue)
        {
            bool isCouplerValue = false;

            if (!string.IsNullOrEmpty(currentValueSet) && !string.IsNullOrEmpty(allowedValue))
            {
                if ((currentValueSet.Contains("2CC".ToUpper()) && allowedValue.Contains("2CC".ToUpper())) ||
                    (currentValueSet.Contains("711".ToUpper()) && allowedValue.Contains("711".ToUpper())) ||
                    (currentValueSet.Contains("None".ToUpper()) && allowedValue.Contains("None".ToUpper())))
                {
                    isCouplerValue = true;
                }
            }

            return isCouplerValue;
        }
    }
}
