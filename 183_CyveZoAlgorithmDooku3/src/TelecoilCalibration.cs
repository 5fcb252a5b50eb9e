/*
 * Holds one telecoil calibration record: mode, sample rate, bandwidth, three power-of-two scales,
 * IIR coefficient vectors, one bulk delay and a maximum stable gain curve. The curve is kept as a
 * 101-byte packet: it is packed when the property is set and unpacked on every get, and both steps
 * map packet bins to frequencies through SampleRate. Set SampleRate before assigning the curve.
 * Serialization writes the fields in a fixed order and DeSerialization reads them back in that
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Numeric;

using SerializationReader = CyveZo.Algorithm.Dooku1.SerializationReader;
using SerializationWriter = CyveZo.Algorithm.Dooku1.SerializationWriter;

namespace CyveZo.Algorithm.Dooku3
{
    public class TelecoilCalibration
    {
        /// <summary>
        /// The packet's frequency grid is 128 bins from 0 up to just below SampleRate/2; the packet
        /// stores bins 17 to 115, which is 116 - 17 = 99 values.
        /// </summary>
        private const Int32 PackFftSize = 128;
        private const Int32 DelaySize = 1;
        private const Int32 PackIndexStart = 17;
        private const Int32 PackIndexSlut = 116;
        /// <summary>
        /// 2 header bytes (scale, range) plus 99 gain bytes.
        /// </summary>
        private const Int32 MsgSize = 101;

        public static Int32 Size = 238;

        public Int32 SampleRate = 20833;
        public DfsType Mode;
        public Int32 Bandwidth; // Can be used in future
        public Vector CoefficientsA = new Vector(FilterOrders.MaxOrderIirA);
        public Vector CoefficientsB = new Vector(FilterOrders.MaxOrderIirB);
        public Vector BulkDelays = new Vector(1);
        public double ScaleA, ScaleB, ScaleOut;

        private Byte[] _maximumStableGainOmni;
        /// <summary>
        /// Every get decodes a new Curve from the bytes, so changing a returned curve does not
        /// change the stored packet.
        /// </summary>
        public Curve MaximumStableGainOmni
        {
            get
            {
                if (_maximumStableGainOmni != null)
                {
                    return ReadMaximumStableGain(_maximumStableGainOmni);
                }
                return null;
            }
            set { _maximumStableGainOmni = value == null ? null : WriteMaximumStableGain(value); }
        }

        public TelecoilCalibration ShallowCopy()
        {
            // The three vectors are cloned so the copy can be resized or clamped on its own; the
            // packed gain array reference is shared.
            var copy = (TelecoilCalibration)MemberwiseClone();
            copy.CoefficientsA = CoefficientsA.Clone();
            copy.CoefficientsB = CoefficientsB.Clone();
            copy.BulkDelays = BulkDelays.Clone();
            return copy;
        }

        private Curve ReadMaximumStableGain(IList<byte> maximumStableGainBytes)
        {
            var curveValues = new SortedList<double, double>();
            if (maximumStableGainBytes == null)
            {
                return new Curve(curveValues);
            }
            // A record read with sample rate 0 falls back to 20833, and this also overwrites the
            // field.
            if (SampleRate == 0)
            {
                SampleRate = 20833;
            }

            // unpack and scale
            Vector frequencies = (((SampleRate / 2d)*Matlab.linspace(0, PackFftSize - 1, PackFftSize))/PackFftSize);
            Double scale = 0;
            Double offset = 0;
            var scaleInt8 = maximumStableGainBytes[0];
            scale = scaleInt8;
            
            // Byte 1 is reinterpreted as signed so negative ranges such as -10 dB come back
            // intact.
            var rangeInt8 = (sbyte)maximumStableGainBytes[1];
            offset = rangeInt8;
            
            Int32 pack_index = PackIndexStart;
            for (Int32 i = 2; i < maximumStableGainBytes.Count; i++)
            {
                // Each byte is divided by the scale and then shifted up by the range; with scale 0
                // the raw byte is used. Example: with scale 12, range 3 and byte 246, the result
                // is 246/12 + 3 = 23.5.
                Double value = (Math.Abs(scale) > Double.Epsilon ? (Double)maximumStableGainBytes[i]/scale : maximumStableGainBytes[i]) + offset;
                curveValues.Add(frequencies[pack_index++], value);
            }
            return new Curve(curveValues);
        }

        private Byte[] WriteMaximumStableGain(Curve value)
        {
            Vector frequencies = ((SampleRate / 2d) * Matlab.linspace(0, 128 - 1, 128)) / 128 ;
            var bytes = new List<Byte>();

            // resample to 99 frequencies from min to max
            var maximumStableGainPacket = new Vector(PackIndexSlut - PackIndexStart);
            Int32 pack_index = PackIndexStart;
            if (value != null && value.Frequencies.Count > 0)
            {
                IInterpolationMethod interpolation = Interpolation.CreateLinearSpline(value.Frequencies, value.Decibels);
                for (var i = 0; i < maximumStableGainPacket.Length; i++)
                {
                    // The curve is linearly interpolated at each packet bin frequency.
                    maximumStableGainPacket[i] = interpolation.Interpolate(frequencies[pack_index++]);
                }
            }

            // determine range
            var range  = (sbyte)Math.Max(Math.Floor(Matlab.min(maximumStableGainPacket)), SByte.MinValue);
            maximumStableGainPacket -= range;
            
            // determine scale - take the biggest
            Double scale = Math.Floor(255/maximumStableGainPacket.NormInf());
            scale = Math.Min(255, Math.Max(1, scale));
            if (Double.IsInfinity(scale))
                scale = 0;

            bytes.Add((Byte)scale);
            bytes.Add((Byte)range);
            // Rounded values are capped at 255 before the byte conversion.
            bytes.AddRange(Matlab.min(255, Matlab.round(maximumStableGainPacket * scale)).Select(Convert.ToByte));
            return bytes.ToArray();
        }

        /// <summary>
        /// Keeps only the nearest power of two. For example, 3 becomes exponent 2 and reads back as
        /// 4. A scale of 0 is written as exponent 0, and exponent 0 reads back as 1.
        /// </summary>
        private static SByte ConvertScale(Double value)
        {
            if (Math.Abs(value) > Double.Epsilon)
            {
                // To qX format
                value = Math.Log(value, 2);
            }
            // The exponent is clamped to -128 to 127, and Convert.ToSByte rounds it to the nearest
            // integer.
            return Convert.ToSByte(Math.Max(SByte.MinValue, Math.Min(SByte.MaxValue, value)));
        }

        private static Double ConvertScale(SByte value)
        {
            if (value != 0)
            {
                // From qX format
                return Math.Pow(2, value);
            } 
            return 1;
        }


        /// <summary>
        /// Serialization changes this instance. It resizes the coefficients to their maximum
        /// orders, clamps and resizes the delays, and fills in an empty gain packet, so the output
        /// layout has a fixed length.
        /// </summary>
        public Byte[] Serialization()
        {
            var sw = SerializationWriter.GetWriter();
            sw.Write((Byte) Mode);
            // Convert.ToInt16 throws for sample rates above 32767.
            sw.Write(Convert.ToInt16(SampleRate));
            sw.Write(Convert.ToInt16(Bandwidth));
            sw.Write(ConvertScale(ScaleA));
            sw.Write(ConvertScale(ScaleB));
            sw.Write(ConvertScale(ScaleOut));

            // Indices
            CoefficientsA.resize(FilterOrders.MaxOrderIirA);
            CoefficientsB.resize(FilterOrders.MaxOrderIirB);
            
            sw.Write(CoefficientsA.ToFix32());
            sw.Write(CoefficientsB.ToFix32());

            // BulkDelays
            BulkDelays = Matlab.min(127, Matlab.max(-128, BulkDelays));
            BulkDelays.resize(DelaySize);
            sw.Write(BulkDelays.Select(Convert.ToSByte).ToArray());

            if (_maximumStableGainOmni == null)
            {
                // A record with no curve is written as 101 zero bytes; these read back as scale 0
                // and range 0, giving a curve of zeros rather than null.
                _maximumStableGainOmni = new Byte[MsgSize];
            }
            sw.Write(_maximumStableGainOmni);

            return sw.GetBuffer();
        }

        /// <summary>
        /// Overwrites this instance's fields in the same order Serialization writes them, and
        /// returns this so it can be chained after construction.
        /// </summary>
        public TelecoilCalibration DeSerialization(Byte[] values)
        {
            var sr = SerializationReader.GetReader(values);
            Mode = (DfsType) sr.ReadByte();
            SampleRate = sr.ReadInt16();
            Bandwidth = sr.ReadInt16();
            ScaleA = ConvertScale(sr.ReadSByte());
            ScaleB = ConvertScale(sr.ReadSByte());
            ScaleOut = ConvertScale(sr.ReadSByte());

            // Indices
            CoefficientsA = (Vector) sr.ReadIntegers(FilterOrders.MaxOrderIirA).FromFix32();
            CoefficientsB = (Vector) sr.ReadIntegers(FilterOrders.MaxOrderIirB).FromFix32();

            // Indices
            BulkDelays = sr.ReadSBytes(DelaySize).ToVector();

            _maximumStableGainOmni = sr.ReadBytes(MsgSize);

            return this;
        }
    }
}
