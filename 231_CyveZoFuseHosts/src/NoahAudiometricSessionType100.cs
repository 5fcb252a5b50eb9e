/*
 * Parses a type-100 audiometric session from bytes into one left and one right Audiogram, and
 * stores speech scores and speech curves in the fields inherited from NoahAudiometricSession.
 * ReadAudiograms first deserializes the bytes into _TAudioSession. It then runs the tone
 * threshold, MCL and UCL readers, which walk their lists in that session, build each usable entry
 * into a SysCurve through GetCurveFromAudioSession, and route it by signal output to an ear.
 * ReadTestSpeechResults runs last and fills the speech curves and best word recognition scores.
 * Every private reader depends on _TAudioSession, so each is only meaningful after ReadAudiograms
 * has assigned it.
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
    /// One instance holds the parsed session, and the headphone and speech results it writes to the
    /// inherited fields stay on the instance after ReadAudiograms returns.
    /// </summary>
    public class NoahAudiometricSessionType100 : NoahAudiometricSession
    {
        #region Private Variables
        /// <summary>
        /// Overwritten by each ReadAudiograms call and read by every private reader below.
        /// </summary>
        private TAudioSession100 _TAudioSession;
        #endregion

        #region Methods

        /// <summary>
        /// Returns an empty list when the input is null or when parsing or reading throws; on
        /// success it returns exactly two audiograms, left first, then right.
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
                // This assignment must come before the readers run, because they all read the
                // session from this field.
                _TAudioSession = byteArray.ToTAudioSession100();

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
              
                // Set only after all tone, MCL and UCL curves are attached, since
                // HasConventionalData inspects what those readers stored.
                leftAudiogram.UsingHostAudiogram = leftAudiogram.HasConventionalData();
                rightAudiogram.UsingHostAudiogram = rightAudiogram.HasConventionalData();

                // Package the Fuse Return
                audiograms.Add(leftAudiogram);
                // The adds are the last steps in the try block, so an earlier exception leaves the
                // list empty, although headphone and speech fields may already be partly updated.
                audiograms.Add(rightAudiogram);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the caller only sees the empty or partial list.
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

            // Assignments replace any earlier curve for the same ear and conduction type, so the
            // last usable entry for each slot wins.
            foreach (TToneAudiogram audiogram in _TAudioSession.ToneTHRAudiogram)
            {
                TSignalOutput transducer = audiogram.MeasCondition.SignalOutput1;
                if (transducer == TSignalOutput.so_NoSignalOutput)
                {
                    continue;
                }

                // Null means the entry was SPL-weighted or had a zero signal output, and it is
                // skipped.
                SysCurve curve = GetCurveFromAudioSession(audiogram);
                if (curve == null)
                {
                    continue;
                }
                switch (transducer)
                {
                    case TSignalOutput.so_IPL:
                    case TSignalOutput.so_ACL:
                        // The headphones are only ever set to InsertPhones here, when insert
                        // phones use an EARTONE3A transducer; otherwise they keep whatever value
                        // they already held.
                        if ((transducer == TSignalOutput.so_IPL) && (audiogram.MeasCondition.TransType1 == TTransType.TT_EARTONE3A))
                        {
                            _LeftHeadPhones = AudiometerHeadPhones.InsertPhones;
                        }
                        // Both the insert-phone and headphone outputs for the left ear are treated
                        // as air conduction, so either can fill leftAudiogram.AirConduction.
                        curve.Type = CurveTypes.AirConduction;
                        leftAudiogram.AirConduction = curve;
                        break;
                    case TSignalOutput.so_BCL:
                        curve.Type = CurveTypes.BoneConduction;
                        leftAudiogram.BoneConduction = curve;
                        break;
                    case TSignalOutput.so_IPR:
                    case TSignalOutput.so_ACR:
                        if ((transducer == TSignalOutput.so_IPR) && (audiogram.MeasCondition.TransType1 == TTransType.TT_EARTONE3A))
                        {
                            _RightHeadPhones = AudiometerHeadPhones.InsertPhones;
                        }
                        curve.Type = CurveTypes.AirConduction;
                        rightAudiogram.AirConduction = curve;
                        break;
                    case TSignalOutput.so_BCR:
                        curve.Type = CurveTypes.BoneConduction;
                        rightAudiogram.BoneConduction = curve;
                        break;
                    default:
                        // Outputs with no matching case, such as sound field, are dropped without
                        // touching either audiogram.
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

            // Only the ACL and ACR outputs are routed below, so MCL entries measured through any
            // other output are read but discarded.
            foreach (TToneAudiogram audiogram in _TAudioSession.ToneMCLAudiogram)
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

                // The type is set before routing, so a curve that is later dropped by the default
                // case has still been retagged, though nothing keeps it.
                curve.Type = CurveTypes.MCL;

                switch (transducer)
                {
                    case TSignalOutput.so_ACL:
                        leftAudiogram.MostComfortable = curve;
                        break;
                    case TSignalOutput.so_ACR:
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

            foreach (TToneAudiogram audiogram in _TAudioSession.ToneUCLAudiogram)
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

                // UCL entries are stored as LDL curves under LoudnessDiscomfort, and only the ACL
                // and ACR outputs are used.
                curve.Type = CurveTypes.LDL;
                switch (transducer)
                {
                    case TSignalOutput.so_ACL:
                        leftAudiogram.LoudnessDiscomfort = curve;
                        break;
                    case TSignalOutput.so_ACR:
                        rightAudiogram.LoudnessDiscomfort = curve;
                        break;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// For each speech entry, adds scaled points to the inherited curve chosen by ear (ACR, ACL
        /// or ACBin) and by whether SignalType2 is st_SN (the in-noise curves), then stores the
        /// highest raw ScorePct in the matching WR property.
        /// </summary>
        private void ReadTestSpeechResults()
        {
            foreach (TSpeechDLAudiogram audiogram in _TAudioSession.SpeechDLAudiogram)
            {
                TSpeechDLAudiogram testSpeechAudiogram = audiogram;
                TSignalOutput transducer = testSpeechAudiogram.MeasCondition.SignalOutput1;
                if ((transducer == TSignalOutput.so_NoSignalOutput) || (transducer == 0))
                {
                    // This break ends the whole loop, so entries after the first one without a
                    // signal output are never read.
                    break;
                }
                // Starts at the -32767 marker used throughout for "no value", so any real score
                // replaces it.
                short maxTestValue = -32767;

                TSignalType signalType = testSpeechAudiogram.MeasCondition.SignalType2;
                foreach (TSpeechPoint point in testSpeechAudiogram.Curve)
                {
                    if (point.ScorePct != -32767)
                    {
                        double intensity = point.Intensity1 / 10;
                        double score = point.ScorePct / 100;
                        if (score <= 100 && intensity <= 120)
                        {
                            // The raw ScorePct is kept, not the scaled score; for example, points
                            // with 8000 and 9200 leave 9200.
                            maxTestValue = Math.Max(point.ScorePct, maxTestValue);
                            SysCurvePoint fusePoint = new SysCurvePoint(intensity, score);
                            switch (transducer)
                            {
                                case TSignalOutput.so_ACR:
                                    if (signalType == TSignalType.st_SN)
                                    {
                                        // Only the first point at each intensity is kept, and
                                        // later duplicates are ignored. These curves are only ever
                                        // added to, so points from an earlier call also block new
                                        // ones.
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
                                    // Here continue moves on to the next point, so points for
                                    // other outputs add nothing to any curve.
                                    continue;
                            }
                        }
                    }
                }
                // Negative maxima are reported with the marker instead; for example, a single
                // score of -5 gives -32767.
                if (maxTestValue < 0)
                {
                    maxTestValue = -32767;
                }
                switch (transducer)
                {
                    case TSignalOutput.so_ACR:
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
                        if (signalType == TSignalType.st_SN)
                        {
                            this.WRNLeft = maxTestValue;
                        }
                        else
                        {
                            this.WRLeft = maxTestValue;
                        }
                        break;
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
                        // Other outputs leave every WR property unchanged and move on to the next
                        // speech entry.
                        continue;
                }
            }
        }

        /// <summary>
        /// Builds a curve keyed by frequency from one tone entry, or returns null when the signal
        /// output is zero or the weighting is SPL.
        /// </summary>
        private SysCurve GetCurveFromAudioSession(TToneAudiogram audiogram)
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
                // A frequency of -32767 ends the point list, and any points after it are ignored.
                if (point.Freq1 == -32767)
                {
                    break;
                }
                else if ((point.Freq1 == 0) || (point.Status == TPointStatus.ps_DidNotTest) ||
                   (point.Status == TPointStatus.ps_CouldNotTest) || (point.Status == TPointStatus.ps_NotMeasureable))
                {
                    // Zero frequencies and points marked not tested, could not test, or not
                    // measurable are skipped, but the scan continues.
                    continue;
                }
                double frequency = point.Freq1;
                // Intensities are stored in tenths; for example, 255 becomes 25.5.
                double intensity = (double)point.Intensity1 / 10;
                SysCurvePoint fusePoint = new SysCurvePoint(frequency, intensity);
                // A point counts as masked only when a second intensity is present at the same
                // frequency; that masking level is scaled the same way, so 400 becomes 40.0.
                if ((point.Intensity2 != -32767) &&  (point.Freq1 == point.Freq2))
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
