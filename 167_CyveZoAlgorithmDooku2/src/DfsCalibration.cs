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
    /// The DFS calibration the initialization stores in the instrument: fixed feedback filters,
    /// bulk delays, maximum stable gain curves and the AFGC directional gains, packed into Size
    /// bytes (mode, rate and bandwidth, scale exponents, 24-bit coefficients, delays, packed gain
    /// curves, beta minima, directional gains and their scales, pump count).
    /// </summary>
    public class DfsCalibration
    {
        public const int PackFftSize = 128;
        public const int PackIndexStart = 5;
        private const int PackIndexSlut = PackFftSize - 12;
        private const int MsgSize = PackIndexSlut - PackIndexStart + 2;
        private const int MaxOrder = 16;
        private const int DelaySize = 2;
        private const int DirGainLength = 136;

        public static int Size = 1420;

        public DfsInitProp.DfsType Mode;
        public int SampleRate = 20833;
        public int Bandwidth;
        public double ScaleA;
        public double ScaleB;
        public double ScaleAMie;
        public double ScaleBMie;
        public double ScaleC;
        public double ScaleOut;
        public Vector CoefficientsA = new Vector(MaxOrder);
        public Vector CoefficientsB = new Vector(MaxOrder);
        public Vector CoefficientsAMie = new Vector(MaxOrder);
        public Vector CoefficientsBMie = new Vector(MaxOrder);
        public Vector CoefficientsC = new Vector(MaxOrder);
        public Vector BulkDelays = new Vector(DelaySize);
        public Vector BulkDelaysMie = new Vector(DelaySize);
        public Curve MaximumStableGainOmni;
        public Curve MaximumStableGainDual;
        public Curve MaximumStableGainMie;
        public double BetaMinBte;
        public double BetaMinMie;
        public Vector DirGainBte = new Vector(DirGainLength);
        public Vector DirGainMie = new Vector(DirGainLength);
        public int DirGainScaleBte;
        public int DirGainScaleMie;
        public int PumpCount;

        /// <summary>A copy whose vectors are its own; the curves stay shared.</summary>
        public DfsCalibration ShallowCopy()
        {
            var clone = (DfsCalibration)MemberwiseClone();
            clone.CoefficientsA = CoefficientsA.Clone();
            clone.CoefficientsB = CoefficientsB.Clone();
            clone.CoefficientsAMie = CoefficientsAMie.Clone();
            clone.CoefficientsBMie = CoefficientsBMie.Clone();
            clone.CoefficientsC = CoefficientsC.Clone();
            clone.BulkDelays = BulkDelays.Clone();
            clone.BulkDelaysMie = BulkDelaysMie.Clone();
            clone.DirGainBte = DirGainBte.Clone();
            clone.DirGainMie = DirGainMie.Clone();
            return clone;
        }

        public byte[] Serialization()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)Mode);
            writer.Write(Convert.ToInt16(SampleRate));
            writer.Write(Convert.ToInt16(Bandwidth));
            foreach (var scale in new[] { ScaleA, ScaleB, ScaleAMie, ScaleBMie, ScaleC, ScaleOut })
            {
                writer.Write(ConvertScale(scale));
            }

            foreach (var coefficients in new[] { CoefficientsA, CoefficientsB, CoefficientsAMie, CoefficientsBMie, CoefficientsC })
            {
                Write24(writer, coefficients, MaxOrder);
            }

            foreach (var delays in new[] { BulkDelays, BulkDelaysMie })
            {
                for (var i = 0; i < DelaySize; i++)
                {
                    writer.Write((sbyte)Math.Max(-128, Math.Min(127, i < delays.Length ? delays[i] : 0)));
                }
            }

            writer.Write(WriteMaximumStableGain(MaximumStableGainOmni));
            writer.Write(WriteMaximumStableGain(MaximumStableGainDual));
            writer.Write(WriteMaximumStableGain(MaximumStableGainMie));
            writer.Write(BetaMinBte.ToDSPdB());
            writer.Write(BetaMinMie.ToDSPdB());
            Write24(writer, DirGainBte, DirGainLength);
            Write24(writer, DirGainMie, DirGainLength);
            writer.Write(Convert.ToInt16(DirGainScaleBte));
            writer.Write(Convert.ToInt16(DirGainScaleMie));
            writer.Write(Convert.ToByte(Math.Min(0xff, PumpCount)));
            if (stream.Length % 2 == 1)
            {
                writer.Write((byte)0);
            }

            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>Reads a record of Size bytes; a buffer of another length gives a fresh record.</summary>
        public DfsCalibration DeSerialization(byte[] values)
        {
            if (values.Length != Size)
            {
                return new DfsCalibration();
            }

            var reader = new BinaryReader(new MemoryStream(values));
            Mode = (DfsInitProp.DfsType)reader.ReadByte();
            SampleRate = reader.ReadInt16();
            Bandwidth = reader.ReadInt16();
            ScaleA = ConvertScale(reader.ReadSByte());
            ScaleB = ConvertScale(reader.ReadSByte());
            ScaleAMie = ConvertScale(reader.ReadSByte());
            ScaleBMie = ConvertScale(reader.ReadSByte());
            ScaleC = ConvertScale(reader.ReadSByte());
            ScaleOut = ConvertScale(reader.ReadSByte());
            CoefficientsA = Read24(reader, MaxOrder);
            CoefficientsB = Read24(reader, MaxOrder);
            CoefficientsAMie = Read24(reader, MaxOrder);
            CoefficientsBMie = Read24(reader, MaxOrder);
            CoefficientsC = Read24(reader, MaxOrder);
            BulkDelays = new Vector(Enumerable.Range(0, DelaySize).Select(i => (double)reader.ReadSByte()).ToArray());
            BulkDelaysMie = new Vector(Enumerable.Range(0, DelaySize).Select(i => (double)reader.ReadSByte()).ToArray());
            MaximumStableGainOmni = ReadMaximumStableGain(reader.ReadBytes(MsgSize));
            MaximumStableGainDual = ReadMaximumStableGain(reader.ReadBytes(MsgSize));
            MaximumStableGainMie = ReadMaximumStableGain(reader.ReadBytes(MsgSize));
            BetaMinBte = reader.ReadInt16().FromDSPdB();
            BetaMinMie = reader.ReadInt16().FromDSPdB();
            DirGainBte = Read24(reader, DirGainLength);
            DirGainMie = Read24(reader, DirGainLength);
            DirGainScaleBte = reader.ReadInt16();
            DirGainScaleMie = reader.ReadInt16();
            PumpCount = reader.ReadByte();
            return this;
        }

        private Vector PackFrequencies()
        {
            return SampleRate / 2d * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;
        }

        // Byte 0 is the scale, byte 1 the signed offset, then one byte per bin from PackIndexStart.
        private Curve ReadMaximumStableGain(IList<byte> bytes)
        {
            var points = new SortedList<double, double>();
            if (SampleRate == 0)
            {
                SampleRate = 20833;
            }

            var frequencies = PackFrequencies();
            var scale = bytes[0];
            var offset = (sbyte)bytes[1];
            for (var i = 2; i < bytes.Count; i++)
            {
                points.Add(frequencies[PackIndexStart + i - 2], (scale != 0 ? bytes[i] / (double)scale : bytes[i]) + offset);
            }

            return new Curve(points);
        }

        private byte[] WriteMaximumStableGain(Curve value)
        {
            var frequencies = PackFrequencies();
            var values = new Vector(MsgSize - 2);
            if (value != null && value.Frequencies.Count > 0)
            {
                var spline = Interpolation.CreateLinearSpline(value.Frequencies, value.Decibels);
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = spline.Interpolate(frequencies[PackIndexStart + i]);
                }
            }

            var offset = (sbyte)Math.Max(Math.Floor(Matlab.min(values)), -128.0d);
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

        // A scale is stored as its power-of-two exponent.
        private static sbyte ConvertScale(double value)
        {
            if (Math.Abs(value) > double.Epsilon)
            {
                value = Math.Log(value, 2);
            }

            return Convert.ToSByte(Math.Max(-128, Math.Min(127, value)));
        }

        private static double ConvertScale(sbyte value)
        {
            return Math.Pow(2, value);
        }

        // Each value as the low three bytes of its Fix24 word, most significant first.
        private static void Write24(BinaryWriter writer, Vector values, int length)
        {
            for (var i = 0; i < length; i++)
            {
                var word = (i < values.Length ? values[i] : 0).ToFix24();
                writer.Write((byte)(word >> 16));
                writer.Write((byte)(word >> 8));
                writer.Write((byte)word);
            }
        }

        private static Vector Read24(BinaryReader reader, int length)
        {
            var values = new double[length];
            for (var i = 0; i < length; i++)
            {
                var bytes = reader.ReadBytes(3);
                values[i] = (((sbyte)bytes[0] << 16) | (bytes[1] << 8) | bytes[2]).FromFix24();
            }

            return new Vector(values);
        }
    }
}
