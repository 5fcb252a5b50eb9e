/*
 * Parses a byte array into an audiometric session object and turns it into a left and a right
 * Audiogram plus a set of speech scores. ReadAudiograms stores the parsed session in
 * _TAudioSession, and every helper reads that field, so the helpers only work after it is set.
 * Three passes cover tone thresholds, most comfortable levels and uncomfortable levels. Each pass
 * routes entries by signal output and calls the matching GetCurveFromAudioSession overload. A
 * final pass writes speech points and maximum scores to session members rather than to the
 * audiograms. Exceptions are logged and produce an empty list.
 */
using CyveZo.Fuse2.Noah4Host.FiveHundredTwo;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Encryption;
using System;
using System.Collections.Generic;
using static CyveZo.Fuse2.Noah4Host.NoahConstants;

namespace CyveZo.Fuse2.Noah4Host
{
    public class NoahAudiometricSessionType502 : NoahAudiometricSession
    {

        #region Implementation
        /// <summary>
        /// Parsed session from the latest successful parse. The helper methods read it instead of
        /// taking a parameter. It is not cleared after a read. If parsing throws, the assignment
        /// never happens and the previous session stays in place.
        /// </summary>
        private PRIVEVEXAudiometricStandard _TAudioSession;

        /// <summary>
        /// Returns either an empty list or exactly two audiograms, left first and then right. A
        /// null array returns the empty list without touching _TAudioSession. Any exception from
        /// parsing or mapping is logged and also yields the empty list. Headphone types and speech
        /// scores that were set before the failure keep their values.
        /// </summary>
        public override IList<IAudiogram> ReadAudiograms(byte[] byteArray)
        {
            IList<IAudiogram> audiogramPair = new List<IAudiogram>();

            if (byteArray == null)
            {
                return audiogramPair;
            }

            try
            {
                // Deserialization runs before any audiogram exists. A malformed array therefore
                // fails here, before any session member is changed.
                _TAudioSession = byteArray.ToPRIVEVEXXmlStandard<PRIVEVEXAudiometricStandard>();

                Audiogram leftAudiogram = new Audiogram(CyveZo.XPlatform.Common.EarSide.Left);
                Audiogram rightAudiogram = new Audiogram(CyveZo.XPlatform.Common.EarSide.Right);

                // Each pass walks one list of the parsed session and routes every usable entry by
                // signal output to the left or right audiogram. Where a slot is a plain property,
                // such as BoneConduction or MostComfortable, a later entry for the same slot
                // replaces an earlier one.
                GetToneAudiograms(ref leftAudiogram, ref rightAudiogram);
                GetMCLAudiograms(ref leftAudiogram, ref rightAudiogram);
                GetUCLAudiograms(ref leftAudiogram, ref rightAudiogram);

                // Speech results are written to session members, not to the two audiograms, so
                // this step does not depend on the three curve passes.
                ReadTestSpeechResults();

                // Computed only after all three passes, so the check sees every curve they
                // assigned.
                leftAudiogram.UsingHostAudiogram = leftAudiogram.HasConventionalData();
                rightAudiogram.UsingHostAudiogram = rightAudiogram.HasConventionalData();

                audiogramPair.Add(leftAudiogram);
                audiogramPair.Add(rightAudiogram);
            }
            catch (Exception exc)
            {
                CyveZoLogger.Instance.LogException(exc);
            }

            return audiogramPair;
        }

        /// <summary>
        /// Maps tone-threshold entries to air or bone conduction curves. A left insert-phone entry
        /// with transducer User1 and hearing instrument condition Aided1 (User2 on the right)
        /// becomes an in-situ AC curve. Any other insert-phone entry becomes a conventional AC
        /// curve. Free-field, binaural and other outputs match no case and are dropped.
        /// </summary>
        private void GetToneAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            // A null on either side ends the pass before any entry is mapped.
            if (leftAudiogram == null || rightAudiogram == null)
            {
                return;
            }

