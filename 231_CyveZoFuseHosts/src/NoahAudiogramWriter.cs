/*
 * Turns a left and a right Audiogram into a Noah TAudioSession200 byte image, and separately into
 * XML-based AudiogramData items. Write builds a session from a zero-filled buffer, resets every
 * audiogram array to placeholder values, fills the tone threshold, MCL and UCL slots, and then
 * marshals the session back to bytes. Each per-curve writer reports whether it wrote anything, so
 * the slot index advances only for curves that have data. Both audiograms are held in fields set
 * by the constructor and cleared by Dispose.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse2.Noah4Host;

namespace CyveZo.Fuse.Hosts
{
    public class NoahAudiogramWriter : IDisposable
    {
        private class Constants
        {
            public const int InvalidIndex = -1;
        }

        /// <summary>
        /// Either side may be null; each writer checks its side before reading from it.
        /// </summary>
        private Audiogram _LeftAudiogram;
        private Audiogram _RightAudiogram;

        public NoahAudiogramWriter(Audiogram leftAudiogram, Audiogram rightAudiogram)
        {
            _LeftAudiogram = leftAudiogram;
            _RightAudiogram = rightAudiogram;
        }

        /// <summary>
        /// Returns null when neither side is set. The order is fixed: the reset comes first,
        /// because the curve writers set only channel 1 and, when masked, part of channel 2, and
        /// they rely on the reset for every other field. Thresholds, MCL and UCL follow, and the
        /// session is then marshalled to bytes. If marshalling fails, ToByteArray gives an empty
        /// array.
        /// </summary>
        public byte[] Write()
        {
            if (_LeftAudiogram == null && _RightAudiogram == null)
            {
                return null;
            }

            // The session starts as the struct marshalled from a zero-filled byte buffer;
            // ResetAudiogram then overwrites its audiogram arrays.
            TAudioSession200 audiogramSession = new byte[36128].ToTAudioSession200();

            ResetAudiogram(ref audiogramSession);

            WriteTHRCurves(ref audiogramSession);

            WriteMCLCurves(ref audiogramSession);

            WriteUCLCurves(ref audiogramSession);

            return audiogramSession.ToByteArray();
        }

        /// <summary>
        /// Adds the right ear first, then the left, and skips any side that is null, so the result
        /// has zero, one or two items.
        /// </summary>
        public ObservableCollection<AudiogramData> WriteAsAudiogramsStorage()
        {
            var returnValue = new ObservableCollection<AudiogramData>();
            if (_RightAudiogram != null)
            {
                var data = _RightAudiogram.CreateAudiogramData(EarSide.RIGHT_EAR);
                returnValue.Add(data);
            }

            if (_LeftAudiogram != null)
            {
                var data = _LeftAudiogram.CreateAudiogramData( EarSide.LEFT_EAR);
                returnValue.Add(data);
            }

            return returnValue;
        }

        /// <summary>
        /// The audiogram members are arrays, so ResetToDefaults changes them in place even though
        /// the session is a struct; the returned arrays are not needed. The tone average setting is
        /// then written for both ears.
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
        /// Slots fill from 0 without gaps, because the index moves on only after a writer returns
        /// true. Example: if left AC is absent and right AC and left BC are present, right AC goes
        /// to slot 0, left BC to slot 1, and the next writer tries slot 2. A writer that returns
        /// false leaves its slot at the reset values. The last call needs no increment.
        /// </summary>
        private void WriteTHRCurves(ref TAudioSession200 session)
        {
            var index = 0;
            if (WriteACLeft(ref session.ToneTHRAudiogram[index])) index++;
            if (WriteACRight(ref session.ToneTHRAudiogram[index])) index++;
            if (WriteBCLeft(ref session.ToneTHRAudiogram[index])) index++;
            if (WriteBCRight(ref session.ToneTHRAudiogram[index])) index++;
            if (WriteInSituACLeft(ref session.ToneTHRAudiogram[index])) index++;
            WriteInSituACRight(ref session.ToneTHRAudiogram[index]);
        }

        /// <summary>
        /// Same gap-free packing: right MCL takes slot 0 when the left has no data, and slot 1
        /// otherwise.
        /// </summary>
        private void WriteMCLCurves(ref TAudioSession200 session)
        {
            var index = 0;
            if (WriteMCLLeft(ref session.ToneMCLAudiogram[index])) index++;
            WriteMCLRight(ref session.ToneMCLAudiogram[index]);
        }

        /// <summary>
        /// Packs up to four loudness curves: conventional left and right, then in-situ left and
        /// right.
        /// </summary>
        private void WriteUCLCurves(ref TAudioSession200 session)
        {
            var index = 0;
            if (WriteUCLLeft(ref session.ToneUCLAudiogram[index])) index++;
            if (WriteUCLRight(ref session.ToneUCLAudiogram[index])) index++;
            if (WriteInSituUCLLeft(ref session.ToneUCLAudiogram[index])) index++;
            WriteInSituUCLRight(ref session.ToneUCLAudiogram[index]);
        }

        /// <summary>
        /// Writes the left conventional AC curve into the given slot as so_ACL and returns true. It
        /// returns false without touching the slot when the left audiogram is missing or the curve
        /// has no data.
        /// </summary>
        private bool WriteACLeft(ref TToneAudiogram200 audiogram)
        {
            if (_LeftAudiogram != null)
            {
                var source = _LeftAudiogram.GetConventionalACCurve();
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_ACL);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right-ear counterpart of WriteACLeft, using so_ACR.
        /// </summary>
        private bool WriteACRight(ref TToneAudiogram200 audiogram)
        {
            if (_RightAudiogram != null)
            {
                var source = _RightAudiogram.GetConventionalACCurve();
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_ACR);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the left bone conduction curve as so_BCL, so its masking channel, if any, becomes
        /// so_BCR.
        /// </summary>
        private bool WriteBCLeft(ref TToneAudiogram200 audiogram)
        {
            if (_LeftAudiogram != null)
            {
                var source = _LeftAudiogram.BoneConduction;
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_BCL);
                    return true;
                }
            }
            return false;
        }

        private bool WriteBCRight(ref TToneAudiogram200 audiogram)
        {
            if (_RightAudiogram != null)
            {
                var source = _RightAudiogram.BoneConduction;
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_BCR);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes like the conventional writer but with so_IPL, then overrides TransType1 and
        /// Condition1. These two assignments must follow WriteAudiogram, because it sets Condition1
        /// to hc_UnAided.
        /// </summary>
        private bool WriteInSituACLeft(ref TToneAudiogram200 audiogram)
        {
            if (_LeftAudiogram != null)
            {
                var source = _LeftAudiogram.GetInSituACCurve();
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_IPL);
                    audiogram.MeasCondition.TransType1 = TTransType.TT_User1;
                    audiogram.MeasCondition.Condition1 = THICondition.hc_Aided1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right-ear in-situ counterpart, using so_IPR and TT_User2 instead of TT_User1.
        /// </summary>
        private bool WriteInSituACRight(ref TToneAudiogram200 audiogram)
        {
            if (_RightAudiogram != null)
            {
                var source = _RightAudiogram.GetInSituACCurve();
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_IPR);
                    audiogram.MeasCondition.TransType1 = TTransType.TT_User2;
                    audiogram.MeasCondition.Condition1 = THICondition.hc_Aided1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The MCL curve is written with the air conduction output so_ACL.
        /// </summary>
        private bool WriteMCLLeft(ref TToneAudiogram200 audiogram)
        {
            if (_LeftAudiogram != null)
            {
                var source = _LeftAudiogram.MostComfortable;
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_ACL);
                    return true;
                }
            }
            return false;
        }

        private bool WriteMCLRight(ref TToneAudiogram200 audiogram)
        {
            if (_RightAudiogram != null)
            {
                var source = _RightAudiogram.MostComfortable;
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_ACR);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The conventional LDL curve goes into the UCL array with output so_ACL.
        /// </summary>
        private bool WriteUCLLeft(ref TToneAudiogram200 audiogram)
        {
            if (_LeftAudiogram != null)
            {
                var source = _LeftAudiogram.GetConventionalLDLCurve();
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_ACL);
                    return true;
                }
            }
            return false;
        }

        private bool WriteUCLRight(ref TToneAudiogram200 audiogram)
        {
            if (_RightAudiogram != null)
            {
                var source = _RightAudiogram.GetConventionalLDLCurve();
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_ACR);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// In-situ LDL uses so_IPL and then the same aided overrides as WriteInSituACLeft, in the
        /// same order.
        /// </summary>
        private bool WriteInSituUCLLeft(ref TToneAudiogram200 audiogram)
        {
            if (_LeftAudiogram != null)
            {
                var source = _LeftAudiogram.GetInSituLDLCurve();
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_IPL);
                    audiogram.MeasCondition.TransType1 = TTransType.TT_User1;
                    audiogram.MeasCondition.Condition1 = THICondition.hc_Aided1;
                    return true;
                }
            }
            return false;
        }

        private bool WriteInSituUCLRight(ref TToneAudiogram200 audiogram)
        {
            if (_RightAudiogram != null)
            {
                var source = _RightAudiogram.GetInSituLDLCurve();
                if (source.HasData())
                {
                    WriteAudiogram(source, ref audiogram, TSignalOutput.so_IPR);
                    audiogram.MeasCondition.TransType1 = TTransType.TT_User2;
                    audiogram.MeasCondition.Condition1 = THICondition.hc_Aided1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The curve counts as masked if any of its points is masked, and that single flag decides
        /// whether channel 2 gets a masking output. The condition is set before the points are
        /// copied.
        /// </summary>
        private void WriteAudiogram(SysCurve source, ref TToneAudiogram200 audiogram, TSignalOutput signalOutput1)
        {
            if (source == null) return;

            var isMasked = source.Pairs.Any(p => p.Value.IsMasked);

            ResetMeasurementCondition(ref audiogram.MeasCondition, signalOutput1, isMasked);

            CopyValues(source, ref audiogram.Curve);
        }

        /// <summary>
        /// Sets channel 1 to a continuous tone on signalOutput1 with DW_HTL weighting and
        /// hc_UnAided. It zeroes the modulation and timing fields of both channels, replacing the
        /// -32767 left by the reset. Channel 2 output, present type and weighting change only when
        /// the curve is masked, using GetMaskedSignalOutput; otherwise they keep their reset
        /// values. Example: a masked so_BCL gets SignalOutput2 so_BCR.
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

            if (isMasked)
            {
                measCondition.SignalOutput2 = signalOutput1.GetMaskedSignalOutput();
                measCondition.PresentType2 = TPresentType.pt_Continuous;
                measCondition.dBWeighting2 = TdBWeighting.DW_HTL;
            }
        }

        /// <summary>
        /// Writes one point per assigned frequency, in the order AssignedFrequencies yields them,
        /// starting at slot 0; destination must hold at least that many points. Points after the
        /// last one written keep their reset values. Intensities are multiplied by ten before the
        /// cast to short, so an intensity of 35 becomes 350.
        /// </summary>
        private void CopyValues(SysCurve source, ref TTonePoint[] destination)
        {
            if (source == null)
            {
                return;
            }
            var index = 0;
            foreach (var key in source.AssignedFrequencies)
            {
                var sourcePoint = source.Pairs[key];
                destination[index].Freq1 = (short)sourcePoint.Frequency;
                destination[index].Intensity1 = (short)(sourcePoint.Intensity * 10);
                destination[index].Freq2 = 0;
                destination[index].Status = sourcePoint.IsNoResponse ? TPointStatus.ps_NoResponse : TPointStatus.ps_NoStatus;
                if (sourcePoint.IsMasked)
                {
                    destination[index].Intensity2 = (short)(sourcePoint.MaskingIntensity * 10);
                }
                else
                {
                    // Unmasked points get the same -32767 that the reset writes into Intensity2.
                    destination[index].Intensity2 = -32767;
                }
                index++;
            }
        }

        #region IDisposable
        /// <summary>
        /// Only drops the audiogram references. Afterwards Write returns null and
        /// WriteAsAudiogramsStorage returns an empty collection.
        /// </summary>
        public void Dispose()
        {
            _LeftAudiogram = null;
            _RightAudiogram = null;
        }
        #endregion
    }
}
