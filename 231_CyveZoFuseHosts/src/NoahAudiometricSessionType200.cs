/*
 * Parses a type-200 audiometric session from bytes into one left and one right Audiogram, and also
 * sets the inherited headphone, speech curve and word recognition fields. ReadAudiograms
 * deserializes the bytes into _TAudioSession and then runs the tone threshold, MCL, UCL and speech
 * readers in that order. The tone readers turn each usable entry into a SysCurve through
 * GetCurveFromAudioSession and route it by signal output to an ear. Insert-phone entries marked
 * with a user transducer and an aided condition are stored as in-situ curves through the Set…Curve
 * methods rather than as conventional ones. Sound-field and insert-phone outputs are accepted in
 * more places than air-conduction output alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse2.Noah4Host;

namespace CyveZo.Fuse.Hosts
{
    /// <summary>
    /// The parsed session and the results written to inherited fields remain on the instance
    /// between calls.
    /// </summary>
    public class NoahAudiometricSessionType200 : NoahAudiometricSession
    {
        #region Private Variables
        /// <summary>
        /// Assigned at the start of each ReadAudiograms call; every private reader reads from it.
        /// </summary>
        private TAudioSession200 _TAudioSession;
        #endregion

        #region Methods

        /// <summary>
        /// Returns an empty list for null input or when anything inside the try throws; otherwise
        /// it returns the left audiogram followed by the right one.
        /// </summary>
        public override List<Audiogram> ReadAudiograms(byte[] byteArray)
        {
            List<Audiogram> audiograms = new List<Audiogram>();

            if (byteArray == null)
            {
                return audiograms;
            }
            try
            {
                // The readers below all depend on this field, so it must be assigned before any of
                // them runs.
                _TAudioSession = byteArray.ToTAudioSession200();

                Audiogram leftAudiogram = new Audiogram(EarSide.LEFT_EAR);
                Audiogram rightAudiogram = new Audiogram(EarSide.RIGHT_EAR);

                // Read the Tone Audiogram
                GetToneAudiograms(ref leftAudiogram, ref rightAudiogram);
                // Read The MCL
                GetMCLAudiograms(ref leftAudiogram, ref rightAudiogram);
                // Read The UCL
                GetUCLAudiograms(ref leftAudiogram, ref rightAudiogram);
                // Read the Speech Results
                ReadTestSpeechResults();
              
                // Computed only after the tone, MCL and UCL readers have set the curves that
                // HasConventionalData inspects.
                leftAudiogram.UsingHostAudiogram = leftAudiogram.HasConventionalData();
                rightAudiogram.UsingHostAudiogram = rightAudiogram.HasConventionalData();

                // Package the Fuse Return
                audiograms.Add(leftAudiogram);
                // Both adds come last, so an exception earlier leaves the list empty even if
                // headphone or speech fields were already changed.
                audiograms.Add(rightAudiogram);
            }
            catch (Exception ex)
            {
                // The exception is passed on to ExceptionHandler and not rethrown, so the caller
                // gets no signal beyond the list contents.
                ExceptionHandler.HandleException(ex);
                // Exception handled....
            }
            return audiograms;
        }

        /// <summary>
        /// Gets the tone audiograms.
        /// </summary>
        private void GetToneAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if ((leftAudiogram == null) || (rightAudiogram == null))
            {
                return;
            }

            // Entries with no signal output, or whose curve comes back null, are skipped before
            // routing.
            foreach (TToneAudiogram200 audiogram in _TAudioSession.ToneTHRAudiogram)
            {
                TSignalOutput transducer = audiogram.MeasCondition.SignalOutput1;
                if (transducer == TSignalOutput.so_NoSignalOutput)
                {
                    continue;
                }

                SysCurve curve = GetCurveFromAudioSession(audiogram);
                if (curve == null)
                {
                    continue;
                }
                switch (transducer)
                {
                    case TSignalOutput.so_IPL:
                        // Left insert-phone entries count as in-situ only when TransType1 is
                        // TT_User1 and Condition1 is hc_Aided1. The right side checks TT_User2
                        // instead.
                        if ((audiogram.MeasCondition.TransType1 == TTransType.TT_User1) && (audiogram.MeasCondition.Condition1 == THICondition.hc_Aided1))
                        {
                            curve.Type = CurveTypes.InSituAirConduction;
                            leftAudiogram.SetInSituACCurve(curve);
                        }
                        else
                        {
                            // Only this conventional insert-phone branch can change
                            // LeftHeadPhones, and it only ever sets InsertPhones, so an earlier
                            // value is otherwise kept.
                            if (audiogram.MeasCondition.TransType1 == TTransType.TT_EARTONE3A)
                            {
                                LeftHeadPhones = AudiometerHeadPhones.InsertPhones;
                            }
                            curve.Type = CurveTypes.AirConduction;
                            leftAudiogram.SetConventionalACCurve(curve);
                        }
                        break;
                    // Left headphone output always goes to the conventional AC curve; the in-situ
                    // path applies only to insert phones.
                    case TSignalOutput.so_ACL:
                        curve.Type = CurveTypes.AirConduction;
                        leftAudiogram.SetConventionalACCurve( curve);
                        break;
                    // Bone conduction is assigned directly, so the last usable BCL entry replaces
                    // any earlier one.
                    case TSignalOutput.so_BCL:
                        curve.Type = CurveTypes.BoneConduction;
                        leftAudiogram.BoneConduction = curve;
                        break;
                    case TSignalOutput.so_IPR:
                        // This mirrors the left case, with TT_User2 marking a right in-situ
                        // measurement.
                        if ((audiogram.MeasCondition.TransType1 == TTransType.TT_User2) && (audiogram.MeasCondition.Condition1 ==  THICondition.hc_Aided1))
                        {
                            curve.Type = CurveTypes.InSituAirConduction;
                            rightAudiogram.SetInSituACCurve(curve);
                        }
                        else
                        {
                            if (audiogram.MeasCondition.TransType1 == TTransType.TT_EARTONE3A)
                            {
                                RightHeadPhones = AudiometerHeadPhones.InsertPhones;
                            }
                            curve.Type = CurveTypes.AirConduction;
                            rightAudiogram.SetConventionalACCurve(curve);
                        }
                        break;
                    case TSignalOutput.so_ACR:
                        curve.Type = CurveTypes.AirConduction;
                        rightAudiogram.SetConventionalACCurve(curve );
                        break;
                    case TSignalOutput.so_BCR:
                        curve.Type = CurveTypes.BoneConduction;
                        rightAudiogram.BoneConduction = curve;
                        break;
                    default:
                        // Outputs such as sound field are not used for thresholds and are skipped.
                        continue;
                }
            }
        }

        /// <summary>
        /// Gets the MCL audiograms.
        /// </summary>
        private void GetMCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if ((leftAudiogram == null) || (rightAudiogram == null))
            {
                return;
            }

            // MCL entries from sound field, headphone and insert-phone outputs all go to
            // MostComfortable. Because this is a plain assignment, the last usable entry for each
            // ear wins.
            foreach (TToneAudiogram200 audiogram in _TAudioSession.ToneMCLAudiogram)
            {
                TSignalOutput transducer = audiogram.MeasCondition.SignalOutput1;
                if (transducer == TSignalOutput.so_NoSignalOutput)
                {
                    continue;
                }
                SysCurve curve = GetCurveFromAudioSession(audiogram);
                if (curve == null)
                {
                    continue;
                }

                // Every MCL curve gets the same type, with no in-situ case.
                curve.Type = CurveTypes.MCL;

                switch (transducer)
                {
                    case TSignalOutput.so_FFL:
                    case TSignalOutput.so_ACL:
                    case TSignalOutput.so_IPL:
                        leftAudiogram.MostComfortable = curve;
                        break;
                    case TSignalOutput.so_FFR:
                    case TSignalOutput.so_ACR:
                    case TSignalOutput.so_IPR:
                        rightAudiogram.MostComfortable = curve;
                        break;
                    default:
                        continue;
                }
            }
        }


        /// <summary>
        /// Gets the UCL audiograms.
        /// </summary>
        private void GetUCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if ((leftAudiogram == null) || (rightAudiogram == null))
            {
                return;
            }

            foreach (TToneAudiogram200 audiogram in _TAudioSession.ToneUCLAudiogram)
            {
                TSignalOutput transducer = audiogram.MeasCondition.SignalOutput1;
                if (transducer == TSignalOutput.so_NoSignalOutput)
                {
                    continue;
                }
                SysCurve curve = GetCurveFromAudioSession(audiogram);
                if (curve == null)
                {
                    continue;
                }

                // The curve type is chosen per branch here, because in-situ UCL curves use
                // InSituUCL while the rest use LDL.
                switch (transducer)
                {
                    case TSignalOutput.so_IPL:
                        // The same TT_User1 and hc_Aided1 test as for thresholds decides whether a
                        // left UCL curve is in-situ.
                        if ((audiogram.MeasCondition.TransType1 == TTransType.TT_User1) && (audiogram.MeasCondition.Condition1 ==  THICondition.hc_Aided1))
                        {
                            curve.Type = CurveTypes.InSituUCL;
                            leftAudiogram.SetInSituLDLCurve(curve);
                        }
                        else
                        {
                            curve.Type = CurveTypes.LDL;
                            leftAudiogram.SetConventionalLDLCurve(curve);
                        }
                        break;
                    // Sound-field and headphone UCL entries are always treated as conventional.
                    case TSignalOutput.so_FFL:
                    case TSignalOutput.so_ACL:
                        curve.Type = CurveTypes.LDL;
                        leftAudiogram.SetConventionalLDLCurve(curve);
                        break;
                    case TSignalOutput.so_IPR:
                        // The right side needs TT_User2 with hc_Aided1 to count as in-situ.
                        if ((audiogram.MeasCondition.TransType1 == TTransType.TT_User2) && (audiogram.MeasCondition.Condition1 ==  THICondition.hc_Aided1))
                        {
                            curve.Type = CurveTypes.InSituUCL;
                            rightAudiogram.SetInSituLDLCurve(curve);
                        }
                        else
                        {
                            curve.Type = CurveTypes.LDL;
                            rightAudiogram.SetConventionalLDLCurve(curve);
                        }
                        break;
                    case TSignalOutput.so_FFR:
                    case TSignalOutput.so_ACR:
                        curve.Type = CurveTypes.LDL;
                        rightAudiogram.SetConventionalLDLCurve(curve);
                        break;
                    default:
                        continue;
                }

            }
        }

        /// <summary>
        /// For each speech entry, this adds scaled points to the inherited curve picked by ear
        /// group and by whether SignalType2 is st_SN (in noise). It then writes the highest raw
        /// ScorePct to the matching WR property.
        /// </summary>
        private void ReadTestSpeechResults()
        {
            foreach (TSpeechDLAudiogram200 audiogram in _TAudioSession.SpeechDLAudiogram)
            {
                TSpeechDLAudiogram200 testSpeechAudiogram = audiogram;
                TSignalOutput transducer = testSpeechAudiogram.MeasCondition.SignalOutput1;
                if ((transducer == TSignalOutput.so_NoSignalOutput) || (transducer == 0))
                {
                    // The break stops the whole scan, so any entries after the first one with no
                    // signal output are never read.
                    break;
                }
                // Starts at the -32767 "no value" marker, so the first accepted score replaces it.
                short maxTestValue = -32767;

                TSignalType signalType = testSpeechAudiogram.MeasCondition.SignalType2;
                foreach (TSpeechPoint point in testSpeechAudiogram.Curve)
                {
                    // Points whose score holds the -32767 marker carry no result and are skipped.
                    if (point.ScorePct != -32767)
                    {
                        // Negative scores are dropped before scaling, so maxTestValue either keeps
                        // the marker or rises to a non-negative raw score.
                        if (point.ScorePct >= 0)
                        {
                            double intensity = point.Intensity1 / 10;
                            double score = point.ScorePct / 100;
                            if (score <= 100 && intensity <= 120)
                            {
                                // The unscaled ScorePct is compared; for example, accepted scores
                                // 7500 and 8800 leave 8800.
                                maxTestValue = Math.Max(point.ScorePct, maxTestValue);
                                SysCurvePoint fusePoint = new SysCurvePoint(intensity, score);
                                switch (transducer)
                                {
                                    // Sound-field, headphone and insert-phone outputs for the
                                    // right ear all feed the same right-ear curves.
                                    case TSignalOutput.so_FFR:
                                    case TSignalOutput.so_ACR:
                                    case TSignalOutput.so_IPR:
                                        if (signalType == TSignalType.st_SN)
                                        {
                                            // The first point at each intensity wins. Because
                                            // these inherited curves are only ever added to,
                                            // points from earlier calls on the same instance also
                                            // block new ones.
                                            if (!_SpeechScoreWRNRight.Pairs.ContainsKey(intensity))
                                            {
                                                _SpeechScoreWRNRight.Pairs.Add(intensity, fusePoint);
                                            }
                                        }
                                        else
                                        {
                                            if (!_SpeechScoreWRRight.Pairs.ContainsKey(intensity))
                                            {
                                                _SpeechScoreWRRight.Pairs.Add(intensity, fusePoint);
                                            }
                                        }
                                        break;
                                    case TSignalOutput.so_ACL:
                                    case TSignalOutput.so_FFL:
                                    case TSignalOutput.so_IPL:
                                        if (signalType == TSignalType.st_SN)
                                        {
                                            if (!_SpeechScoreWRNLeft.Pairs.ContainsKey(intensity))
                                            {
                                                _SpeechScoreWRNLeft.Pairs.Add(intensity, fusePoint);
                                            }
                                        }
                                        else
                                        {
                                            if (!_SpeechScoreWRLeft.Pairs.ContainsKey(intensity))
                                            {
                                                _SpeechScoreWRLeft.Pairs.Add(intensity, fusePoint);
                                            }
                                        }
                                        break;
                                    // Each binaural output type feeds the same binaural curve
                                    // pair.
                                    case TSignalOutput.so_IPBin:
                                    case TSignalOutput.so_FFBin:
                                    case TSignalOutput.so_ACBin:
                                        if (signalType == TSignalType.st_SN)
                                        {
                                            if (!_SpeechScoreWRNBinaural.Pairs.ContainsKey(intensity))
                                            {
                                                _SpeechScoreWRNBinaural.Pairs.Add(intensity, fusePoint);
                                            }
                                        }
                                        else
                                        {
                                            if (!_SpeechScoreWRBinaural.Pairs.ContainsKey(intensity))
                                            {
                                                _SpeechScoreWRBinaural.Pairs.Add(intensity, fusePoint);
                                            }
                                        }
                                        break;
                                    default:
                                        // For an unmatched output, continue moves on to the next
                                        // point, so no curve receives it.
                                        continue;
                                }
                            }
                        }
                    }
                }
                // Because of the non-negative filter above, this only rewrites the marker with
                // itself, so the stored score is either -32767 or a real score.
                if (maxTestValue < 0)
                {
                    maxTestValue = -32767;
                }
                // The outputs are grouped the same way as when points were stored, so each WR
                // property matches the curve that was filled.
                switch (transducer)
                {
                    case TSignalOutput.so_FFR:
                    case TSignalOutput.so_ACR:
                    case TSignalOutput.so_IPR:
                        if (signalType == TSignalType.st_SN)
                        {
                            this.WRNRight = maxTestValue;
                        }
                        else
                        {
                            this.WRRight = maxTestValue;
                        }
                        break;
                    case TSignalOutput.so_ACL:
                    case TSignalOutput.so_FFL:
                    case TSignalOutput.so_IPL:
                        if (signalType == TSignalType.st_SN)
                        {
                            this.WRNLeft = maxTestValue;
                        }
                        else
                        {
                            this.WRLeft = maxTestValue;
                        }
                        break;
                    case TSignalOutput.so_IPBin:
                    case TSignalOutput.so_FFBin:
                    case TSignalOutput.so_ACBin:
                        if (signalType == TSignalType.st_SN)
                        {
                            this.WRNBinaural = maxTestValue;
                        }
                        else
                        {
                            this.WRBinaural = maxTestValue;
                        }
                        break;
                    default:
                        // Unmatched outputs leave all WR properties untouched and move on to the
                        // next entry.
                        continue;
                }
            }
        }

        /// <summary>
        /// Turns one tone entry into a curve keyed by frequency, returning null when the signal
        /// output is zero or the weighting is SPL.
        /// </summary>
        private SysCurve GetCurveFromAudioSession(TToneAudiogram200 audiogram)
        {
            TSignalOutput transducer = audiogram.MeasCondition.SignalOutput1;
            TdBWeighting curveType = audiogram.MeasCondition.dBWeighting1;
            if ((transducer == 0) || (curveType == TdBWeighting.DW_SPL))
            {
                // Do not include SPL curves
                return null;
            }
            SysCurve curve = new SysCurve();
            foreach (TTonePoint point in audiogram.Curve)
            {
                // A frequency of -32767 ends the list, so nothing after it is read.
                if (point.Freq1 == -32767)
                {
                    break;
                }
                else if ((point.Freq1 == 0) || (point.Status == TPointStatus.ps_DidNotTest) ||
                   (point.Status == TPointStatus.ps_CouldNotTest) || (point.Status == TPointStatus.ps_NotMeasureable))
                {
                    // Zero frequencies and untested or unmeasurable points are skipped, but the
                    // scan goes on.
                    continue;
                }
                double frequency = point.Freq1;
                // Intensities are held in tenths; for example, 255 becomes 25.5.
                double intensity = (double)point.Intensity1 / 10;
                SysCurvePoint fusePoint = new SysCurvePoint(frequency, intensity);
                // No-response points are kept with their intensity and only flagged, so later code
                // can tell them apart from measured thresholds.
                fusePoint.IsNoResponse = (point.Status == TPointStatus.ps_NoResponse);
                // Any second intensity marks the point as masked, with no check that the
                // frequencies match; for example, 450 gives a masking level of 45.0.
                if (point.Intensity2 != -32767)
                {
                    fusePoint.IsMasked = true;
                    fusePoint.MaskingIntensity = (double)point.Intensity2 / 10;
                }
                curve.Pairs.Add(frequency, fusePoint);
            }
            return curve;
        }
        #endregion
    }
}
