/*
 * Turns a byte array of NOAH 5.00 audiometric XML into a left and a right Audiogram, and fills
 * speech-score series and values that the class inherits. ReadAudiograms deserializes the bytes
 * into the _TAudioSession field. It then runs the tone threshold, MCL and UCL extractors and the
 * speech reader in that order, and each of them reads that field. The three curve extractors share
 * one pattern: skip sessions without a signal output, build a curve with the
 * GetCurveFromAudioSession overload for that session type, then route the curve to an ear and slot
 * by signal output, transducer and aided condition.
 */
using CyveZo.Fuse2.Noah4Host.FiveHundred;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Noah4Host
{
    /// <summary>
    /// Handles the parsing logic of NOAH 5.00 audiogram data
    /// 
    /// All code related to parsing data from xml is located in the Extensions Class
    /// </summary>
    public class NoahAudiometricSessionType500 : NoahAudiometricSession
    {
        /// <summary>
        /// Deserialized session shared by every extraction method. It is assigned at the start of
        /// each ReadAudiograms call, so the Get and Read methods below only work after that
        /// assignment, and a second call replaces the previous session.
        /// </summary>
        PRIVEVEXAudiometricStandard _TAudioSession;

        /// <summary>
        /// Returns two audiograms, left then right, on success. It returns an empty list when the
        /// input is null or when any step throws, because both audiograms are added only after
        /// every extractor has finished. Headphone and speech-score properties set before a failure
        /// keep the values they had been given.
        /// </summary>
        public override IList<IAudiogram> ReadAudiograms(byte[] byteArray)
        {
            IList<IAudiogram> audiograms = new List<IAudiogram>();

            if (byteArray == null)
            {
                return audiograms;    // Return on empty list
            }

            // The catch below covers deserialization and all extraction, so malformed input or a
            // failing conversion is logged instead of reaching the caller.
            try
            {
                _TAudioSession = byteArray.ToPRIVEVEXXmlStandard<PRIVEVEXAudiometricStandard>();

                // Both ears start empty; the extractors fill them by side according to each
                // session's signal output.
                Audiogram laudiogram = new Audiogram(EarSide.Left);
                Audiogram raudiogram = new Audiogram(EarSide.Right);

                // Each extractor changes these two objects in place through their setters and
                // properties; none of them assigns a new object to the ref parameters.
                GetToneAudiograms(ref laudiogram, ref raudiogram);
                GetMCLAudiograms(ref laudiogram, ref raudiogram);
                GetUCLAudiograms(ref laudiogram, ref raudiogram);
                // Speech results are stored on inherited properties, not on either audiogram.
                ReadTestSpeechResults();

                // The flag is computed only after all curves are stored, so it reflects
                // HasConventionalData on the fully filled audiogram.
                laudiogram.UsingHostAudiogram = laudiogram.HasConventionalData();
                raudiogram.UsingHostAudiogram = raudiogram.HasConventionalData();

                audiograms.Add(laudiogram);
                audiograms.Add(raudiogram);
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }

            return audiograms;
        }

        /// <summary>
        /// Extract all tone audiogram curves from session
        /// </summary>
        void GetToneAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            // From ReadAudiograms both arguments are newly constructed, so this early return is
            // not taken on that path.
            if (leftAudiogram == null || rightAudiogram == null)
            {
                return;
            }

            // A null collection leaves both audiograms unchanged.
            if (_TAudioSession.ToneThresholdAudiogram != null)
            {
                foreach (PRIVEVEXAudiometricStandardToneThresholdAudiogram audiosession in _TAudioSession.ToneThresholdAudiogram)
                {
                    // The signal output decides both the ear and which curve slot receives the
                    // result.
                    SignalOutput_Type source = audiosession.AudMeasurementConditions.StimulusSignalOutput;

                    if (source == SignalOutput_Type.NoSignalOutput)
                    {
                        continue;
                    }

                    // Null comes back for SPL-weighted sessions or an unset (zero) output, and
                    // those sessions are dropped. A session without usable points still yields an
                    // empty, non-null curve, and that curve is stored.
                    AudiogramCurve curve = GetCurveFromAudioSession(audiosession);

                    if (curve != null)
                    {
                        switch (source)
                        {
                            case SignalOutput_Type.InsertPhoneLeft:
                                // A left insert phone counts as in-situ only with transducer User1
                                // and the first hearing instrument in condition Aided1. For
                                // example, User1 with Aided1 goes to SetInSituACCurve, while User1
                                // with any other condition, or any other transducer, goes to the
                                // conventional AC slot.
                                if (audiosession.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.User1
                                    && audiosession.AudMeasurementConditions.HearingInstrument_1_Condition == HearingInstrumentCondition_Type.Aided1)
                                {
                                    curve.Type = AudiogramCurveType.AC_insitu;
                                    leftAudiogram.SetInSituACCurve(curve);
                                }
                                else
                                {
                                    if (audiosession.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.EARTONE3A)
                                    {
                                        // Only an EARTONE3A transducer changes LeftHeadPhones;
                                        // other transducers leave the inherited value as it was.
                                        LeftHeadPhones = AudiometerPhoneType.EarTone;
                                    }
                                    curve.Type = AudiogramCurveType.AirConduction;
                                    leftAudiogram.SetConventionalACCurve(curve);
                                }
                                break;
                            // Headphone air conduction is always stored as conventional; the
                            // transducer and aided condition are not checked here.
                            case SignalOutput_Type.AirConductorLeft:
                                curve.Type = AudiogramCurveType.AirConduction;
                                leftAudiogram.SetConventionalACCurve(curve);
                                break;
                            case SignalOutput_Type.BoneConductorLeft:
                                curve.Type = AudiogramCurveType.BoneConduction;
                                // Assigned directly, so when several left bone conduction sessions
                                // exist the last one in document order is kept.
                                leftAudiogram.BoneConduction = curve;
                                break;
                            case SignalOutput_Type.InsertPhoneRight:
                                // The right ear uses User2 instead of User1 for the in-situ test,
                                // so a User1 insert phone on the right is stored as conventional.
                                if (audiosession.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.User2
                                    && audiosession.AudMeasurementConditions.HearingInstrument_1_Condition == HearingInstrumentCondition_Type.Aided1)
                                {
                                    curve.Type = AudiogramCurveType.AC_insitu;
                                    rightAudiogram.SetInSituACCurve(curve);
                                }
                                else
                                {
                                    if (audiosession.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.EARTONE3A)
                                    {
                                        RightHeadPhones = AudiometerPhoneType.EarTone;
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
                            // Free-field, binaural and any other outputs have no tone threshold
                            // slot here, and their curves are discarded.
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extract all MCL audiogram curves from session
        /// </summary>
        void GetMCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if (leftAudiogram == null || rightAudiogram == null)
            {
                return;
            }

            // A null collection leaves both MCL slots unchanged.
            if (_TAudioSession.MostComfortableLevel != null)
            {
                foreach (PRIVEVEXAudiometricStandardMostComfortableLevel audiosession in _TAudioSession.MostComfortableLevel)
                {
                    SignalOutput_Type source = audiosession.AudMeasurementConditions.StimulusSignalOutput;

                    if (source == SignalOutput_Type.NoSignalOutput)
                    {
                        continue;
                    }

                    AudiogramCurve curve = GetCurveFromAudioSession(audiosession);

                    if (curve != null)
                    {
                        // The type is set before routing, so it is applied even when the switch
                        // then discards the curve.
                        curve.Type = AudiogramCurveType.MostComfortable;
                        switch (source)
                        {
                            // Air, free-field and insert outputs all share one MCL slot per ear
                            // with no in-situ distinction. A later session for the same ear
                            // replaces the earlier curve.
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

                            // Binaural and other outputs are not stored for MCL.
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extract all UCL audiogram curves from session
        /// </summary>
        void GetUCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if (leftAudiogram == null || rightAudiogram == null)
            {
                return;
            }

            if (_TAudioSession.UncomfortableLevel != null)
            {
                foreach (PRIVEVEXAudiometricStandardUncomfortableLevel audiosession in _TAudioSession.UncomfortableLevel)
                {
                    SignalOutput_Type source = audiosession.AudMeasurementConditions.StimulusSignalOutput;

                    if (source == SignalOutput_Type.NoSignalOutput)
                    {
                        continue;
                    }

                    AudiogramCurve curve = GetCurveFromAudioSession(audiosession);

                    if (curve != null)
                    {
                        // The in-situ rule matches the tone thresholds: User1 with Aided1 on the
                        // left and User2 with Aided1 on the right go to the in-situ LDL slot. No
                        // headphone type is recorded from UCL sessions.
                        switch (source)
                        {
                            case SignalOutput_Type.InsertPhoneLeft:

                                if (audiosession.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.User1
                                    && audiosession.AudMeasurementConditions.HearingInstrument_1_Condition == HearingInstrumentCondition_Type.Aided1)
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

                            // Unlike tone thresholds, free-field UCL sessions are accepted and
                            // stored as conventional.
                            case SignalOutput_Type.AirConductorLeft:
                            case SignalOutput_Type.FreeFieldLeft:
                                curve.Type = AudiogramCurveType.UCL;
                                leftAudiogram.SetConventionalLDLCurve(curve);
                                break;

                            case SignalOutput_Type.InsertPhoneRight:

                                if (audiosession.AudMeasurementConditions.StimulusTransducerType == Transducer_Type.User2
                                    && audiosession.AudMeasurementConditions.HearingInstrument_1_Condition == HearingInstrumentCondition_Type.Aided1)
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

                            // Binaural and other outputs are not stored for UCL.
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds word-recognition points per ear, or binaural, to inherited series, and records each
        /// session's highest accepted score in the matching WR or WRN property. A masking signal
        /// type of SpeechNoise selects the WRN targets; any other masking type selects WR.
        /// </summary>
        void ReadTestSpeechResults()
        {
            if (_TAudioSession.SpeechDiscriminationAudiogram != null)
            {
                foreach (var item in _TAudioSession.SpeechDiscriminationAudiogram)
                {
                    SignalOutput_Type source = item.AudMeasurementConditions.StimulusSignalOutput;

                    // This is break, not continue: the first session with no or unset signal
                    // output ends processing of all later speech sessions, and that session writes
                    // no score.
                    if (source == SignalOutput_Type.NoSignalOutput || source == 0)
                    {
                        break;
                    }

                    // The no-score value; it is replaced only when a point passes every filter
                    // below.
                    short maxSpeech = -32767;

                    AudioMetricMeasurementConditions_TypeStimulusSignalType noiselevel = item.AudMeasurementConditions.MaskingSignalType;

                    if (item.SpeechDiscriminationPoints != null)
                    {
                        foreach (var pItem in item.SpeechDiscriminationPoints)
                        {
                            // Points scored -32767, and any negative score, are skipped before
                            // conversion.
                            if (pItem.ScorePercent != -32767)
                            {
                                if (pItem.ScorePercent >= 0)
                                {
                                    short level = (short)pItem.StimulusLevel;
                                    double percent = (double)pItem.ScorePercent;

                                    // A point is accepted only with a score of at most 100 and a
                                    // level of at most 120 after the cast to short. For example,
                                    // level 130 at 90 percent is dropped and does not count toward
                                    // maxSpeech.
                                    if (percent <= 100.0 && level <= 120)
                                    {
                                        // Running maximum: accepted scores 40, 80 and 60 leave
                                        // maxSpeech at 80.
                                        maxSpeech = (short)Math.Max(pItem.ScorePercent, maxSpeech);

                                        // Here the first value is the stimulus level and the
                                        // second the percent score, whereas tone curves use
                                        // frequency first.
                                        AudiogramPoint point = new AudiogramPoint(level, percent);

                                        // Points go to the series for the same side and WR/WRN
                                        // choice that the score assignment below uses.
                                        switch (source)
                                        {
                                            case SignalOutput_Type.AirConductorRight:
                                            case SignalOutput_Type.FreeFieldRight:
                                            case SignalOutput_Type.InsertPhoneRight:
                                                if (noiselevel == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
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
                                                if (noiselevel == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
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
                                                if (noiselevel == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                                                {
                                                    SpeechScoreWRNBinaural.AddPoint(point);
                                                }
                                                else
                                                {
                                                    SpeechScoreWRBinaural.AddPoint(point);
                                                }
                                                break;

                                            // Other outputs add no points, although they can still
                                            // update maxSpeech.
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // After the loop maxSpeech is either the highest accepted score, 0 to 100, or
                    // -32767 when nothing was accepted.
                    if (maxSpeech < 0)
                    {
                        maxSpeech = -32767;
                    }

                    // Each session overwrites its property. A later session for the same side and
                    // masking choice with no accepted points therefore resets an earlier score to
                    // -32767.
                    switch (source)
                    {
                        case SignalOutput_Type.AirConductorRight:
                        case SignalOutput_Type.FreeFieldRight:
                        case SignalOutput_Type.InsertPhoneRight:
                            if (noiselevel == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                            {
                                WRNRight = maxSpeech;
                            }
                            else
                            {
                                WRRight = maxSpeech;
                            }
                            break;

                        case SignalOutput_Type.AirConductorLeft:
                        case SignalOutput_Type.FreeFieldLeft:
                        case SignalOutput_Type.InsertPhoneLeft:
                            if (noiselevel == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                            {
                                WRNLeft = maxSpeech;
                            }
                            else
                            {
                                WRLeft = maxSpeech;
                            }
                            break;

                        case SignalOutput_Type.AirConductorBinaural:
                        case SignalOutput_Type.FreeFieldBinaural:
                        case SignalOutput_Type.InsertPhoneBinaural:
                            if (noiselevel == AudioMetricMeasurementConditions_TypeStimulusSignalType.SpeechNoise)
                            {
                                WRNBinaural = maxSpeech;
                            }
                            else
                            {
                                WRBinaural = maxSpeech;
                            }
                            break;

                        // Outputs not listed set no score.
                        default:
                            break;
                    }
                }
            }
        }

        #region Curve Helpers
        /// <summary>
        /// Builds a curve of frequency and level points from one tone threshold session. It returns
        /// null for an unset (zero) signal output or SPL weighting, which the caller treats as a
        /// session to skip. Points after the first one without a frequency are ignored.
        /// CouldNotTest, DidNotTest and NotMeasurable points are dropped, and NoResponse points are
        /// kept with a flag. A point is marked masked only when a masking level is flagged as
        /// specified and a masking frequency is present; the masking frequency itself is not
        /// stored.
        /// </summary>
        AudiogramCurve GetCurveFromAudioSession(PRIVEVEXAudiometricStandardToneThresholdAudiogram audiogram)
        {
            SignalOutput_Type source = audiogram.AudMeasurementConditions.StimulusSignalOutput;
            dBweighting_Type dBWeighting = audiogram.AudMeasurementConditions.StimulusdBWeighting;

            if (source == 0 || dBWeighting == dBweighting_Type.SPL)
            {
                return null;
            }

            AudiogramCurve curve = new AudiogramCurve();
            if (audiogram.TonePoints != null)
            {
                foreach (var item in audiogram.TonePoints)
                {
                    if (item.StimulusFrequency == null)
                    {
                        break;
                    }

                    if (item.StimulusFrequency != null 
                        && item.TonePointStatus != PointStatus_Type.CouldNotTest
                        && item.TonePointStatus != PointStatus_Type.DidNotTest
                        && item.TonePointStatus != PointStatus_Type.NotMeasurable)
                    {
                        // If this conversion throws, the exception propagates to ReadAudiograms,
                        // whose catch then returns an empty list.
                        short frequency = Convert.ToInt16(item.StimulusFrequency);
                        double intensity = decimal.ToDouble(item.StimulusLevel);

                        AudiogramPoint point = new AudiogramPoint(frequency, intensity);
                        point.IsNoResponse = item.TonePointStatus == PointStatus_Type.NoResponse;

                        if (item.MaskingLevelSpecified && item.MaskingFrequency != null)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(item.MaskingLevel);
                            point.Intensity = intensity;
                        }

                        // Points keep document order; nothing here sorts them or removes duplicate
                        // frequencies.
                        curve.CurvePoints.Add(point);
                    }
                }
            }

            return curve;
        }

        /// <summary>
        /// Same steps as the tone threshold overload, applied to an MCL session. The three
        /// overloads are separate copies, so a change to one filter is not shared with the others.
        /// </summary>
        AudiogramCurve GetCurveFromAudioSession(PRIVEVEXAudiometricStandardMostComfortableLevel audiogram)
        {
            SignalOutput_Type source = audiogram.AudMeasurementConditions.StimulusSignalOutput;
            dBweighting_Type dBWeighting = audiogram.AudMeasurementConditions.StimulusdBWeighting;

            // SPL-weighted MCL sessions are discarded just like tone sessions.
            if (source == 0 || dBWeighting == dBweighting_Type.SPL)
            {
                return null;
            }

            AudiogramCurve curve = new AudiogramCurve();
            if (audiogram.TonePoints != null)
            {
                foreach (var item in audiogram.TonePoints)
                {
                    if (item.StimulusFrequency == null)
                    {
                        // The first point without a frequency ends the loop for this MCL session.
                        break;
                    }

                    if (item.StimulusFrequency != null 
                        && item.TonePointStatus != PointStatus_Type.CouldNotTest
                        && item.TonePointStatus != PointStatus_Type.DidNotTest
                        && item.TonePointStatus != PointStatus_Type.NotMeasurable)
                    {
                        short frequency = Convert.ToInt16(item.StimulusFrequency);
                        double intensity = decimal.ToDouble(item.StimulusLevel);

                        AudiogramPoint point = new AudiogramPoint(frequency, intensity);
                        point.IsNoResponse = item.TonePointStatus == PointStatus_Type.NoResponse;

                        // The masking rule matches the tone overload: both conditions are needed
                        // before IsMasked is set.
                        if (item.MaskingLevelSpecified && item.MaskingFrequency != null)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(item.MaskingLevel);
                            point.Intensity = intensity;
                        }

                        curve.CurvePoints.Add(point);
                    }
                }
            }

            return curve;
        }

        /// <summary>
        /// Same steps as the tone threshold overload, applied to a UCL session; it returns null
        /// under the same conditions.
        /// </summary>
        AudiogramCurve GetCurveFromAudioSession(PRIVEVEXAudiometricStandardUncomfortableLevel audiogram)
        {
            SignalOutput_Type source = audiogram.AudMeasurementConditions.StimulusSignalOutput;
            dBweighting_Type dBWeighting = audiogram.AudMeasurementConditions.StimulusdBWeighting;

            if (source == 0 || dBWeighting == dBweighting_Type.SPL)
            {
                return null;
            }

            AudiogramCurve curve = new AudiogramCurve();
            if (audiogram.TonePoints != null)
            {
                foreach (var item in audiogram.TonePoints)
                {
                    // The first point without a frequency ends the loop, so later UCL points are
                    // dropped.
                    if (item.StimulusFrequency == null)
                    {
                        break;
                    }

                    if (item.StimulusFrequency != null 
                        && item.TonePointStatus != PointStatus_Type.CouldNotTest
                        && item.TonePointStatus != PointStatus_Type.DidNotTest
                        && item.TonePointStatus != PointStatus_Type.NotMeasurable)
                    {
                        // A failing conversion here also empties the whole ReadAudiograms result
                        // through its catch.
                        short frequency = Convert.ToInt16(item.StimulusFrequency);
                        double intensity = decimal.ToDouble(item.StimulusLevel);

                        AudiogramPoint point = new AudiogramPoint(frequency, intensity);
                        point.IsNoResponse = item.TonePointStatus == PointStatus_Type.NoResponse;

                        if (item.MaskingLevelSpecified && item.MaskingFrequency != null)
                        {
                            point.IsMasked = true;
                            point.MaskingIntensity = Decimal.ToDouble(item.MaskingLevel);
                            point.Intensity = intensity;
                        }

                        // A point is added even when it is a NoResponse point, so callers receive
                        // those points with IsNoResponse set.
                        curve.CurvePoints.Add(point);
                    }
                }
            }

            // An empty but non-null curve comes back when TonePoints is null or every point is
            // filtered out.
            return curve;
        }
        #endregion
    }
}
