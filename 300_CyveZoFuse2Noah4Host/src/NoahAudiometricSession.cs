/*
 * Reads a byte image of an audiometric session into left and right Audiogram objects plus speech
 * word-recognition results. The abstract base holds the speech scores, speech curves and headphone
 * types, which a reader fills as a side effect, while ReadAudiograms returns the tone audiograms.
 * The type-100 reader converts the bytes to a TAudioSession100 and keeps it in a field. It then
 * walks the threshold, most-comfortable and uncomfortable-level tone arrays, and finally the
 * speech array, turning each used entry into a curve through GetCurveFromAudioSession and routing
 * it by its first signal output. Exceptions during reading are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Noah4Host
{

    /// <summary>
    /// Base for version-specific session readers. Scores start at -32767, the same marker the
    /// speech reader uses for a missing score, and keep that value unless a matching speech entry
    /// is read.
    /// </summary>
    public abstract class NoahAudiometricSession
    {
        private AudiometerPhoneType _LeftHeadPhones;
        private AudiometerPhoneType _RightHeadPhones;
        private short _WRRight = -32767;
        private short _WRNRight = -32767;
        private short _WRLeft = -32767;
        private short _WRNLeft = -32767;
        private short _WRBinaural = -32767;
        private short _WRNBinaural = -32767;

        /// <summary>
        /// The speech curves are created once per instance and only ever receive points, so reading
        /// twice with one instance adds the second session's points to those from the first.
        /// </summary>
        private AudiogramCurve _SpeechScoreWRRight = new AudiogramCurve(AudiogramCurveType.WRCurveRight);
        private AudiogramCurve _SpeechScoreWRLeft = new AudiogramCurve(AudiogramCurveType.WRCurveRight);
        private AudiogramCurve _SpeechScoreWRNRight = new AudiogramCurve(AudiogramCurveType.WRCurveRight);
        private AudiogramCurve _SpeechScoreWRNLeft = new AudiogramCurve(AudiogramCurveType.WRCurveRight);
        private AudiogramCurve _SpeechScoreWRBinaural = new AudiogramCurve(AudiogramCurveType.WRCurveRight);
        private AudiogramCurve _SpeechScoreWRNBinaural = new AudiogramCurve(AudiogramCurveType.WRCurveRight);

        /// <summary>
        /// Implementations return the audiograms read from the bytes and may fill the properties
        /// below as a side effect.
        /// </summary>
        public abstract IList<IAudiogram> ReadAudiograms(byte[] byteArray);

        public AudiometerPhoneType LeftHeadPhones
        {
            get { return _LeftHeadPhones; }
            set { _LeftHeadPhones = value; }
        }
        public AudiometerPhoneType RightHeadPhones
        {
            get { return _RightHeadPhones; }
            set { _RightHeadPhones = value; }
        }
        public short WRRight
        {
            get { return _WRRight; }
            set { _WRRight = value; }
        }
        public short WRNRight
        {
            get { return _WRNRight; }
            set { _WRNRight = value; }
        }
        public short WRLeft
        {
            get { return _WRLeft; }
            set { _WRLeft = value; }
        }
        public short WRNLeft
        {
            get { return _WRNLeft; }
            set { _WRNLeft = value; }
        }
        public short WRBinaural
        {
            get { return _WRBinaural; }
            set { _WRBinaural = value; }
        }
        public short WRNBinaural
        {
            get { return _WRNBinaural; }
            set { _WRNBinaural = value; }
        }
        public AudiogramCurve SpeechScoreWRRight
        {
            get { return _SpeechScoreWRRight; }
        }
        public AudiogramCurve SpeechScoreWRLeft
        {
            get { return _SpeechScoreWRLeft; }
        }
        public AudiogramCurve SpeechScoreWRNRight
        {
            get { return _SpeechScoreWRNRight; }
        }
        public AudiogramCurve SpeechScoreWRNLeft
        {
            get { return _SpeechScoreWRNLeft; }
        }
        public AudiogramCurve SpeechScoreWRBinaural
        {
            get { return _SpeechScoreWRBinaural; }
        }
        public AudiogramCurve SpeechScoreWRNBinaural
        {
            get { return _SpeechScoreWRNBinaural; }
        }

    }
    public class NoahAudiometricSessionType100 : NoahAudiometricSession
    {
        /// <summary>
        /// Assigned by ReadAudiograms before any helper runs; the Get* methods and
        /// ReadTestSpeechResults read only from this field.
        /// </summary>
        TAudioSession100 _TAudioSession;

        /// <summary>
        /// Returns an empty list for null input. On success the list holds exactly two items, left
        /// then right. If the conversion or any helper throws, the exception is logged and the
        /// empty list is returned, so callers must not assume two entries.
        /// </summary>
        public override IList<IAudiogram> ReadAudiograms(byte[] byteArray)
        {
            IList<IAudiogram> audiogramList = new List<IAudiogram>();
            if (byteArray == null)
            { 
                return audiogramList;
            }

            try
            {
                _TAudioSession = byteArray.ToTAudioSession100();
                Audiogram leftAudiogram = new Audiogram(CyveZo.XPlatform.Common.EarSide.Left);
                Audiogram rightAudiogram = new Audiogram(CyveZo.XPlatform.Common.EarSide.Right);

                // The three tone readers fill separate curves of the two audiograms, while the
                // speech step writes only base-class properties.
                GetToneAudiograms(ref leftAudiogram, ref rightAudiogram);
                GetMCLAudiograms(ref leftAudiogram, ref rightAudiogram);
                GetUCLAudiograms(ref leftAudiogram, ref rightAudiogram);
                ReadTestSpeechResults();

                // This must follow the readers, because it checks HasConventionalData only after
                // all curves are in place.
                leftAudiogram.UsingHostAudiogram = leftAudiogram.HasConventionalData();
                rightAudiogram.UsingHostAudiogram = rightAudiogram.HasConventionalData();

                audiogramList.Add(leftAudiogram);
                audiogramList.Add(rightAudiogram);

            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return audiogramList;
        }
        /// <summary>
        /// Maps each used threshold entry by its first signal output. Conventional and in-situ air
        /// conduction both become the ear's AirConduction curve, and bone conduction becomes its
        /// BoneConduction curve. Entries are read in array order and a later entry replaces an
        /// earlier one of the same ear and kind, so an in-situ left entry after a conventional left
        /// one leaves the in-situ curve as the left air conduction. Outputs missing from the switch
        /// are dropped.
        /// </summary>
        private void GetToneAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if (leftAudiogram == null || rightAudiogram == null)
                return;

            foreach (TToneAudiogram audiogram in _TAudioSession.ToneTHRAudiogram)
            {
                TSignalOutput signalOutput1 = audiogram.MeasCondition.SignalOutput1;
                if (signalOutput1 == TSignalOutput.so_NoSignalOutput)
                {
                    continue;
                }

                AudiogramCurve curve = GetCurveFromAudioSession(audiogram);
                if (curve == null)
                {
                    continue;
                }
                switch (signalOutput1)
                {
                    case TSignalOutput.so_ACL:
                    case TSignalOutput.so_IPL:
                        // An in-situ entry measured with TT_EARTONE3A sets that ear's phone type
                        // to EarTone; nothing here sets it back to another type.
                        if (signalOutput1 == TSignalOutput.so_IPL && audiogram.MeasCondition.TransType1 == TTransType.TT_EARTONE3A)
                            LeftHeadPhones = AudiometerPhoneType.EarTone;

                        // GetCurveFromAudioSession returns an untyped curve, so its type is set
                        // here before the curve is stored.
                        curve.Type = AudiogramCurveType.AirConduction;
                        leftAudiogram.AirConduction = curve;
                        break;
                    case TSignalOutput.so_BCL:
                        curve.Type = AudiogramCurveType.BoneConduction;
                        leftAudiogram.BoneConduction = curve;
                        break;
                    case TSignalOutput.so_ACR:
                    case TSignalOutput.so_IPR:
                        if (signalOutput1 == TSignalOutput.so_IPR && audiogram.MeasCondition.TransType1 == TTransType.TT_EARTONE3A)
                            RightHeadPhones = AudiometerPhoneType.EarTone;

                        curve.Type = AudiogramCurveType.AirConduction;
                        rightAudiogram.AirConduction = curve;
                        break;
                    case TSignalOutput.so_BCR:
                        curve.Type = AudiogramCurveType.BoneConduction;
                        rightAudiogram.BoneConduction = curve;
                        break;
                }


            }
        }
        /// <summary>
        /// Only so_ACL and so_ACR entries become most-comfortable curves; other outputs are
        /// skipped, and a later entry for an ear replaces an earlier one.
        /// </summary>
        private void GetMCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if (leftAudiogram == null || rightAudiogram == null)
                return;

            foreach (TToneAudiogram audiogram in _TAudioSession.ToneMCLAudiogram)
            {
                TSignalOutput signalOutput1 = audiogram.MeasCondition.SignalOutput1;
                if (signalOutput1 == TSignalOutput.so_NoSignalOutput)
                {
                    continue;
                }

                AudiogramCurve curve = GetCurveFromAudioSession(audiogram);
                if (curve == null)
                {
                    continue;
                }

                curve.Type = AudiogramCurveType.MostComfortable;
                switch (signalOutput1)
                {
                    case TSignalOutput.so_ACL:
                        leftAudiogram.MostComfortable = curve;
                        break;
                    case TSignalOutput.so_ACR:
                        rightAudiogram.MostComfortable = curve;
                        break;
                }


            }
        }
        /// <summary>
        /// Same mapping for uncomfortable levels, which are stored as UnComfortableLevel with type
        /// UCL.
        /// </summary>
        private void GetUCLAudiograms(ref Audiogram leftAudiogram, ref Audiogram rightAudiogram)
        {
            if (leftAudiogram == null || rightAudiogram == null)
                return;

            foreach (TToneAudiogram audiogram in _TAudioSession.ToneUCLAudiogram)
            {
                TSignalOutput signalOutput1 = audiogram.MeasCondition.SignalOutput1;
                if (signalOutput1 == TSignalOutput.so_NoSignalOutput)
                {
                    continue;
                }

                AudiogramCurve curve = GetCurveFromAudioSession(audiogram);
                if (curve == null)
                {
                    continue;
                }

                curve.Type = AudiogramCurveType.UCL;
                switch (signalOutput1)
                {
                    case TSignalOutput.so_ACL:
                        leftAudiogram.UnComfortableLevel = curve;
                        break;
                    case TSignalOutput.so_ACR:
                        rightAudiogram.UnComfortableLevel = curve;
                        break;
                }


            }
        }
        /// <summary>
        /// Turns each speech entry into curve points and a best score. Results are routed by side
        /// (right, left or binaural, across AC, free-field and in-situ outputs) and by whether the
        /// second signal type is st_SN, which selects the WRN variant.
        /// </summary>
        private void ReadTestSpeechResults()
        {
            // Loop through the array to find the types of speech test to process
            foreach (TSpeechDLAudiogram speechScoreDL in _TAudioSession.SpeechDLAudiogram)
            {
                TSignalOutput speechOutput = speechScoreDL.MeasCondition.SignalOutput1;
                if (speechOutput == TSignalOutput.so_NoSignalOutput || (int)speechOutput == 0)
                {
                    // Reading stops at the first unused entry instead of skipping it, so entries
                    // after an empty one are never read.
                    break;
                }

                short maxScore = -32767;
                TSignalType speechTestType = speechScoreDL.MeasCondition.SignalType2;
                foreach (TSpeechPoint point in speechScoreDL.Curve)
                {
                    if (point.ScorePct != -32767) // NoValue
                    {
                        // Intensity1 is held in tenths of a dB and is truncated to whole dB here,
                        // so 655 becomes 65.
                        short intensity = (short)(point.Intensity1 / 10.0);
                        // ScorePct is divided by 100 in integer arithmetic before it is widened to
                        // double, so 8550 becomes 85.
                        double score = point.ScorePct / 100;
                        // Points above a score of 100 or above 120 dB are dropped and do not count
                        // toward the best score.
                        if (score > 100 || intensity > 120)
                            continue;


                        // The best score keeps raw ScorePct units, while the curve point receives
                        // the divided value.
                        maxScore = Math.Max(point.ScorePct, maxScore);
                        // Speech points take the presentation level first and the score second,
                        // whereas tone points take frequency and level.
                        AudiogramPoint audiogramPoint = new AudiogramPoint(intensity, score);
                        switch (speechOutput)
                        {
                            case TSignalOutput.so_ACR:
                            case TSignalOutput.so_FFR:
                            case TSignalOutput.so_IPR:
                                if (speechTestType == TSignalType.st_SN)
                                    SpeechScoreWRNRight.AddPoint(audiogramPoint);
                                else
                                    SpeechScoreWRRight.AddPoint(audiogramPoint);
                                break;
                            case TSignalOutput.so_ACL:
                            case TSignalOutput.so_FFL:
                            case TSignalOutput.so_IPL:
                                if (speechTestType == TSignalType.st_SN)
                                    SpeechScoreWRNLeft.AddPoint(audiogramPoint);
                                else
                                    SpeechScoreWRLeft.AddPoint(audiogramPoint);
                                break;
                            case TSignalOutput.so_ACBin:
                            case TSignalOutput.so_FFBin:
                            case TSignalOutput.so_IPBin:
                                if (speechTestType == TSignalType.st_SN)
                                    SpeechScoreWRNBinaural.AddPoint(audiogramPoint);
                                else
                                    SpeechScoreWRBinaural.AddPoint(audiogramPoint);
                                break;
                        }
                    }
                }
                // A best score below zero is set to the -32767 marker. An entry with no valid
                // points also ends at -32767 and overwrites the matching property with that
                // marker.
                if (maxScore < 0)
                    maxScore = -32767;

                // Scores are assigned per entry, so a later entry for the same side and test type
                // replaces the earlier score, while its points are added to the same curve.
                switch (speechOutput)
                {
                    case TSignalOutput.so_ACR:
                    case TSignalOutput.so_FFR:
                    case TSignalOutput.so_IPR:
                        if (speechTestType == TSignalType.st_SN)
                            WRNRight = maxScore;
                        else
                            WRRight = maxScore;
                        break;
                    case TSignalOutput.so_ACL:
                    case TSignalOutput.so_FFL:
                    case TSignalOutput.so_IPL:
                        if (speechTestType == TSignalType.st_SN)
                            WRNLeft = maxScore;
                        else
                            WRLeft = maxScore;
                        break;
                    case TSignalOutput.so_ACBin:
                    case TSignalOutput.so_FFBin:
                    case TSignalOutput.so_IPBin:
                        if (speechTestType == TSignalType.st_SN)
                            WRNBinaural = maxScore;
                        else
                            WRBinaural = maxScore;
                        break;
                }

            }
        }
        /// <summary>
        /// Builds an untyped curve from one tone entry, or returns null when the entry has no
        /// output or uses SPL weighting. Reading stops at the first Freq1 of -32767. Points with
        /// frequency 0, or with a could-not-test, did-not-test or not-measurable status, are
        /// skipped. Levels are converted from tenths of a dB, so 355 becomes 35.5. A curve with no
        /// usable points is returned empty, not null.
        /// </summary>
        private AudiogramCurve GetCurveFromAudioSession(TToneAudiogram audiogram)
        {
            TSignalOutput signalOutput1 = audiogram.MeasCondition.SignalOutput1;
            TdBWeighting dBWeighting1 = audiogram.MeasCondition.dBWeighting1;
            if (signalOutput1 == 0 || dBWeighting1 == TdBWeighting.DW_SPL)
            {
                return null;
            }
            AudiogramCurve curve = new AudiogramCurve();
            foreach (TTonePoint point in audiogram.Curve)
            {
                if (point.Freq1 == -32767)
                {
                    break;
                }
                if (point.Freq1 != 0 && point.Status != TPointStatus.ps_CouldNotTest && point.Status != TPointStatus.ps_DidNotTest && point.Status != TPointStatus.ps_NotMeasureable)
                {
                    short frequency = (short)point.Freq1;
                    double intensity = (double)point.Intensity1 / 10.0;
                    AudiogramPoint aCPoint = new AudiogramPoint(frequency, intensity);
                    // A point counts as masked only when it has a masking level and its second
                    // frequency equals its first.
                    if (point.Intensity2 != -32767 && point.Freq1 == point.Freq2)
                    {
                        aCPoint.IsMasked = true;
                        aCPoint.MaskingIntensity = (double)point.Intensity2 / 10.0;
                    }
                    curve.CurvePoints.Add(aCPoint);
                }
            }
            return curve;
        }
    }
}