            // A missing list leaves both audiograms exactly as they were.
            if (_TAudioSession.ToneThresholdAudiogram != null)
            {
                foreach (PRIVEVEXAudiometricStandardToneThresholdAudiogram audiogram in _TAudioSession.ToneThresholdAudiogram)
                {
                    SignalOutput_Type signalOutput = audiogram.AudMeasurementConditions.StimulusSignalOutput;
                    if (signalOutput == SignalOutput_Type.NoSignalOutput)
                    {
                        continue;
                    }

                    // A null result means the entry's signal output has underlying value 0 or its
                    // levels are SPL-weighted; such entries are skipped.
                    AudiogramCurve curve = GetCurveFromAudioSession(audiogram);
                    if (curve == null)
                    {
                        continue;
                    }

                    switch (signalOutput)
                    {
                        case SignalOutput_Type.InsertPhoneLeft:
                            if(audiogram.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.User1 &&
                               audiogram.AudMeasurementConditions.HearingInstrument_1_Condition == HearingInstrumentCondition_Type.Aided1)
                            {
                                curve.Type = AudiogramCurveType.AC_insitu;
                                leftAudiogram.SetInSituACCurve(curve);
                            }
                            else
                            {
                                if (audiogram.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.EARTONE3A)
                                {
                                    // Set only on the conventional branch, so an in-situ insert
                                    // measurement never changes LeftHeadPhones. Without an
                                    // EARTONE3A transducer the field keeps its previous value.
                                    LeftHeadPhones = AudiometerPhoneType.EAR;
                                }
                                curve.Type = AudiogramCurveType.AirConduction;
                                leftAudiogram.SetConventionalACCurve(curve);
                            }
                            
                            break;

                        case SignalOutput_Type.AirConductorLeft:
                            curve.Type = AudiogramCurveType.AirConduction;
                            leftAudiogram.SetConventionalACCurve(curve);
                            break;

                        case SignalOutput_Type.BoneConductorLeft:
                            curve.Type = AudiogramCurveType.BoneConduction;
                            // Assigned directly, so when two left bone-conduction entries exist,
                            // the last one in the list wins.
                            leftAudiogram.BoneConduction = curve;
                            break;

                        case SignalOutput_Type.InsertPhoneRight:
                            if (audiogram.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.User2 &&
                                audiogram.AudMeasurementConditions.HearingInstrument_1_Condition == HearingInstrumentCondition_Type.Aided1)
                            {
                                curve.Type = AudiogramCurveType.AC_insitu;
                                rightAudiogram.SetInSituACCurve(curve);
                            }
                            else
                            {
                                if (audiogram.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.EARTONE3A)
                                {
                                    RightHeadPhones = AudiometerPhoneType.EAR;
                                }
                                curve.Type = AudiogramCurveType.AirConduction;
                                rightAudiogram.SetConventionalACCurve(curve);
                            }

                            break;

                        case SignalOutput_Type.AirConductorRight:
                            curve.Type = AudiogramCurveType.AirConduction;
                            rightAudiogram.SetConventionalACCurve(curve);
                            break;

                        case SignalOutput_Type.BoneConductorRight:
                            curve.Type = AudiogramCurveType.BoneConduction;
                            rightAudiogram.BoneConduction = curve;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Collects most-comfortable-level curves. Air conductor, free field and insert phone are
        /// treated alike per side, and there is no in-situ distinction. The curve type is set
        /// before routing. Bone, binaural and other outputs fall to default and are skipped. Each
        /// match replaces the side's MostComfortable curve, so the last matching entry per ear
        /// wins.
        /// </summary>
        private void GetMCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if (leftAudiogram == null || rightAudiogram == null)
            {
                return;
            }

            if (_TAudioSession.MostComfortableLevel != null)
            {
                foreach (PRIVEVEXAudiometricStandardMostComfortableLevel audiogram in _TAudioSession.MostComfortableLevel)
                {
                    SignalOutput_Type signalOutput = audiogram.AudMeasurementConditions.StimulusSignalOutput;
                    if (signalOutput == SignalOutput_Type.NoSignalOutput)
                    {
                        continue;
                    }

                    AudiogramCurve curve = GetCurveFromAudioSession(audiogram);
                    if (curve == null)
                    {
                        continue;
                    }
                    curve.Type = AudiogramCurveType.MostComfortable;

                    switch (signalOutput)
                    {
                        case SignalOutput_Type.AirConductorLeft:
                        case SignalOutput_Type.FreeFieldLeft:
                        case SignalOutput_Type.InsertPhoneLeft:
                            leftAudiogram.MostComfortable = curve;
                            break;

                        case SignalOutput_Type.AirConductorRight:
                        case SignalOutput_Type.FreeFieldRight:
                        case SignalOutput_Type.InsertPhoneRight:
                            rightAudiogram.MostComfortable = curve;
                            break;

                        default:
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Builds UCL curves using the same in-situ rule as the tone pass. A left insert with User1
        /// and Aided1 (User2 on the right) becomes UCL_insitu through the in-situ setter. Every
        /// other insert, air conductor or free-field entry becomes a conventional UCL curve. Bone
        /// and binaural outputs fall to default and are dropped, and no headphone type is recorded
        /// here.
        /// </summary>
        private void GetUCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if (leftAudiogram == null || rightAudiogram == null)
            {
                return;
            }

            if (_TAudioSession.UncomfortableLevel != null)
            {
                foreach (PRIVEVEXAudiometricStandardUncomfortableLevel audiogram in _TAudioSession.UncomfortableLevel)
                {
                    SignalOutput_Type signalOutput = audiogram.AudMeasurementConditions.StimulusSignalOutput;
                    if (signalOutput == SignalOutput_Type.NoSignalOutput)
                    {
                        continue;
                    }

                    AudiogramCurve curve = GetCurveFromAudioSession(audiogram);
                    if (curve == null)
                    {
                        continue;
                    }

                    switch (signalOutput)
                    {
                        case SignalOutput_Type.InsertPhoneLeft:
                            if (audiogram.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.User1 &&
                               audiogram.AudMeasurementConditions.HearingInstrument_1_Condition == HearingInstrumentCondition_Type.Aided1)
                            {
                                curve.Type = AudiogramCurveType.UCL_insitu;
                                leftAudiogram.SetInSituLDLCurve(curve);
                            }
                            else
                            {
                                curve.Type = AudiogramCurveType.UCL;
                                leftAudiogram.SetConventionalLDLCurve(curve);
                            }
                            break;

                        case SignalOutput_Type.AirConductorLeft:
                        case SignalOutput_Type.FreeFieldLeft:
                            curve.Type = AudiogramCurveType.UCL;
                            leftAudiogram.SetConventionalLDLCurve(curve);
                            break;

                        case SignalOutput_Type.InsertPhoneRight:
                            if (audiogram.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.User2 &&
                               audiogram.AudMeasurementConditions.HearingInstrument_1_Condition == HearingInstrumentCondition_Type.Aided1)
                            {
                                curve.Type = AudiogramCurveType.UCL_insitu;
                                rightAudiogram.SetInSituLDLCurve(curve);
                            }
                            else
                            {
                                curve.Type = AudiogramCurveType.UCL;
                                rightAudiogram.SetConventionalLDLCurve(curve);
                            }
                            break;

                        case SignalOutput_Type.AirConductorRight:
                        case SignalOutput_Type.FreeFieldRight:
                            curve.Type = AudiogramCurveType.UCL;
                            rightAudiogram.SetConventionalLDLCurve(curve);
                            break;

                        default:
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Turns each speech discrimination entry's valid points into (level, percent) points on
        /// one of six curves. The curve is chosen by side (right, left or binaural) and by whether
        /// the masking signal is speech noise. The highest accepted score goes into the matching WR
        /// or WRN value. Bone-conductor and other outputs outside those groups add no points and
        /// set no score.
        /// </summary>
        private void ReadTestSpeechResults()
        {
            if (_TAudioSession.SpeechDiscriminationAudiogram != null)
            {
                foreach (PRIVEVEXAudiometricStandardSpeechDiscriminationAudiogram audiogram in _TAudioSession.SpeechDiscriminationAudiogram)
                {
                    SignalOutput_Type signalOutput = audiogram.AudMeasurementConditions.StimulusSignalOutput;
                    // This is break, not continue: the first entry with no signal output or an
                    // unknown one ends the whole speech read, and later valid entries are ignored.
                    if (signalOutput == SignalOutput_Type.NoSignalOutput || signalOutput == SignalOutput_Type.Unknown)
                    {
                        break; // while no speech curve existing
                    }

                    // Starts at the NoahUndefined sentinel, -32767. Every accepted score is at
                    // least 0, so the first accepted point replaces it.
                    short maxScore = NoahUndefined;
                    AudioMetricMeasurementConditions_TypeStimulusSignalType maskingSignal = audiogram.AudMeasurementConditions.MaskingSignalType;

                    if (audiogram.SpeechDiscriminationPoints != null)
                    {
                        foreach (SpeechScorePoint_Type speechPoint in audiogram.SpeechDiscriminationPoints)
                        {
                            // Points whose score equals the sentinel or is negative are dropped
                            // before any conversion.
                            if (speechPoint.ScorePercent != NoahUndefined && speechPoint.ScorePercent >= 0.0M)
                            {
                                // The level is truncated toward zero, so 45.7 becomes 45. The
                                // range check then runs on the converted value: 120.9 truncates to
                                // 120 and is kept, while 121 is dropped. Scores above 100 are
                                // dropped, but negative levels pass.
                                short intensity = (short)Decimal.ToDouble(speechPoint.StimulusLevel);
                                double score = (double)speechPoint.ScorePercent;
                                if (score > 100 || intensity > 120)
                                {
                                    continue;
                                }

                                // Math.Max compares decimals and the cast truncates. For example,
                                // scores 60 and 87.5 give maxScore 87, while the point itself
                                // keeps 87.5.
                                maxScore = (short)Math.Max(speechPoint.ScorePercent, maxScore);

                                AudiogramPoint point = new AudiogramPoint(intensity, score);

                                // Each accepted point is appended, so several entries with the
                                // same side and masking type accumulate into one curve.
                                switch (signalOutput)
                                {
                                    case SignalOutput_Type.AirConductorRight:
                                    case SignalOutput_Type.FreeFieldRight:
                                    case SignalOutput_Type.InsertPhoneRight:
                                        if (maskingSignal == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                                        {
                                            SpeechScoreWRNRight.AddPoint(point);
                                        }
                                        else
                                        {
                                            SpeechScoreWRRight.AddPoint(point);
                                        }
                                        break;

                                    case SignalOutput_Type.AirConductorLeft:
                                    case SignalOutput_Type.FreeFieldLeft:
                                    case SignalOutput_Type.InsertPhoneLeft:
                                        if (maskingSignal == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                                        {
                                            SpeechScoreWRNLeft.AddPoint(point);
                                        }
                                        else
                                        {
                                            SpeechScoreWRLeft.AddPoint(point);
                                        }
                                        break;

                                    case SignalOutput_Type.AirConductorBinaural:
                                    case SignalOutput_Type.FreeFieldBinaural:
                                    case SignalOutput_Type.InsertPhoneBinaural:
                                        if (maskingSignal == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                                        {
                                            SpeechScoreWRNBinaural.AddPoint(point);
                                        }
                                        else
                                        {
                                            SpeechScoreWRBinaural.AddPoint(point);
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    // maxScore is below zero only while it still holds the sentinel, meaning no
                    // point was accepted. In that case it stays NoahUndefined.
                    if (maxScore < 0)
                    {
                        maxScore = NoahUndefined;
                    }
                    // Unlike the curves, the WR and WRN values are overwritten for every entry.
                    // The last entry for a given side and masking type decides the stored value,
                    // even if it accepted no points.
                    switch (signalOutput)
                    {
                        case SignalOutput_Type.AirConductorRight:
                        case SignalOutput_Type.FreeFieldRight:
                        case SignalOutput_Type.InsertPhoneRight:
                            if (maskingSignal == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                            {
                                WRNRight = maxScore;
                            }
                            else
                            {
                                WRRight = maxScore;
                            }
                            break;

                        case SignalOutput_Type.AirConductorLeft:
                        case SignalOutput_Type.FreeFieldLeft:
                        case SignalOutput_Type.InsertPhoneLeft:
                            if (maskingSignal == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                            {
                                WRNLeft = maxScore;
                            }
                            else
                            {
                                WRLeft = maxScore;
                            }
                            break;

                        case SignalOutput_Type.AirConductorBinaural:
                        case SignalOutput_Type.FreeFieldBinaural:
                        case SignalOutput_Type.InsertPhoneBinaural:
                            if (maskingSignal == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                            {
                                WRNBinaural = maxScore;
                            }
                            else
                            {
                                WRBinaural = maxScore;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a curve of (frequency, level) points from one tone-threshold entry. It returns
        /// null when the signal output's underlying value is 0 or the weighting is SPL; otherwise
        /// it returns a curve that may hold no points. CouldNotTest, DidNotTest and NotMeasurable
        /// points are skipped. NoResponse points are kept and flagged. The MCL and UCL overloads
        /// below repeat the same steps for their entry types.
        /// </summary>
        private AudiogramCurve GetCurveFromAudioSession(PRIVEVEXAudiometricStandardToneThresholdAudiogram audiogram)
        {
            SignalOutput_Type signalOutput = audiogram.AudMeasurementConditions.StimulusSignalOutput;
            dBweighting_Type dbWeighting = audiogram.AudMeasurementConditions.StimulusdBWeighting;

            if (signalOutput == 0 || dbWeighting == dBweighting_Type.SPL)
            {
                return null;
            }

            AudiogramCurve curve = new AudiogramCurve();

            if (audiogram.TonePoints != null)
            {
                foreach (TonePoints_Type tonePoint in audiogram.TonePoints)
                {
                    if (tonePoint.StimulusFrequency == null)
                    {
                        // Reading stops at the first point without a frequency, so valid points
                        // after it are never read.
                        break; // while no more tone points
                    }

                    if (tonePoint.StimulusFrequency != null && tonePoint.TonePointStatus != PointStatus_Type.CouldNotTest &&
                        tonePoint.TonePointStatus != PointStatus_Type.DidNotTest && tonePoint.TonePointStatus != PointStatus_Type.NotMeasurable)
                    {
                        // Convert.ToInt16 throws for frequencies outside the short range, above
                        // 32767. The exception is not caught here, so ReadAudiograms returns an
                        // empty list.
                        short frequency = Convert.ToInt16(tonePoint.StimulusFrequency);
                        double intensity = Decimal.ToDouble(tonePoint.StimulusLevel);
                        AudiogramPoint point = new AudiogramPoint(frequency, intensity);

                        point.IsNoResponse = tonePoint.TonePointStatus == PointStatus_Type.NoResponse;

                        // When masking is present, the masking level is kept beside the point's
                        // intensity; an additional masking point, checked second, overrides both
                        // with its stimulus level.
                        if (tonePoint.MaskingLevelSpecified && tonePoint.MaskingFrequency != null)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(tonePoint.MaskingLevel);
                        }
                        // Example: stimulus 40, masking 60 and a usable additional masking point
                        // at 55. The point ends up masked with MaskingIntensity 55 and Intensity
                        // 55, and the 60 is not kept.
                        if (tonePoint.AdditionalMaskingPoint != null && tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.CouldNotTest &&
                            tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.DidNotTest && tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.NotMeasurable)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(tonePoint.AdditionalMaskingPoint.AdditionalStimulusLevel);
                            point.Intensity = point.MaskingIntensity;
                        }
                        curve.CurvePoints.Add(point);
                    }
                }
            }
            return curve;
        }

        /// <summary>
        /// Same steps as the tone-threshold overload, applied to a most-comfortable-level entry.
        /// GetMCLAudiograms sets the curve type afterwards.
        /// </summary>
        private AudiogramCurve GetCurveFromAudioSession(PRIVEVEXAudiometricStandardMostComfortableLevel audiogram)
        {
            SignalOutput_Type signalOutput = audiogram.AudMeasurementConditions.StimulusSignalOutput;
            dBweighting_Type dbWeighting = audiogram.AudMeasurementConditions.StimulusdBWeighting;

            if (signalOutput == 0 || dbWeighting == dBweighting_Type.SPL)
            {
                return null;
            }

            AudiogramCurve curve = new AudiogramCurve();

            if (audiogram.TonePoints != null)
            {
                foreach (TonePoints_Type tonePoint in audiogram.TonePoints)
                {
                    if (tonePoint.StimulusFrequency == null)
                    {
                        break; // while no more tone points
                    }

                    if (tonePoint.StimulusFrequency != null && tonePoint.TonePointStatus != PointStatus_Type.CouldNotTest &&
                        tonePoint.TonePointStatus != PointStatus_Type.DidNotTest && tonePoint.TonePointStatus != PointStatus_Type.NotMeasurable)
                    {
                        short frequency = Convert.ToInt16(tonePoint.StimulusFrequency);
                        double intensity = Decimal.ToDouble(tonePoint.StimulusLevel);
                        AudiogramPoint point = new AudiogramPoint(frequency, intensity);

                        point.IsNoResponse = tonePoint.TonePointStatus == PointStatus_Type.NoResponse;

                        if (tonePoint.MaskingLevelSpecified && tonePoint.MaskingFrequency != null)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(tonePoint.MaskingLevel);
                        }
                        if (tonePoint.AdditionalMaskingPoint != null && tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.CouldNotTest &&
                            tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.DidNotTest && tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.NotMeasurable)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(tonePoint.AdditionalMaskingPoint.AdditionalStimulusLevel);
                            point.Intensity = point.MaskingIntensity;
                        }
                        curve.CurvePoints.Add(point);
                    }
                }
            }
            return curve;
        }

        /// <summary>
        /// Same steps again for an uncomfortable-level entry. GetUCLAudiograms then picks UCL or
        /// UCL_insitu as the type from the output and the in-situ condition.
        /// </summary>
        private AudiogramCurve GetCurveFromAudioSession(PRIVEVEXAudiometricStandardUncomfortableLevel audiogram)
        {
            SignalOutput_Type signalOutput = audiogram.AudMeasurementConditions.StimulusSignalOutput;
            dBweighting_Type dbWeighting = audiogram.AudMeasurementConditions.StimulusdBWeighting;

            if (signalOutput == 0 || dbWeighting == dBweighting_Type.SPL)
            {
                return null;
            }

            AudiogramCurve curve = new AudiogramCurve();

            if (audiogram.TonePoints != null)
            {
                foreach (TonePoints_Type tonePoint in audiogram.TonePoints)
                {
                    if (tonePoint.StimulusFrequency == null)
                    {
                        break; // while no more tone points
                    }

                    if (tonePoint.StimulusFrequency != null && tonePoint.TonePointStatus != PointStatus_Type.CouldNotTest &&
                        tonePoint.TonePointStatus != PointStatus_Type.DidNotTest && tonePoint.TonePointStatus != PointStatus_Type.NotMeasurable)
                    {
                        short frequency = Convert.ToInt16(tonePoint.StimulusFrequency);
                        double intensity = Decimal.ToDouble(tonePoint.StimulusLevel);
                        AudiogramPoint point = new AudiogramPoint(frequency, intensity);

                        point.IsNoResponse = tonePoint.TonePointStatus == PointStatus_Type.NoResponse;

                        if (tonePoint.MaskingLevelSpecified && tonePoint.MaskingFrequency != null)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(tonePoint.MaskingLevel);
                        }
                        if (tonePoint.AdditionalMaskingPoint != null && tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.CouldNotTest &&
                            tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.DidNotTest && tonePoint.AdditionalMaskingPoint.AdditionalMaskingPointStatus != PointStatus_Type.NotMeasurable)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(tonePoint.AdditionalMaskingPoint.AdditionalStimulusLevel);
                            point.Intensity = point.MaskingIntensity;
                        }
                        curve.CurvePoints.Add(point);
                    }
                }
            }
            return curve;
        }
        #endregion

    }
}
