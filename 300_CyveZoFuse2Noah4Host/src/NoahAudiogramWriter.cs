/*
 * Serializes a left and a right IAudiogram into the byte image of a TAudioSession200 record. Write
 * turns a zero-filled buffer into the session structure and resets its tone and speech arrays. It
 * then fills the threshold, most-comfortable and uncomfortable-level tone arrays in that order and
 * converts the structure back to bytes. Each per-curve writer takes one curve from one ear and
 * fills the current slot through WriteAudiogram only when that curve has data; WriteAudiogram sets
 * the measurement condition and copies the points. The slot-filling methods place the curves they
 * write in consecutive array entries, so a curve without data leaves no empty slot between the
 * ones that are written.
 */
using System;
using System.Linq;

using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Noah4Host
{
    /// <summary>
    /// Holds the two ear audiograms from construction until Dispose; either may be null, and Write
    /// returns null only when both are.
    /// </summary>
    public class NoahAudiogramWriter : IDisposable
    {
        private IAudiogram _LeftAudiogram = null;
        private IAudiogram _RightAudiogram = null;

        private class Constants
        {
            public const int InvalidIndex = -1;
        }


        /// <summary>
        /// Stores the references as given without checking them; a null ear contributes no curves
        /// to the output.
        /// </summary>
        public NoahAudiogramWriter(IAudiogram leftAudiogram, IAudiogram rightAudiogram)
        {
            _LeftAudiogram = leftAudiogram;
            _RightAudiogram = rightAudiogram;

        }
        /// <summary>
        /// Returns null when neither ear has an audiogram; otherwise it returns the full byte
        /// image, even when every curve is empty and only the reset defaults are present.
        /// </summary>
        public byte[] Write()
        {
            if (_LeftAudiogram == null && _RightAudiogram == null)
                return null;

            // The buffer is converted before anything is written, so any field that is neither
            // reset nor written below stays zero in the returned bytes.
            byte[] byteArray = new byte[36128];
            TAudioSession200 audiogramSession = byteArray.ToTAudioSession200();
            // Resetting has to come before the curve writers, because they fill only the slots
            // they use and leave the remaining slots with their reset values.
            ResetAudiogram(ref audiogramSession);

            WriteTHRCurves(ref audiogramSession);
            WriteMCLCurves(ref audiogramSession);
            WriteUCLCurves(ref audiogramSession);


            return audiogramSession.ToByteArray();
            
        }
        /// <summary>
        /// Resets all seven tone and speech arrays, including the speech arrays this class never
        /// fills, and sets the tone average choice of both ears to CC_500_1k_2k.
        /// </summary>
        private void ResetAudiogram(ref TAudioSession200 audiogramSession)
        {
            audiogramSession.ToneTHRAudiogram.ResetToDefaults();
            audiogramSession.ToneMCLAudiogram.ResetToDefaults();
            audiogramSession.ToneUCLAudiogram.ResetToDefaults();

            audiogramSession.SpeechDLAudiogram.ResetToDefaults();
            audiogramSession.SpeechSRTAudiogram.ResetToDefaults();
            audiogramSession.SpeechMCLAudiogram.ResetToDefaults();
            audiogramSession.SpeechUCLAudiogram.ResetToDefaults();

            audiogramSession.ToneAvgCalcValues.LeftEar1 = TToneAvg.CC_500_1k_2k;
            audiogramSession.ToneAvgCalcValues.RightEar1 = TToneAvg.CC_500_1k_2k;

        }
        /// <summary>
        /// Fills ToneTHRAudiogram in a fixed order: conventional AC left, AC right, BC left, BC
        /// right, in-situ AC left, in-situ AC right. The index advances only after a write, so
        /// curves pack into consecutive slots; with no left AC but a right AC and a left BC, the
        /// right AC lands in slot 0 and the left BC in slot 1. At most slots 0 to 5 are touched.
        /// </summary>
        private void WriteTHRCurves(ref TAudioSession200 session)
        {
            int toneArrayIndex = 0;
            bool didWrite = false;

            didWrite = WriteACLeft(ref session.ToneTHRAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            didWrite = WriteACRight(ref session.ToneTHRAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            didWrite = WriteBCLeft(ref session.ToneTHRAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            didWrite = WriteBCRight(ref session.ToneTHRAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            didWrite = WriteInSituACLeft(ref session.ToneTHRAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            // The last writer's result is not checked because no later curve needs the next slot.
            WriteInSituACRight(ref session.ToneTHRAudiogram[toneArrayIndex]);

        }
        
        /// <summary>
        /// Left MCL goes to slot 0 when present; right MCL then takes slot 1, or slot 0 when the
        /// left one was absent.
        /// </summary>
        private void WriteMCLCurves(ref TAudioSession200 session)
        {
            int toneArrayIndex = 0;
            bool didWrite = false;

            didWrite = WriteMCLLeft(ref session.ToneMCLAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            WriteMCLRight(ref session.ToneMCLAudiogram[toneArrayIndex]);

        }
        /// <summary>
        /// Packs conventional and in-situ uncomfortable-level curves in the order left, right,
        /// in-situ left, in-situ right, using at most slots 0 to 3.
        /// </summary>
        private void WriteUCLCurves(ref TAudioSession200 session)
        {
            int toneArrayIndex = 0;
            bool didWrite = false;

            didWrite = WriteUCLLeft(ref session.ToneUCLAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            didWrite = WriteUCLRight(ref session.ToneUCLAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            didWrite = WriteInSituUCLLeft(ref session.ToneUCLAudiogram[toneArrayIndex]);
            if (didWrite)
                toneArrayIndex++;

            WriteInSituUCLRight(ref session.ToneUCLAudiogram[toneArrayIndex]);

        }


        /// <summary>
        /// Each Write* helper fetches one curve from one ear. It writes the slot only when the
        /// curve exists and HasData returns true, and it reports whether the slot was used so the
        /// caller knows when to advance its index. This helper takes the left conventional
        /// air-conduction curve and tags it so_ACL.
        /// </summary>
        private bool WriteACLeft(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_LeftAudiogram != null)
            {
                IAudiogramCurve curve = _LeftAudiogram.GetConventionalACCurve();
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_ACL);
                    didWrite = true;
                }
            }
            return didWrite;
        }
        private bool WriteACRight(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_RightAudiogram != null)
            {
                IAudiogramCurve curve = _RightAudiogram.GetConventionalACCurve();
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_ACR);
                    didWrite = true;
                }
            }
            return didWrite;
        }
        /// <summary>
        /// Bone-conduction curves are read from the BoneConduction property instead of a getter and
        /// are tagged so_BCL or so_BCR.
        /// </summary>
        private bool WriteBCLeft(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_LeftAudiogram != null)
            {
                IAudiogramCurve curve = _LeftAudiogram.BoneConduction;
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_BCL);
                    didWrite = true;
                }
            }
            return didWrite;
        }
        private bool WriteBCRight(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_RightAudiogram != null)
            {
                IAudiogramCurve curve = _RightAudiogram.BoneConduction;
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_BCR);
                    didWrite = true;
                }
            }
            return didWrite;
        }
        /// <summary>
        /// In-situ air-conduction curves are tagged so_IPL here and so_IPR for the right ear.
        /// </summary>
        private bool WriteInSituACLeft(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_LeftAudiogram != null)
            {
                IAudiogramCurve curve = _LeftAudiogram.GetInSituACCurve();
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_IPL);
                    // These assignments must come after WriteAudiogram, because
                    // ResetMeasurementCondition sets Condition1 to unaided and would overwrite
                    // them; left in-situ curves use TT_User1 and right ones use TT_User2.
                    audiogram.MeasCondition.TransType1 = TTransType.TT_User1;
                    audiogram.MeasCondition.Condition1 = THICondition.hc_Aided1;
                    didWrite = true;
                }
            }
            return didWrite;
        }
        private bool WriteInSituACRight(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_RightAudiogram != null)
            {
                IAudiogramCurve curve = _RightAudiogram.GetInSituACCurve();
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_IPR);
                    audiogram.MeasCondition.TransType1 = TTransType.TT_User2;
                    audiogram.MeasCondition.Condition1 = THICondition.hc_Aided1;
                    didWrite = true;
                }
            }
            return didWrite;
        }
        /// <summary>
        /// Most-comfortable curves reuse the conventional outputs so_ACL and so_ACR; the array they
        /// are written into is what marks them as MCL.
        /// </summary>
        private bool WriteMCLLeft(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_LeftAudiogram != null)
            {
                IAudiogramCurve curve = _LeftAudiogram.MostComfortable;
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_ACL);
                    didWrite = true;
                }
            }
            return didWrite;
        }
        private bool WriteMCLRight(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_RightAudiogram != null)
            {
                IAudiogramCurve curve = _RightAudiogram.MostComfortable;
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_ACR);
                    didWrite = true;
                }
            }
            return didWrite;
        }
        private bool WriteUCLLeft(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_LeftAudiogram != null)
            {
                // The uncomfortable-level array is fed from the ear's conventional LDL curve.
                IAudiogramCurve curve = _LeftAudiogram.GetConventionalLDLCurve();
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_ACL);
                    didWrite = true;
                }
            }
            return didWrite;
        }
        private bool WriteUCLRight(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_RightAudiogram != null)
            {
                IAudiogramCurve curve = _RightAudiogram.GetConventionalLDLCurve();
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_ACR);
                    didWrite = true;
                }
            }
            return didWrite;
        }
        private bool WriteInSituUCLLeft(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_LeftAudiogram != null)
            {
                IAudiogramCurve curve = _LeftAudiogram.GetInSituLDLCurve();
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_IPL);
                    audiogram.MeasCondition.TransType1 = TTransType.TT_User1;
                    audiogram.MeasCondition.Condition1 = THICondition.hc_Aided1;
                    didWrite = true;
                }
            }
            return didWrite;
        }
        private bool WriteInSituUCLRight(ref TToneAudiogram200 audiogram)
        {
            bool didWrite = false;

            if (_RightAudiogram != null)
            {
                IAudiogramCurve curve = _RightAudiogram.GetInSituLDLCurve();
                if (curve?.HasData() == true)
                {
                    WriteAudiogram(curve, ref audiogram, TSignalOutput.so_IPR);
                    audiogram.MeasCondition.TransType1 = TTransType.TT_User2;
                    audiogram.MeasCondition.Condition1 = THICondition.hc_Aided1;
                    didWrite = true;
                }
            }
            return didWrite;
        }
        /// <summary>
        /// Writes the slot's measurement condition first and then its points. The condition counts
        /// as masked when at least one point of the curve is masked, even if the other points are
        /// not.
        /// </summary>
        private void WriteAudiogram(IAudiogramCurve source, ref TToneAudiogram200 audiogram, TSignalOutput signalOutput1)
        {
            if (source == null)
                return;

            bool isMasked = source.CurvePoints.Any(p => ((IAudiogramPoint)p).IsMasked);
            ResetMeasurementCondition(ref audiogram.MeasCondition, signalOutput1, isMasked);
            CopyValues(source, ref audiogram.Curve);

        }

        /// <summary>
        /// Overwrites the first-signal fields with a continuous tone at HTL weighting, unaided, and
        /// with every modulation, pulse, on/off time and SiSi parameter set to zero.
        /// </summary>
        private void ResetMeasurementCondition(ref TMeasureMentCondition200 measCondition, TSignalOutput signalOutput1, bool isMasked)
        {
            measCondition.SignalType1 = TSignalType.st_Tone;
            measCondition.SignalOutput1 = signalOutput1;
            measCondition.PresentType1 = TPresentType.pt_Continuous;
            measCondition.dBWeighting1 = TdBWeighting.DW_HTL;
            measCondition.Condition1 = THICondition.hc_UnAided;
            measCondition.WarbleModFreq1 = 0;
            measCondition.WarbleModFreq2 = 0;
            measCondition.WarbleModSize1 = 0;
            measCondition.WarbleModSize2 = 0;
            measCondition.PulseModFreq1 = 0;
            measCondition.PulseModFreq2 = 0;
            measCondition.PulseDutyCycle1 = 0;
            measCondition.PulseDutyCycle2 = 0;
            measCondition.AMModSize1 = 0;
            measCondition.AMModSize2 = 0;
            measCondition.FMModSize1 = 0;
            measCondition.FMModSize2 = 0;
            measCondition.OnTime1 = 0;
            measCondition.OnTime2 = 0;
            measCondition.OffTime1 = 0;
            measCondition.OffTime2 = 0;
            measCondition.SiSiParm1 = 0;
            measCondition.SiSiParm2 = 0;

            // Second-signal fields are set only for masked curves, using the masking output that
            // GetMaskedSignalOutput derives from the test output; unmasked curves keep the values
            // left by the reset.
            if (isMasked)
            {
                measCondition.SignalOutput2 = signalOutput1.GetMaskedSignalOutput();
                measCondition.PresentType2 = TPresentType.pt_Continuous;
                measCondition.dBWeighting2 = TdBWeighting.DW_HTL;
            }
        }
        /// <summary>
        /// Copies points in source order and skips any point whose intensity is NaN. The write
        /// index advances only for copied points, so they are packed from entry 0 and the later
        /// entries keep their reset values.
        /// </summary>
        private void CopyValues(IAudiogramCurve source, ref TTonePoint[] destination)
        {
            if (source == null)
                return;

            int i = 0;

            foreach (IAudiogramPoint point in source.CurvePoints)
            {
                if (!double.IsNaN(point.Intensity))
                {
                    destination[i].Freq1 = (short)point.Frequency;
                    // Levels are stored as short tenths of a dB, so 35.5 becomes 355; the cast
                    // truncates, so 35.57 also becomes 355.
                    destination[i].Intensity1 = (short)(point.Intensity * 10);
                    destination[i].Freq2 = 0;
                    // A no-response point keeps its level and is marked only through Status.
                    destination[i].Status = point.IsNoResponse ? TPointStatus.ps_NoResponse : TPointStatus.ps_NoStatus;

                    if (point.IsMasked)
                    {
                        destination[i].Intensity2 = (short)(point.MaskingIntensity * 10);
                    }
                    else
                    {
                        // -32767 marks an unmasked point; the session reader below treats the same
                        // marker as meaning no masking level.
                        destination[i].Intensity2 = -32767;
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Drops both references, so a later Write returns null.
        /// </summary>
        public void Dispose()
        {
            _LeftAudiogram = null;
            _RightAudiogram = null;
        }
    }
}
