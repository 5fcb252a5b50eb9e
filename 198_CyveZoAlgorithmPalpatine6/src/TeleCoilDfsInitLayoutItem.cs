/*
 * Maps a 203-byte block of feedback-cancellation start-up data for telecoil use onto typed
 * properties: a flag byte, the sample rate, two 12-word fixed-point filters, a B scale, one gain
 * curve and one bulk delay. It uses the same encodings as DfsInitLayoutItem, with coefficients as
 * 32-bit fixed point and the gain curve as a scale, a signed offset and 99 quantized bins placed
 * by SampleRate. After a read, the flag is cleared unless it equals 1 and the sample rate reads as
 * 15625, so right after a read Telecoil is true only for data at that rate.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.NvramLayout;
using System;

namespace CyveZo.Algorithm.Palpatine6
{
    public class TeleCoilDfsInitLayoutItem : FixedSizeLayoutItem
    {
        #region DataLayout enum

        /// <summary>
        /// Start offsets of each field: ACoeff 3 to BCoeff 51 is twelve 4-byte words, Msg 101 to
        /// BulkDelays 202 is the 101-byte curve, and Size 203 is the block length.
        /// </summary>
        private enum DataLayout
        {
            TeleCoil = 0,
            SampleRate = 1,
            ACoeff = 3,
            BCoeff = 51,
            BScale = 99,
            Msg = 101,
            BulkDelays = 202,
            Size = 203
        }

        #endregion


        private const int PackFftSize = 128;
        private const int DelaySize = 1;
        private const int FeedbackPathRefGainSize = 17;
        private const int PackIndexStart = 17;
        private const int PackIndexSlut = 116;
        private const int MsgSize = 101;
        private const int FilterSize = 12;

        /// <summary>
        /// The base item is given Size + 1 = 204 bytes, while Length and DfsInitDataBlock work with
        /// 203.
        /// </summary>
        private TeleCoilDfsInitLayoutItem()
            : base(typeof (TeleCoilDfsInitLayoutItem).Name, 0, (int) DataLayout.Size + 1, true)
        {
        }

        public int Length { get { return (int)DataLayout.Size; } }

        public override void AfterRead()
        {
            // A stored sample rate of 0 reads as 15625, so it passes this check as well.
            if (GetByte((int) DataLayout.TeleCoil) != 1 || SampleRate != 15625)
            {
                // Writing the flag here changes the item's data during the read, before
                // base.AfterRead runs.
                Telecoil = false;
            }
            base.AfterRead();
        }

        public bool Telecoil
        {
            // Only the exact byte 1 counts as enabled; 2 or 255 read as false.
            get { return GetByte((int) DataLayout.TeleCoil) == 1; }
            set { SetData((int) DataLayout.TeleCoil, (Byte) (value ? 1 : 0)); }
        }

        public int SampleRate
        {
            get
            {
                int val = GetInt16((int) DataLayout.SampleRate);
                if (val == 0) // According to firmware 0 is reserved for non aligned sample rates that is internal sample rates different from output sample rates. For example telecoil or instrument programming
                {
                    val = 15625;
                }
                return val;
            }
            // Clamped at 32767 before the cast; a stored 0 is read back as 15625.
            set { SetData((int) DataLayout.SampleRate, (Int16) Math.Min((int) Int16.MaxValue, value)); }
        }

        [CustomDataSerializer(typeof (VectorSerializer))]
        public Vector ACoefficients
        {
            get { return ReadCoeff(DataLayout.ACoeff); }
            set { WriteCoeff(DataLayout.ACoeff, value); }
        }

        [CustomDataSerializer(typeof (VectorSerializer))]
        public Vector BCoefficients
        {
            get { return ReadCoeff(DataLayout.BCoeff); }
            set { WriteCoeff(DataLayout.BCoeff, value); }
        }

        public double BScale
        {
            get { return Conversions.SFix162Single(GetInt16((int) DataLayout.BScale)); }
            set { SetData((int) DataLayout.BScale, Conversions.Single2SFix16((Single)value)); }
        }

        [CustomDataSerializer(typeof (CurveSerializer))]
        public Curve MaximumStableGain
        {
            get { return ReadMaximumStableGain(DataLayout.Msg); }
            set { WriteMaximumStableGain(DataLayout.Msg, value); }
        }

        [CustomDataSerializer(typeof (VectorSerializer))]
        public Vector BulkDelays
        {
            get
            {
                var delays = new Vector(DelaySize);
                var bytes = GetRange((int) DataLayout.BulkDelays, delays.Length);
                for (int i = 0; i < delays.Length; i++)
                    delays[i] = (sbyte) bytes[i];
                return delays;
            }
            set
            {
                var delays = new Byte[1];
                for (int i = 0; i < value.Length; i++)
                    delays[i] = (byte) (sbyte) (Math.Max((double) sbyte.MinValue, Math.Min((double) sbyte.MaxValue, value[i])));
                SetRange((int) DataLayout.BulkDelays, delays);
            }
        }

        [CustomDataSerializer(typeof (ListSerializer<Byte>))]
        public List<Byte> DfsInitDataBlock
        {
            get
            {
                return GetRange(0, (int) DataLayout.Size).ToList();
            }
            set
            {
                if (value == null) return;
                // Only a full 203-byte image is accepted; a null list is ignored.
                if (value.Count != (Int32) DataLayout.Size)
                    throw new AlgorithmException("The DFS init data do not have the right size");
                SetRange(0, value.ToArray());
            }
        }

        private Vector ReadCoeff(DataLayout offset)
        {
            var coeffs = new Vector(FilterSize);

            for (int i = 0; i < coeffs.Length; i++)
            {
                // Word i sits at offset + 4 * i, so ACoeff covers bytes 3 to 50 and BCoeff bytes
                // 51 to 98.
                coeffs[i] = Conversions.SFix322Double(GetInt32((int) offset + i*4));
            }
            return coeffs;
        }

        private void WriteCoeff(DataLayout offset, Vector value)
        {
            // Zero-pads to twelve coefficients so the whole filter region is rewritten.
            value = value.valcat(new Vector(FilterSize - value.Length));
            var values = value.Select(s => Conversions.Double2SFix32(s)).ToArray();
            SetRange((int) offset, values);
        }

        private Curve ReadMaximumStableGain(DataLayout offset)
        {
            var msgCurve = new SortedList<double, double>();

            // Bin k lies at k * SampleRate / 256 Hz; the stored bytes cover bins 17 to 115, about
            // 1037.6 to 7019 Hz at 15625 Hz.
            var allFreqs = SampleRate/2.0*Matlab.linspace(0, PackFftSize - 1, PackFftSize)/PackFftSize;
            var bytes = GetRange((int) offset, MsgSize);
            double msg_scale = bytes[0];
            double msg_offset = (sbyte) bytes[1];
            int i = PackIndexStart;
            for (int j = 2; j < bytes.Length; j++)
            {
                // Decoded as byte / scale plus the signed offset: with scale 4 and offset -5, a
                // stored 100 gives 20 dB, and a scale of 0 uses the byte as is.
                var db = ((msg_scale != 0 ? bytes[j]/msg_scale : bytes[j]) + msg_offset);
                msgCurve.Add(allFreqs[i++], db);
            }
            return new Curve(msgCurve);
        }

        private void WriteMaximumStableGain(DataLayout offset, Curve value)
        {
            var allFreqs = SampleRate/2.0*Matlab.linspace(0, PackFftSize - 1, PackFftSize)/PackFftSize;
            var bytes = new byte[MsgSize];
            var maxStableGainPac100 = new Vector(PackIndexSlut - PackIndexStart);
            var i = PackIndexStart;

            // With a null or empty curve, the interpolation is skipped and all 99 bins are written
            // as zero.
            if (value != null && value.Frequencies.Count > 0)
            {
                var interPolator =
                    Interpolation.CreateLinearSpline((IList<double>)value.Frequencies,
                                                     (IList<double>)value.Decibels);
                for (int j = 0; j < maxStableGainPac100.Length; j++)
                {
                    maxStableGainPac100[j] = value.Frequencies.Count() > 0 ?
                        interPolator.Interpolate(allFreqs[i++]) : 0;
                }
            }
            // Shifting by the floored minimum, clamped at -128, makes all values non-negative
            // before scaling.
            var msgOffset = (sbyte)Math.Max(Math.Floor(maxStableGainPac100.Min()), sbyte.MinValue);
            maxStableGainPac100 -= msgOffset;

            // The scale is floor(255 / peak), clamped to 1..255: a peak of 50 dB gives scale 5 and
            // a resolution of 0.2 dB, while a flat curve has peak 0 and gets 255.
            var maxGain = Math.Floor(byte.MaxValue / maxStableGainPac100.NormInf());
            maxGain = Math.Min(byte.MaxValue, Math.Max(1, maxGain));
            if (Double.IsInfinity(maxGain))
                maxGain = 0;

            bytes[0] = (byte) maxGain;
            bytes[1] = (byte) msgOffset;
            var j2 = 2;
            for (int j = 0; j < maxStableGainPac100.Length; )
            {
                // Ignore single precision rounding errors.
                bytes[j2] = (byte)Math.Min(Math.Round(maxStableGainPac100[j] *maxGain), Byte.MaxValue);
                j2++; j++;
            }

            SetRange((int) offset, bytes);
        }
    }
}
