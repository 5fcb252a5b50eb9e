using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core.DspConverters;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// The telecoil DFS calibration: mode, rate and bandwidth, three scale exponents, 32-bit A and
    /// B coefficients, one bulk delay and the packed maximum stable gain curve (Size bytes).
    /// </summary>
    public class TelecoilCalibration
    {
        private const int PackFftSize = 128;
        private const int PackIndexStart = 17;
        private const int PackIndexSlut = 116;
        private const int MsgSize = 101;
        private const int MaxOrder = 16;

        public static int Size = 238;

        public DfsInitProp.DfsType Mode;
        public int SampleRate = 20833;
        public int Bandwidth;
        public Vector CoefficientsA = new Vector(MaxOrder);
        public Vector CoefficientsB = new Vector(MaxOrder);
        public Vector BulkDelays = new Vector(1);
        public double ScaleA, ScaleB, ScaleOut;

        private byte[] _maximumStableGainOmni;

        public Curve MaximumStableGainOmni
        {
            get { return _maximumStableGainOmni == null ? null : ReadMaximumStableGain(_maximumStableGainOmni); }
            set { _maximumStableGainOmni = value == null ? null : WriteMaximumStableGain(value); }
        }

        public byte[] Serialization()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)Mode);
            writer.Write(Convert.ToInt16(SampleRate));
            writer.Write(Convert.ToInt16(Bandwidth));
            writer.Write(ConvertScale(ScaleA));
            writer.Write(ConvertScale(ScaleB));
            writer.Write(ConvertScale(ScaleOut));
            for (var i = 0; i < MaxOrder; i++)
            {
                writer.Write((i < CoefficientsA.Length ? CoefficientsA[i] : 0).ToFix32());
            }

            for (var i = 0; i < MaxOrder; i++)
            {
                writer.Write((i < CoefficientsB.Length ? CoefficientsB[i] : 0).ToFix32());
            }

            writer.Write((sbyte)Math.Max(-128, Math.Min(127, BulkDelays.Length > 0 ? BulkDelays[0] : 0)));
            writer.Write(_maximumStableGainOmni ?? new byte[MsgSize]);
            writer.Flush();
            return stream.ToArray();
        }

        public TelecoilCalibration DeSerialization(byte[] values)
        {
            var reader = new BinaryReader(new MemoryStream(values));
            Mode = (DfsInitProp.DfsType)reader.ReadByte();
            SampleRate = reader.ReadInt16();
            Bandwidth = reader.ReadInt16();
            ScaleA = ConvertScale(reader.ReadSByte());
            ScaleB = ConvertScale(reader.ReadSByte());
            ScaleOut = ConvertScale(reader.ReadSByte());
            CoefficientsA = new Vector(Enumerable.Range(0, MaxOrder).Select(i => reader.ReadInt32().FromFix32()).ToArray());
            CoefficientsB = new Vector(Enumerable.Range(0, MaxOrder).Select(i => reader.ReadInt32().FromFix32()).ToArray());
            BulkDelays = new Vector(new double[] { reader.ReadSByte() });
            _maximumStableGainOmni = reader.ReadBytes(MsgSize);
            return this;
        }

        // Byte 0 is the scale, byte 1 the signed offset, then one byte per bin from PackIndexStart.
        private Curve ReadMaximumStableGain(IList<byte> bytes)
        {
            var points = new SortedList<double, double>();
            if (SampleRate == 0)
            {
                SampleRate = 20833;
            }

            var frequencies = SampleRate / 2d * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;
            double scale = bytes[0];
            double offset = (sbyte)bytes[1];
            for (var i = 2; i < bytes.Count; i++)
            {
                points.Add(frequencies[PackIndexStart + i - 2], (Math.Abs(scale) > double.Epsilon ? bytes[i] / scale : bytes[i]) + offset);
            }

            return new Curve(points);
        }

        private byte[] WriteMaximumStableGain(Curve value)
        {
            var frequencies = SampleRate / 2d * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;
            var values = new Vector(PackIndexSlut - PackIndexStart);
            if (value.Frequencies.Count > 0)
            {
                var spline = Interpolation.CreateLinearSpline(value.Frequencies, value.Decibels);
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = spline.Interpolate(frequencies[PackIndexStart + i]);
                }
            }

            var offset = (sbyte)Math.Max(Math.Floor(Matlab.min(values)), sbyte.MinValue);
            values -= offset;
            var scale = Math.Min(255, Math.Max(1, Math.Floor(255 / values.NormInf())));
            if (double.IsInfinity(scale) || double.IsNaN(scale))
            {
                scale = 0;
            }

            var bytes = new List<byte> { (byte)scale, (byte)offset };
            bytes.AddRange(values.Select(v => (byte)Math.Min(255, Math.Round(v * scale))));
            return bytes.ToArray();
        }

        private static sbyte ConvertScale(double value)
        {
            if (Math.Abs(value) > double.Epsilon)
            {
                value = Math.Log(value, 2);
            }

            return Convert.ToSByte(Math.Max(sbyte.MinValue, Math.Min(sbyte.MaxValue, value)));
        }

        private static double ConvertScale(sbyte value)
        {
            return Math.Pow(2, value);
        }
    }
}
