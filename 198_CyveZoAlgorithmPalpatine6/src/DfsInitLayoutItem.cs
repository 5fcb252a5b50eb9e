/*
 * Maps a fixed 426-byte block of feedback-cancellation start-up data onto typed properties,
 * reading and writing each field at its start offset from the DataLayout enum through the base
 * class byte accessors. Filter coefficients are stored as twelve 32-bit fixed-point words. The
 * maximum-stable-gain curves are stored as a scale byte, a signed offset byte and 99 quantized
 * bins, and the reference gains as 16-bit DSP dB words. When AfterRead runs, the mode byte at
 * offset 0 is checked against the mode table. Both gain-curve fields turn bin numbers into
 * frequencies with SampleRate, so that field must hold the right rate before a curve is written or
 * read.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.NvramLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Core;
using MathNet.Numerics.Interpolation;

namespace CyveZo.Algorithm.Palpatine6
{
    public class DfsInitLayoutItem : FixedSizeLayoutItem
    {
        private const int PackFftSize = 128;
        private const int DelaySize = 2;
        private const int FeedbackPathRefGainSize = 17;
        /// <summary>
        /// Bins 17 up to but not including 116 of a 128-bin half spectrum are stored, giving 99
        /// gain bytes after the two header bytes of a 101-byte curve.
        /// </summary>
        private const int PackIndexStart = 17;
        private const int PackIndexSlut = 116;
        private const int MsgSize = 101;
        private const int FilterSize = 12;
        /// <summary>
        /// Pairs each mode string with the byte stored at offset 0; AfterRead and the Mode getter
        /// treat any other byte as invalid.
        /// </summary>
        private ModeTable[] mt = new[]
        {
            new ModeTable {Type = DfsInitProp.TypeEmpty, Value = 0},
            new ModeTable {Type = DfsInitProp.TypeOmni, Value = 1},
            new ModeTable {Type = DfsInitProp.TypeOmniAndDual, Value = 2}
        };
        #region Members


        private DfsInitLayoutItem()
            : base(typeof(DfsInitLayoutItem).Name, 0, (int)DataLayout.Size, true)
        {
        }

        public override void AfterRead()
        {
            int val = GetByte((int)DataLayout.Type);
            // An unknown mode byte aborts the read before base.AfterRead runs, unlike the Mode
            // getter, which falls back to the empty mode.
            if (!mt.Any(v => v.Value == val))
            {
                throw new AlgorithmException("The feedback data in the hearing instrument is corrupted!");
            }
            base.AfterRead();
        }

        public int Length { get { return (int)DataLayout.Size; } }

        public int SampleRate 
        { 
            get
            {
                int val = GetInt16((int)DataLayout.SampleRate);
                if (val == 0) // According to firmware 0 is reserved for non aligned sample rates that is internal sample rates different from output sample rates. For example telecoil or instrument programming
                {
                    val = 15625;
                }
                return val;
            }
            set 
            {
                // Values above 32767 are clamped before the cast, so 44100 is stored as 32767; the
                // getter turns a stored 0 into 15625.
                SetData((int)DataLayout.SampleRate, (Int16)Math.Min((int)Int16.MaxValue, value));
            } 
        }

        public int Bandwidth
        {
            get { return GetInt16((int)DataLayout.Bandwidth); }
            set { SetData((int)DataLayout.Bandwidth, (Int16)Math.Min((int)Int16.MaxValue, value)); }
        }

        public string Mode
        {
            get
            {
                int val = GetByte( (int)DataLayout.Type );
                if (!mt.Any(v => v.Value == val))
                {
                    // Wrong value will be reset. This might result in a wrong programmed hearing instrument.
                    val = 0;
                }
                // After the fallback, val always matches an entry, so First succeeds here; a byte
                // of 0 yields TypeEmpty.
                return mt.First(v => v.Value == val).Type;
            }
            // A string that is not in the mode table makes First throw InvalidOperationException,
            // and nothing is written.
            set { SetData((int)DataLayout.Type, (Byte)mt.First(v => v.Type == value).Value); }
        }

        /// <summary>
        /// Each value is where a field starts, so the gap to the next entry is its width: ACoeff 5
        /// to BCoeff 53 is 12 coefficients of 4 bytes, MsgOmni 149 to MsgDual 250 is one 101-byte
        /// curve, and Size is the 426-byte total.
        /// </summary>
        enum DataLayout
        {
            Type = 0,
            SampleRate = 1,
            Bandwidth = 3,
            ACoeff = 5,
            BCoeff = 53,
            CCoeff = 101,
            MsgOmni = 149,
            MsgDual = 250,
            BulkDelays = 351,
            BScale = 353,
            FeedbackPathRefGainOmni = 355,
            FeedbackPathRefGainDual = 389,
            BetaMin = 423,
            PumpCount = 425,
            Size = 426
        }

        private Vector ReadCoeff(DataLayout offset)
        {
            var coeffs = new Vector(FilterSize);

            for (int i = 0; i < coeffs.Length; i++)
            {
                // Word i sits at offset + 4 * i, so ACoeff at 5 covers bytes 5 to 52.
                coeffs[i] = Conversions.SFix322Double(GetInt32((int)offset + i * 4));
            }
            return coeffs;
        }

        private void WriteCoeff(DataLayout offset, Vector value)
        {
            // Pads the vector with zeros up to FilterSize so all twelve words are rewritten; a
            // 10-tap filter gets two trailing zero coefficients.
            value = value.valcat(new Vector(FilterSize - value.Length));
            var values = value.Select(s => Conversions.Double2SFix32(s)).ToArray();
            SetRange((int)offset, values);
        }

        private Curve ReadMaximumStableGain(DataLayout offset)
        {
            var msgCurve = new SortedList<double, double>();

            // Bin k lies at k * SampleRate / 256 Hz for k = 0 to 127; at 15625 Hz, bin 17 is about
            // 1037.6 Hz and bin 115 about 7019 Hz.
            var allFreqs = SampleRate / 2.0 * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;
            var bytes = GetRange((int)offset, MsgSize);
            // Byte 0 is the quantization scale and byte 1 a signed dB offset; the remaining 99
            // bytes map in order to bins 17 through 115.
            double msg_scale = bytes[0];
            double msg_offset = (sbyte) bytes[1];
            int i = PackIndexStart;
            for (int j = 2; j < bytes.Length; j++)
            {
                // Inverts the encoding in WriteMaximumStableGain: with scale 8 and offset -11, a
                // stored 248 decodes to 248 / 8 - 11 = 20 dB; a scale of 0 leaves the byte
                // unscaled.
                var db = ((msg_scale != 0 ? bytes[j] /msg_scale : bytes[j]) + msg_offset);
                msgCurve.Add(allFreqs[i++], db);
            }
            return new Curve(msgCurve);
        }

        private void WriteMaximumStableGain(DataLayout offset, Curve value)
        {
            var allFreqs = SampleRate / 2.0 * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;
            var bytes = new byte[MsgSize];
            // Holds one value per stored bin; when value is null or has no points, it stays all
            // zero and a flat curve is written.
            var maxStableGainPac100 = new Vector(PackIndexSlut - PackIndexStart);
            var i = PackIndexStart;

            // The linear spline is evaluated at the bin frequencies, so the stored curve keeps
            // those points rather than the input curve's own frequencies.
            if (value != null && value.Frequencies.Count > 0)
            {
                var interPolator =
                    Interpolation.CreateLinearSpline((IList<double>) value.Frequencies, (IList<double>) value.Decibels);
                for (int j = 0; j < maxStableGainPac100.Length; j++)
                {
                    maxStableGainPac100[j] = value.Frequencies.Count() > 0 ? interPolator.Interpolate(allFreqs[i++]) : 0;
                }
            }

            // The offset is the floor of the lowest gain, clamped below at -128; subtracting it
            // makes every value non-negative so it fits an unsigned byte.
            var msgOffset = (sbyte) Math.Max(Math.Floor(maxStableGainPac100.Min()), sbyte.MinValue);
            maxStableGainPac100 -= msgOffset;

            // The scale is the largest integer that keeps the highest shifted value within 255,
            // limited to 1..255. For example, gains from -10.3 to 20 dB give offset -11, peak 31
            // and scale floor(255 / 31) = 8, a resolution of 1/8 dB. A flat curve has peak 0, the
            // division gives infinity, and the clamp turns that into 255.
            var maxGain = Math.Floor(byte.MaxValue / maxStableGainPac100.NormInf());
            maxGain = Math.Min(byte.MaxValue, Math.Max(1, maxGain));
            if(Double.IsInfinity(maxGain))
                maxGain = 0;

            bytes[0] = (byte) maxGain;
            bytes[1] = (byte) msgOffset;
            var j2 = 2;
            // Ignore single precision rounding errors.

            for (int j = 0; j < maxStableGainPac100.Length;)
            {
                // Rounds each shifted value times the scale and caps it at 255, so bytes 2 to 100
                // hold bins 17 to 115.
                bytes[j2] = (byte) Math.Min(Math.Round(maxStableGainPac100[j]*maxGain), Byte.MaxValue);
                j2++;
                j++;
            }

            SetRange((int)offset, bytes);
        }

        /// <summary>
        /// Each coefficient getter decodes into a new vector, so changing the returned vector does
        /// not alter the stored data; assign it back to write it.
        /// </summary>
        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector ACoefficients { get { return ReadCoeff(DataLayout.ACoeff); } set { WriteCoeff(DataLayout.ACoeff, value); } }
        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BCoefficients { get { return ReadCoeff(DataLayout.BCoeff); } set { WriteCoeff(DataLayout.BCoeff, value); } }
        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector CCoefficients { get { return ReadCoeff(DataLayout.CCoeff); } set { WriteCoeff(DataLayout.CCoeff, value); } }

        /// <summary>
        /// The omni and dual curves share one encoding and differ only in the 101-byte region they
        /// occupy.
        /// </summary>
        [CustomDataSerializer(typeof(CurveSerializer))]
        public Curve MaximumStableGainOmni {
            get { return ReadMaximumStableGain(DataLayout.MsgOmni); }
            set { WriteMaximumStableGain(DataLayout.MsgOmni, value); }
        }

        [CustomDataSerializer(typeof(CurveSerializer))]
        public Curve MaximumStableGainDual {
            get { return ReadMaximumStableGain(DataLayout.MsgDual); }
            set { WriteMaximumStableGain(DataLayout.MsgDual, value); } 
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BulkDelays
        {
            get {
                var delays = new Vector(DelaySize);
                var bytes = GetRange((int) DataLayout.BulkDelays, delays.Length);
                for (int i = 0; i < delays.Length; i++)
                    delays[i] = (sbyte)bytes[i];
                return delays;
            }
            set {
                var delays = new Byte[2];
                for (int i = 0; i < value.Length; i++)
                    delays[i] = (byte)(sbyte)(Math.Max((double) sbyte.MinValue, Math.Min((double)sbyte.MaxValue, value[i])));
                SetRange((int) DataLayout.BulkDelays, delays);
            }
        }

        public double BScale
        {
            get { return Conversions.SFix162Single(GetInt16((int)DataLayout.BScale)); }
            set { SetData((int)DataLayout.BScale, Conversions.Single2SFix16((Single)value)); }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector FeedbackPathReferenceGainOmni
        {
            set
            {
                if (value == null) { return; }
                // A null vector leaves the stored gains unchanged; otherwise each dB value becomes
                // a 16-bit DSP dB word, written from the start of the region.
                SetRange((int)DataLayout.FeedbackPathRefGainOmni, value.Select(s => Conversions.Db2DspDb((Single)s)).ToArray());
            }
            get
            {
                var refGain = new Vector(FeedbackPathRefGainSize);
                for (int i = 0; i < FeedbackPathRefGainSize; i++)
                {
                    // Entry i sits at byte 355 + 2 * i, so the 17 words span bytes 355 to 388.
                    refGain[i] = Conversions.DspDb2Db(GetInt16((int) DataLayout.FeedbackPathRefGainOmni + i*2));
                }
                return refGain;
            }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector FeedbackPathReferenceGainDual
        {
            set
            {
                if (value == null) { return; }
                SetRange((int)DataLayout.FeedbackPathRefGainDual, value.Select(s => Conversions.Db2DspDb((Single)s)).ToArray());
            }
            get
            {
                Vector refGain = new Vector(FeedbackPathRefGainSize);
                for (int i = 0; i < FeedbackPathRefGainSize; i++)
                {
                    refGain[i] = Conversions.DspDb2Db(GetInt16((int) DataLayout.FeedbackPathRefGainDual + i*2));
                }
                return refGain;
            }
        }

        public double BetaMin
        {
            get {return Conversions.DspDb2Db(GetInt16((int) DataLayout.BetaMin));}
            set { SetData((int) DataLayout.BetaMin, Conversions.Db2DspDb((Single)value)); }
        }

        public int PumpCount
        {
            get
            {
                return GetByte((int) DataLayout.PumpCount);
            }
            set
            {
                // Clamps to 0..255 so the value fits the single PumpCount byte; 300 is stored as
                // 255.
                SetData((int) DataLayout.PumpCount, (Byte) Math.Min(Math.Max(value, 0), Byte.MaxValue));
            }
        }

        [CustomDataSerializer(typeof(ListSerializer<Byte>))]
        public List<Byte> DfsInitDataBlock
        {
            get
            {
                // Returns the raw bytes of the whole block, the same bytes the typed properties
                // decode.
                return GetRange(0, (int)DataLayout.Size).ToList();
            }
            set
            {
                if (value == null) return;
                // Only a complete 426-byte image is accepted; a null list is ignored and writes
                // nothing.
                if (value.Count != (Int32)DataLayout.Size)
                    throw new AlgorithmException("The DFS init data do not have the right size");
                SetRange(0, value.ToArray());
            }
        }

        #endregion

        /// <summary>
        /// Clears every field to zero and then writes the empty mode's byte, so the block passes
        /// the check in AfterRead.
        /// </summary>
        public void Reset()
        {
            var reset = new Byte[(Int32)DataLayout.Size];
            SetRange(0, reset);
            SetData(0, (byte)mt.First(v => v.Type == DfsInitProp.TypeEmpty).Value);
        }

        /// <summary>
        /// Lookup pairing a mode string with the byte value stored for it.
        /// </summary>
        private class ModeTable
        {
            public string Type { get; set; }
            public int Value { get; set; }
        }
    }
}
