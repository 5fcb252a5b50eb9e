/*
 * Holds the coupler calibration of the deterministic feedback suppression: filter coefficients
 * with their scales, bulk delays, reference gains and two maximum stable gain curves, and turns
 * the whole record into a fixed binary layout and back. The two gain curves are kept only in
 * packed byte form, so each property read decodes them against the bin grid built from SampleRate.
 * Serialization and DeSerialization must write and read the fields in the same order and with the
 * same counts. DfsCalibrationSerializer wraps that byte buffer as an uppercase hex string.
 */
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>Describe the coupler calibration of the Deterministic Feedback Suppression algorithm</summary>
    public class DfsCalibration
    {
        /// <summary>
        /// Number of bins spread over 0..SampleRate/2. At 20833 Hz bin k lies at 10416.5*k/128 Hz,
        /// so bin 5 is about 406.9 Hz and bin 115 about 9358.6 Hz.
        /// </summary>
        public const int PackFftSize = 128;
        private DfsInitProp.DfsType _mode;
        public int SampleRate = 20833;
        public int Bandwidth;
        public Vector CoefficientsA = new Vector(FilterOrders.MaxOrderIirA);
        public double ScaleA;
        public Vector CoefficientsB = new Vector(FilterOrders.MaxOrderIirB);
        public double ScaleB;
        public Vector CoefficientsC = new Vector(FilterOrders.MaxOrderFirCh2);
        public double ScaleC;
        public double ScaleOut;
        private const int FeedbackPathRefGainSize = 17;
        private byte[] _maximumStableGainOmni;
        private byte[] _maximumStableGainDual;
        private const int DelaySize = 2;
        public Vector BulkDelays = new Vector(DelaySize);
        public double BetaMin;
        public const int PackIndexStart = 5;
        private const int PackIndexSlut = 116;
        /// <summary>
        /// 116 - 5 + 2 = 113 bytes: a scale byte, an offset byte and one byte for each of the 111
        /// bins from 5 to 115.
        /// </summary>
        private const int MsgSize = PackIndexSlut - PackIndexStart + 2;
        public Vector FeedbackPathReferenceGainOmni = new Vector(FeedbackPathRefGainSize);
        public Vector FeedbackPathReferenceGainDual = new Vector(FeedbackPathRefGainSize);
        public int PumpCount;

        public DfsCalibration()
        {
        }

        public DfsInitProp.DfsType Mode
        {
            get
            {
                return _mode;
            }

            set
            {
                // The setter stores the mode after mapping it through _modeDirectory, so
                // TypeOmniAndAocc reads back as TypeOmni. A value missing from the table throws
                // KeyNotFoundException.
                _mode = _modeDirectory[value];
            }
        }

        public Curve MaximumStableGainOmni
        {
            get
            {
                if (_maximumStableGainOmni != null)
                {
                    // Each read decodes a new Curve from the packed bytes.
                    return ReadMaximumStableGain(_maximumStableGainOmni);
                }

                return null;
            }

            set
            {
                // The curve is packed at once and not kept, so reading it back gives quantized
                // values at the bin frequencies only.
                _maximumStableGainOmni = value == null ? null : WriteMaximumStableGain(value);
            }
        }

        public Curve MaximumStableGainDual
        {
            get
            {
                if (_maximumStableGainDual != null)
                {
                    return ReadMaximumStableGain(_maximumStableGainDual);
                }

                return null;
            }

            set
            {
                _maximumStableGainDual = value == null ? null : WriteMaximumStableGain(value);
            }
        }

        /// <summary>Create a shallow copy</summary>
        /// <returns>A shallow copy of the calibration.</returns>
        public DfsCalibration ShallowCopy()
        {
            // MemberwiseClone shares the packed gain byte arrays with the original, while the
            // vectors below are cloned.
            DfsCalibration result = (DfsCalibration)MemberwiseClone();
            result.CoefficientsA = CoefficientsA.Clone();
            result.CoefficientsB = CoefficientsB.Clone();
            result.CoefficientsC = CoefficientsC.Clone();
            result.BulkDelays = BulkDelays.Clone();
            result.FeedbackPathReferenceGainOmni = FeedbackPathReferenceGainOmni.Clone();
            result.FeedbackPathReferenceGainDual = FeedbackPathReferenceGainDual.Clone();

            return result;
        }

        /// <summary>Read the maximum stable gain from its packed form.</summary>
        /// <param name="maximumStableGainBytes">A packed maximum stable gain dataset.</param>
        /// <returns>The maximum stable gain curve.</returns>
        private Curve ReadMaximumStableGain(IList<byte> maximumStableGainBytes)
        {
            SortedList<double, double> curveData = new SortedList<double, double>();

            if (maximumStableGainBytes == null)
            {
                return new Curve(curveData);
            }

            // A zero rate is written back to the field as 20833, so this getter path can change
            // the instance.
            if (SampleRate == 0)
            {
                SampleRate = 20833;
            }

            Vector maximumStableGainPackedFrequencies = (SampleRate / 2d) * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;

            // Byte 0 is the scale and byte 1 is the offset, read as signed.
            double scaleValue = maximumStableGainBytes[0];
            double offsetValue = (sbyte)maximumStableGainBytes[1];

            int packIndex = PackIndexStart;
            for (int byteIndex = 2; byteIndex < maximumStableGainBytes.Count; byteIndex++)
            {
                // With scale 10, offset -20 and byte 150 this gives 150/10 - 20 = -5 dB. With a
                // zero scale the raw byte is used, so an all-zero block decodes to 0 dB in every
                // bin.
                double value = (Math.Abs(scaleValue) > double.Epsilon ? (maximumStableGainBytes[byteIndex] / scaleValue) : maximumStableGainBytes[byteIndex]) + offsetValue;
                // Data byte i goes to bin i - 2 + 5. The frequencies rise with each byte, so no
                // key is added twice.
                curveData.Add(maximumStableGainPackedFrequencies[packIndex++], value);
            }

            return new Curve(curveData);
        }

        /// <summary>Write the maximum stable gain. The dataset will be represented by a byte for each frequency bin.</summary>
        /// <param name="value">The maximum stable gain curve.</param>
        /// <returns>A packed maximum stable gain dataset.</returns>
        private byte[] WriteMaximumStableGain(Curve value)
        {
            Vector maximumStableGainPackedFrequencies = (SampleRate / 2d) * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;
            List<byte> result = new List<byte>();
            Vector gain = new Vector(PackIndexSlut - PackIndexStart);
            int packIndex = PackIndexStart;
            // If the curve is null or has no points, every bin stays at 0 dB.
            if ((value != null) && (value.Frequencies.Count > 0))
            {
                IInterpolationMethod interpolation =
                    Interpolation.CreateLinearSpline(value.Frequencies, value.Decibels);
                for (int index = 0; index < gain.Length; index++)
                {
                    gain[index] = interpolation.Interpolate(maximumStableGainPackedFrequencies[packIndex++]);
                }
            }

            // The offset is the floor of the lowest gain, kept no lower than -128. For a minimum
            // of -20.3 the offset is -21, which shifts all gains to 0.7 or more.
            sbyte offset = (sbyte)Math.Max(Math.Floor(Matlab.min(gain)), -128d);
            gain -= offset;

            // Picks the largest whole factor that keeps the top gain within 255, clamped to
            // 1..255. A top gain of 25 gives 10; a top gain of 0.5 gives 510, which is clamped to
            // 255.
            double scaleValue = Math.Floor(255d / gain.NormInf());
            scaleValue = Math.Min(255, Math.Max(1, scaleValue));
            if (double.IsInfinity(scaleValue))
            {
                scaleValue = 0;
            }

            result.Add((byte)scaleValue);
            result.Add((byte)offset);
            // Each shifted gain times the scale is rounded and capped at 255. Decoding then
            // reverses this as byte/scale + offset.
            result.AddRange(
                (Matlab.min(255d, Matlab.round(gain * scaleValue)))
                .Select(Convert.ToByte));
            return result.ToArray();
        }

        /// <summary>
        /// Folds combined modes onto the base mode that is stored: the MaRIE and Aocc variants
        /// become TypeOmni or TypeOmniAndDual, and TypeAocc alone becomes TypeEmpty.
        /// </summary>
        private readonly Dictionary<DfsInitProp.DfsType, DfsInitProp.DfsType> _modeDirectory = new Dictionary<DfsInitProp.DfsType, DfsInitProp.DfsType>()
            {
                { DfsInitProp.DfsType.TypeEmpty, DfsInitProp.DfsType.TypeEmpty },
                { DfsInitProp.DfsType.TypeOmni, DfsInitProp.DfsType.TypeOmni },
                { DfsInitProp.DfsType.TypeOmniAndDual, DfsInitProp.DfsType.TypeOmniAndDual },
                { DfsInitProp.DfsType.TypeOmniAndMaRIE, DfsInitProp.DfsType.TypeOmni },
                { DfsInitProp.DfsType.TypeDualAndMaRIE, DfsInitProp.DfsType.TypeOmniAndDual },
                { DfsInitProp.DfsType.TypeOmniAndAocc, DfsInitProp.DfsType.TypeOmni },
                { DfsInitProp.DfsType.TypeDualAndAocc, DfsInitProp.DfsType.TypeOmniAndDual },
                { DfsInitProp.DfsType.TypeTeleCoil, DfsInitProp.DfsType.TypeTeleCoil },
                { DfsInitProp.DfsType.TypeAocc, DfsInitProp.DfsType.TypeEmpty },
            };

        /// <summary>
        /// Stores a scale as its base-2 exponent in one signed byte. Convert.ToSByte rounds, so
        /// 0.25 gives -2 exactly, but 3 gives round(1.585) = 2 and reads back as 4. A zero scale is
        /// written as 0 and reads back as 1.
        /// </summary>
        private static sbyte ConvertScale(double value)
        {
            if (Math.Abs(value) > double.Epsilon)
            {
                value = Math.Log(value, 2);
            }

            return Convert.ToSByte(Math.Max(-128d, Math.Min(127d, value)));
        }

        private static double ConvertScale(sbyte value)
        {
            return Math.Pow(2d, value);
        }

        /// <summary>
        /// Writes the fields in fixed order and changes this instance on the way: it resizes the
        /// vectors, clamps BulkDelays and fills missing gain blocks with zeros.
        /// </summary>
        public byte[] Serialization()
        {
            SerializationWriter sw = SerializationWriter.GetWriter();

            sw.Write((byte)Mode);
            // Convert.ToInt16 throws OverflowException for a rate or bandwidth outside
            // -32768..32767.
            sw.Write(Convert.ToInt16(SampleRate));

            sw.Write(Convert.ToInt16(Bandwidth));

            sw.Write(ConvertScale(ScaleA));
            sw.Write(ConvertScale(ScaleB));
            sw.Write(ConvertScale(ScaleC));
            sw.Write(ConvertScale(ScaleOut));

            // Sets each vector to the fixed length that DeSerialization reads back.
            CoefficientsA.resize(FilterOrders.MaxOrderIirA);
            CoefficientsB.resize(FilterOrders.MaxOrderIirB);
            CoefficientsC.resize(FilterOrders.MaxOrderFirCh2);

            sw.Write(CoefficientsA.ToFix32());
            sw.Write(CoefficientsB.ToFix32());
            sw.Write(CoefficientsC.ToFix32());

            // Clamps to the signed byte range so Convert.ToSByte below cannot overflow. Fractional
            // delays are rounded.
            BulkDelays = Matlab.min(127, Matlab.max(-128, BulkDelays));

            BulkDelays.resize(DelaySize);
            sw.Write(BulkDelays.Select(Convert.ToSByte).ToArray());

            // A missing curve is written as 113 zero bytes, which decode to a flat 0 dB curve.
            if (_maximumStableGainOmni == null)
            {
                _maximumStableGainOmni = new byte[MsgSize];
            }

            sw.Write(_maximumStableGainOmni);

            if (_maximumStableGainDual == null)
            {
                _maximumStableGainDual = new byte[MsgSize];
            }

            sw.Write(_maximumStableGainDual);

            sw.Write(BetaMin.ToDSPdB());

            FeedbackPathReferenceGainOmni.resize(FeedbackPathRefGainSize);
            FeedbackPathReferenceGainDual.resize(FeedbackPathRefGainSize);

            sw.Write(FeedbackPathReferenceGainOmni.ToDSPdB());
            sw.Write(FeedbackPathReferenceGainDual.ToDSPdB());
            // PumpCount must lie in 0..255, or Convert.ToByte throws.
            sw.Write(Convert.ToByte(PumpCount));

            return sw.GetBuffer();
        }

        public static int Size = 500;

        /// <summary>
        /// Reads the layout written by Serialization into this instance, replacing every field, and
        /// returns the same instance.
        /// </summary>
        public DfsCalibration DeSerialization(byte[] values)
        {
            SerializationReader reader = SerializationReader.GetReader(values);

            // The byte passes through the Mode setter, so a value not in _modeDirectory throws.
            Mode = (DfsInitProp.DfsType)(reader.ReadByte());
            SampleRate = reader.ReadInt16();

            Bandwidth = reader.ReadInt16();

            ScaleA = ConvertScale(reader.ReadSByte());
            ScaleB = ConvertScale(reader.ReadSByte());
            ScaleC = ConvertScale(reader.ReadSByte());
            ScaleOut = ConvertScale(reader.ReadSByte());

            CoefficientsA = reader.ReadIntegers(FilterOrders.MaxOrderIirA).FromFix32();
            CoefficientsB = reader.ReadIntegers(FilterOrders.MaxOrderIirB).FromFix32();
            CoefficientsC = reader.ReadIntegers(FilterOrders.MaxOrderFirCh2).FromFix32();

            BulkDelays = reader.ReadSBytes(DelaySize).Select(s => (double)s).ToArray();

            // The gain blocks stay packed and are decoded only when MaximumStableGainOmni or
            // MaximumStableGainDual is read.
            _maximumStableGainOmni = reader.ReadBytes(MsgSize);
            _maximumStableGainDual = reader.ReadBytes(MsgSize);

            BetaMin = reader.ReadInt16().FromDSPdB();

            FeedbackPathReferenceGainOmni = reader.ReadShorts(FeedbackPathRefGainSize).FromDSPdB();
            FeedbackPathReferenceGainDual = reader.ReadShorts(FeedbackPathRefGainSize).FromDSPdB();

            PumpCount = reader.ReadByte();
            
            return this;
        }
    }

    /// <summary>
    /// Reads an exact number of values one after another with BinaryReader, which throws
    /// EndOfStreamException if the data ends early.
    /// </summary>
    public static class BinaryReaderExtensions
    {
        public static short[] ReadShorts(this BinaryReader sr, int size)
        {
            List<short> result = new List<short>();
            for (int index = 0; index < size; index++)
            {
                result.Add(sr.ReadInt16());
            }

            return result.ToArray();
        }

        public static int[] ReadIntegers(this BinaryReader sr, int size)
        {
            List<int> result = new List<int>();
            for (int index = 0; index < size; index++)
            {
                result.Add(sr.ReadInt32());
            }

            return result.ToArray();
        }

        public static sbyte[] ReadSBytes(this BinaryReader sr, int size)
        {
            List<sbyte> result = new List<sbyte>();
            for (int index = 0; index < size; index++)
            {
                result.Add(sr.ReadSByte());
            }

            return result.ToArray();
        }
    }

    /// <summary>
    /// Converts a calibration to and from the hex form of its binary layout.
    /// </summary>
    public class DfsCalibrationSerializer : ValueSerializer, IStringSerializer<DfsCalibration>
    {
        public DfsCalibration FromString(string text)
        {
            System.Collections.ObjectModel.Collection<byte> data = new System.Collections.ObjectModel.Collection<byte>();

            int i = 0;
            int j = 0;

            // Parses two hex characters per byte, so "0A1F" gives 0x0A, 0x1F. A trailing odd
            // character is ignored.
            while (i < (text.Length / 2))
            {
                data.Add(byte.Parse(text.Substring(j, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                i++;
                j += 2;
            }

            var result = new DfsCalibration();
            // DeSerialization fills result in place, so its return value is not needed here.
            result.DeSerialization(data.ToArray());
            return result;
        }

        public string ToString(DfsCalibration instance)
        {
            // BitConverter gives "0A-1F"; removing the dashes yields "0A1F", the form FromString
            // parses.
            return System.BitConverter.ToString(instance.Serialization()).Replace("-", "");
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            // The cast throws InvalidCastException if value is not a DfsCalibration.
            return ToString((DfsCalibration)value);
        }
    }
}
