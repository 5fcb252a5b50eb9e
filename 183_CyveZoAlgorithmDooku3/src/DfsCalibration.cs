/*
 * Holds one calibration record and packs it into, or unpacks it from, a fixed binary layout with
 * no tags or length fields. Serialization writes status, rate, bandwidth, log2 scale bytes, 24-bit
 * fixed-point coefficients, delays, three compressed stable-gain curves, beta limits and two
 * 17-band gain tables in a set order. DeSerialization reads the same sequence back, so the two
 * must change together. The stable-gain helpers use SampleRate to place curve points on FFT bin
 * frequencies, so the rate must be known before the curves are read. Serialization also resizes
 * and clamps some vectors of the instance itself, and ShallowCopy gives copies their own vectors.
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
    public class DfsCalibration
    {
        /// <summary>
        /// Maps a requested mode to the mode actually stored. Most map to themselves, but TeleCoil
        /// is stored as Omni, Aocc as OmniAndDual and DualAndAocc as Empty. A mode with no entry
        /// makes the setter throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<DfsType, DfsType> _modeDirectory = new Dictionary<DfsType, DfsType>
        {
            { DfsType.TypeEmpty, DfsType.TypeEmpty },
            { DfsType.TypeOmni, DfsType.TypeOmni },
            { DfsType.TypeOmniAndDual, DfsType.TypeOmniAndDual },
            { DfsType.TypeOmniAndTriple, DfsType.TypeOmniAndTriple },
            { DfsType.TypeOmniAndDualAndTriple, DfsType.TypeOmniAndDualAndTriple },
            { DfsType.TypeTeleCoil, DfsType.TypeOmni },
            { DfsType.TypeAocc, DfsType.TypeOmniAndDual },
            { DfsType.TypeOmniAndAocc, DfsType.TypeOmniAndAocc },
            { DfsType.TypeDualAndAocc, DfsType.TypeEmpty },
        };

        #region Function

        public DfsType Mode
        {
            get => _mode;
            set => _mode = _modeDirectory[value];
        }

        public static Vector AfgcConvertMatrixToVectorOld(Matrix dirGains)
        {
            return Matlab.reshape(dirGains);
        }

        /// <summary>
        /// Transposes before reshaping, which changes the element order from the Old layout. It is
        /// used when DnnDetectedPackAfgcDirGains is set, and AfgcConvertVectorToMatrixNew is its
        /// counterpart on reading.
        /// </summary>
        public static Vector AfgcConvertMatrixToVectorNew(Matrix dirGains)
        {
            return Matlab.reshape(Matrix.Transpose(dirGains));
        }

        /// <summary>
        /// Rebuilds a sectors-by-17 matrix from a band-major vector, where entry numDirSectors*band
        /// + sector goes to [sector, band]. With 136 values there are 8 sectors, and sector 2 of
        /// band 1 comes from index 10. Integer division drops any values past a whole number of
        /// bands.
        /// </summary>
        public static Matrix AfgcConvertVectorToMatrixOld(Vector dirGain)
        {
            var numDirSectors = dirGain.Length / NBands;
            var matrix = Matrix.Zeros(numDirSectors, NBands);
            for (var i = 0; i < NBands; i++)
            {
                for (var j = 0; j < numDirSectors; j++)
                {
                    matrix[j, i] = dirGain[numDirSectors * i + j];
                }
            }

            return matrix;
        }

        /// <summary>
        /// Row-major counterpart: entry 17*sector + band goes to [sector, band], so sector 2 of
        /// band 1 comes from index 35.
        /// </summary>
        public static Matrix AfgcConvertVectorToMatrixNew(Vector dirGain)
        {
            var numDirSectors = dirGain.Length / NBands;
            var matrix = Matrix.Zeros(numDirSectors, NBands);
            for (var i = 0; i < numDirSectors; i++)
            {
                for (var j = 0; j < NBands; j++)
                {
                    matrix[i, j] = dirGain[NBands * i + j];
                }
            }

            return matrix;
        }

        /// <summary>
        /// The coefficient and delay vectors are cloned so that Serialization, which resizes and
        /// clamps them in place, cannot change the copy. The curves and gain matrices are carried
        /// over by MemberwiseClone as they are.
        /// </summary>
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
            return clone;
        }

        /// <summary>
        /// Decodes one stable-gain block. Byte 0 is an unsigned scale, byte 1 a signed offset, and
        /// each following byte becomes one curve point at FFT bin 5, 6 and so on. A null block
        /// yields an empty curve, and a zero SampleRate is replaced in the instance by 20833 before
        /// use.
        /// </summary>
        private Curve ReadMaximumStableGain(IList<byte> maximumStableGainBytes)
        {
            var dict = new SortedList<double, double>();
            if (maximumStableGainBytes == null)
            {
                return new Curve(dict);
            }

            if (SampleRate == 0)
            {
                SampleRate = 20833;
            }

            // Bin k lies at k*SampleRate/256 Hz, so at 20833 Hz bin 5 is about 406.9 Hz.
            var fLinear = SampleRate / 2d * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;

            var scale = maximumStableGainBytes[0];
            var max = (sbyte)maximumStableGainBytes[1];

            var mGainArrayIndex = 5;
            for (var i = 2; i < maximumStableGainBytes.Count; i++)
            {
                // Each value is byte/scale + offset, or byte + offset when the scale is zero. With
                // scale 12 and offset -4, byte 120 gives 6.
                var val = ((scale != 0) ? maximumStableGainBytes[i] / (double)scale : maximumStableGainBytes[i]) + max;
                dict.Add(fLinear[mGainArrayIndex++], val);
            }

            return new Curve(dict);
        }

        /// <summary>
        /// Encodes a curve as the 113-byte block ReadMaximumStableGain expects. It samples the
        /// curve by linear interpolation at bins 5 to 115, shifts the values so the minimum is
        /// zero, and quantises them to bytes. A null or empty curve leaves the sampled values as
        /// the freshly constructed vector holds them.
        /// </summary>
        private byte[] WriteMaximumStableGain(Curve value)
        {
            var fLinear = SampleRate / 2d * Matlab.linspace(0, PackFftSize - 1, PackFftSize) / PackFftSize;
            var byteValues = new List<byte>();
            var values = new Vector(PackIndexSlut - PackIndexStart);
            var mGainArrayIndex = 5;

            if (value != null && value.Frequencies.Count > 0)
            {
                var hLinear = Interpolation.CreateLinearSpline(value.Frequencies, value.Decibels);
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = hLinear.Interpolate(fLinear[mGainArrayIndex++]);
                }
            }

            //Normalize published mStableGains
            var max = (sbyte)Math.Max(Math.Floor(Matlab.min(values)), -128.0d);
            // The offset is the floor of the smallest value, held to at least -128 and stored as a
            // signed byte, so a minimum of -3.4 gives offset -4. Subtracting it makes every value
            // non-negative.
            values -= max;
            // The scale is the largest whole factor that keeps the biggest shifted value within
            // 255. A peak of 20 gives floor(255/20)=12, so that value becomes byte 240. The clamp
            // keeps the scale between 1 and 255, and a flat curve, whose peak is 0, gets 255.
            var scale = Math.Floor(255 / values.NormInf());

            scale = Math.Min(255, Math.Max(1, scale));

            if (double.IsInfinity(scale))
            {
                scale = 0;
            }

            // The header order matches ReadMaximumStableGain: the scale, then the offset's
            // two's-complement byte, which the reader casts back to sbyte.
            byteValues.Add((byte)scale);
            byteValues.Add((byte)max);

            byteValues.AddRange(Matlab.min(255, Matlab.round(values * scale)).Select(Convert.ToByte));


            return byteValues.ToArray();
        }

        /// <summary>
        /// Encodes a scale as its base-2 logarithm, rounded by Convert.ToSByte to the nearest
        /// integer and clamped to -128..127. For example, 0.25 gives -2 and 3 gives 2, while zero
        /// passes through as 0.
        /// </summary>
        private static sbyte ConvertScale(double value)
        {
            if (Math.Abs(value) > double.Epsilon)
            {
                value = Math.Log(value, 2);
            }
            return Convert.ToSByte(Math.Max(-128, Math.Min(127, value)));
        }

        /// <summary>
        /// Inverse of the encoder, so only powers of two survive a round trip: a stored 2 reads
        /// back as 4, and a stored 0 reads back as 1.
        /// </summary>
        private static double ConvertScale(sbyte value)
        {
            return Math.Pow(2, value);
        }

        /// <summary>
        /// Packs each element as a 24-bit fixed-point integer in three bytes, most significant
        /// first. The ToFix24 value's bytes are put in big-endian order and the top byte is
        /// dropped.
        /// </summary>
        private static byte[] ConvertTo3BytesArray(Vector value)
        {
            var bytes = new List<byte>();
            for (var i = 0; i < value.Length; ++i)
            {
                var buffer = BitConverter.GetBytes(value[i].ToFix24());
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buffer);
                }

                bytes.AddRange(buffer.Skip(1));
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Reads three big-endian bytes per value, sign-extending from bit 23 into a four-byte
        /// buffer before FromFix24, so bytes FF FF FE give the integer -2. The input length must be
        /// a multiple of three, or indexing runs past the end.
        /// </summary>
        private static Vector ConvertFrom3BytesArray(IReadOnlyList<byte> value)
        {
            var values = new List<double>();
            var buffer = new byte[4];
            for (var i = 0; i < value.Count; i = i + 3)
            {
                buffer[0] = (byte)(((value[i] & 0x80) == 0) ? 0 : 0xFF);
                buffer[1] = value[i];
                buffer[2] = value[i + 1];
                buffer[3] = value[i + 2];

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buffer);
                }

                values.Add(BitConverter.ToInt32(buffer, 0).FromFix24());
            }

            return (Vector)values.ToArray();
        }

        /// <summary>
        /// Writes the fields in the order DeSerialization reads them back byte for byte. Any change
        /// here needs the matching change there and in Size.
        /// </summary>
        public byte[] Serialization()
        {
            // Byte 0 holds the stored Mode in its low seven bits and DnnDetectedPackAfgcDirGains
            // in bit 7. The rate and bandwidth follow as 16-bit values, which Convert.ToInt16
            // rejects above 32767.
            var writer = SerializationWriter.GetWriter();

            // STATUS
            writer.Write((byte)((byte)Mode | ((DnnDetectedPackAfgcDirGains ? 1 : 0) << 7)));

            //FDFS
            writer.Write(Convert.ToInt16(SampleRate));

            //FBEP
            writer.Write(Convert.ToInt16(Bandwidth)); //Bsafe control.

            // Scale factors
            writer.Write(ConvertScale(ScaleA));
            writer.Write(ConvertScale(ScaleB));
            writer.Write(ConvertScale(ScaleAMie));
            writer.Write(ConvertScale(ScaleBMie));
            writer.Write(ConvertScale(ScaleC));
            writer.Write(ConvertScale(ScaleOut));

            // Resizing to the fixed maximum orders keeps every later offset fixed, since
            // DeSerialization reads exactly these counts. This changes the instance's own vectors.
            CoefficientsA.resize(FilterOrders.MaxOrderIirA);
            CoefficientsB.resize(FilterOrders.MaxOrderIirB);
            CoefficientsAMie.resize(FilterOrders.MaxOrderIirA);
            CoefficientsBMie.resize(FilterOrders.MaxOrderIirB);
            CoefficientsC.resize(FilterOrders.MaxOrderFirCh2);

            // PDCP
            writer.Write(ConvertTo3BytesArray(CoefficientsA));
            writer.Write(ConvertTo3BytesArray(CoefficientsB));
            writer.Write(ConvertTo3BytesArray(CoefficientsAMie));
            writer.Write(ConvertTo3BytesArray(CoefficientsBMie));
            writer.Write(ConvertTo3BytesArray(CoefficientsC));

            // PDBD
            BulkDelays = Matlab.min(127, Matlab.max(-128, BulkDelays));
            // The delays are clamped to -128..127 before Convert.ToSByte, which rounds, and
            // resized in place so exactly DelaySize signed bytes are written.
            BulkDelays.resize(DelaySize);
            writer.Write(BulkDelays.Select(Convert.ToSByte).ToArray());

            // PDBD
            BulkDelaysMie = Matlab.min(127, Matlab.max(-128, BulkDelaysMie));
            BulkDelaysMie.resize(DelaySize);
            writer.Write(BulkDelaysMie.Select(Convert.ToSByte).ToArray());

            //PSTL
            writer.Write(WriteMaximumStableGain(MaximumStableGainOmni));
            // Each curve becomes a 113-byte block (scale, offset and 111 points), matching MsgSize
            // on reading.
            writer.Write(WriteMaximumStableGain(MaximumStableGainDual));

            //PSTL MIE
            writer.Write(WriteMaximumStableGain(MaximumStableGainMie));

            // Minimum compression threshhold for BTE and mie path (in calibrated sound pressure levels)
            writer.Write(BetaMinBte.ToDSPdB());
            writer.Write(BetaMinMie.ToDSPdB());

            // The flag picks the gain-table layout. When it is set, the BTE table goes out
            // row-major as 16-bit fixed point, followed by 34 zero values, and the MIE table goes
            // out row-major in 3-byte form. Otherwise both go out band-major as 3-byte values.
            if (DnnDetectedPackAfgcDirGains)
            {
                var dirGainBte = AfgcConvertMatrixToVectorNew(DirGainBte);
                var dirGainMie = AfgcConvertMatrixToVectorNew(DirGainMie);

                writer.Write(dirGainBte.ToFix16());
                var dirGainFree = Vector.Zeros(NBands * 2);
                writer.Write(dirGainFree.ToFix16());
                writer.Write(ConvertTo3BytesArray(dirGainMie));
            }
            else
            {
                var dirGainBte = AfgcConvertMatrixToVectorOld(DirGainBte);
                var dirGainMie = AfgcConvertMatrixToVectorOld(DirGainMie);

                writer.Write(ConvertTo3BytesArray(dirGainBte));
                writer.Write(ConvertTo3BytesArray(dirGainMie));
            }

            writer.Write(DirGainScaleBte.ToInt16());
            writer.Write(DirGainScaleMie.ToInt16());

            // PumpCount is capped at 255 so it fits one byte.
            writer.Write(Convert.ToByte(Math.Min(0xff, PumpCount)));

            // pad to multiple of two
            if (writer.BaseStream.Length % 2 == 1)
            {
                writer.Write((byte)0x00);
            }

            return writer.GetBuffer();
        }

        /// <summary>
        /// Fills this instance from a buffer of exactly Size bytes and returns it. Any other length
        /// returns a separate default instance and leaves this one untouched. SampleRate is read
        /// before the stable-gain blocks, which use it to place their points.
        /// </summary>
        public DfsCalibration DeSerialization(byte[] values)
        {
            if (values.Length != Size)
            {
                return new DfsCalibration();
            }
            var reader = SerializationReader.GetReader(values);
            var firstByte = reader.ReadByte();
            DnnDetectedPackAfgcDirGains = (firstByte & (1 << 7)) > 0;
            // Clearing bit 7 leaves the mode code, which still goes through the Mode setter's
            // mapping and throws KeyNotFoundException if it has no entry.
            Mode = (DfsType)(firstByte & (~(1 << 7)));

            // FDFS
            SampleRate = reader.ReadInt16();

            // FBEP
            Bandwidth = reader.ReadInt16();

            // Scale factors
            ScaleA = ConvertScale(reader.ReadSByte());
            ScaleB = ConvertScale(reader.ReadSByte());
            ScaleAMie = ConvertScale(reader.ReadSByte());
            ScaleBMie = ConvertScale(reader.ReadSByte());
            ScaleC = ConvertScale(reader.ReadSByte());
            ScaleOut = ConvertScale(reader.ReadSByte());

            // PDCP
            CoefficientsA = ConvertFrom3BytesArray(reader.ReadBytes(FilterOrders.MaxOrderIirA * 3));
            CoefficientsB = ConvertFrom3BytesArray(reader.ReadBytes(FilterOrders.MaxOrderIirB * 3));
            CoefficientsAMie = ConvertFrom3BytesArray(reader.ReadBytes(FilterOrders.MaxOrderIirA * 3));
            CoefficientsBMie = ConvertFrom3BytesArray(reader.ReadBytes(FilterOrders.MaxOrderIirB * 3));
            CoefficientsC = ConvertFrom3BytesArray(reader.ReadBytes(FilterOrders.MaxOrderFirCh2 * 3));

            // PDBD
            BulkDelays = reader.ReadSBytes(DelaySize).ToVector();

            // PDBD MIE
            BulkDelaysMie = (Vector)reader.ReadSBytes(DelaySize).Select(s => (double)s).ToArray();

            // PSTL
            MaximumStableGainOmni = ReadMaximumStableGain(reader.ReadBytes(MsgSize));
            MaximumStableGainDual = ReadMaximumStableGain(reader.ReadBytes(MsgSize));

            // PSTL MIE
            MaximumStableGainMie = ReadMaximumStableGain(reader.ReadBytes(MsgSize));
            BetaMinBte = reader.ReadInt16().FromDSPdB();

            BetaMinMie = reader.ReadInt16().FromDSPdB();

            if (DnnDetectedPackAfgcDirGains)
            {
                var dirGainBte = reader.ReadShorts(NDirModes * NBands + NBands * 2).FromFix16().ToVector();

                reader.ReadShorts(NBands * 2);
                var dirGainMie = ConvertFrom3BytesArray(reader.ReadBytes(136 * 3));

                DirGainBte = AfgcConvertVectorToMatrixNew(dirGainBte);
                DirGainMie = AfgcConvertVectorToMatrixNew(dirGainMie);
            }
            else
            {
                // Both tables take 136 three-byte values, giving 8 sectors by 17 bands rebuilt
                // band-major.
                var dirGainBte = ConvertFrom3BytesArray(reader.ReadBytes(136 * 3));
                var dirGainMie = ConvertFrom3BytesArray(reader.ReadBytes(136 * 3));
                DirGainBte = AfgcConvertVectorToMatrixOld(dirGainBte);
                DirGainMie = AfgcConvertVectorToMatrixOld(dirGainMie);

            }

            // The gain scales and PumpCount close the record, and any pad byte Serialization added
            // is left unread.
            DirGainScaleBte = reader.ReadInt16();
            DirGainScaleMie = reader.ReadInt16();
            PumpCount = reader.ReadByte();
            return this;
        }
        #endregion
        #region Property
        /// <summary>
        /// This is the default rate, and ReadMaximumStableGain also falls back to 20833 when the
        /// rate is zero.
        /// </summary>
        public int SampleRate = 20833;
        /// <summary>
        /// Stored in bit 7 of the status byte, it selects the gain-table layout in both directions.
        /// </summary>
        public bool DnnDetectedPackAfgcDirGains;
        public int Bandwidth;
        public double ScaleA;
        public double ScaleB;
        public double ScaleAMie;
        public double ScaleBMie;
        public double ScaleC;
        public double ScaleOut;
        /// <summary>
        /// The default sizes equal the fixed counts written and read for each vector.
        /// </summary>
        public Vector CoefficientsA = new Vector(FilterOrders.MaxOrderIirA);
        public Vector CoefficientsB = new Vector(FilterOrders.MaxOrderIirB);
        public Vector CoefficientsAMie = new Vector(FilterOrders.MaxOrderIirA);
        public Vector CoefficientsBMie = new Vector(FilterOrders.MaxOrderIirB);
        public Vector CoefficientsC = new Vector(FilterOrders.MaxOrderFirCh2);
        public Vector BulkDelays = new Vector(DelaySize);
        public Vector BulkDelaysMie = new Vector(DelaySizeMie);
        public Curve MaximumStableGainOmni;
        public Curve MaximumStableGainDual;
        public Curve MaximumStableGainMie;
        public double BetaMinBte;
        public double BetaMinMie;

        public Matrix DirGainBte = Matrix.Zeros(NDirModes, NBands);
        public Matrix DirGainMie = Matrix.Zeros(NDirModes, NBands);
        public int DirGainScaleBte;
        public int DirGainScaleMie;
        public int PumpCount = 0;
        /// <summary>
        /// Backing field for Mode, assigned only through the mapping in the setter.
        /// </summary>
        private DfsType _mode;
        #endregion

        #region Field
        /// <summary>
        /// Spacing for stable-gain points: bin k sits at k*SampleRate/(2*128).
        /// </summary>
        public const int PackFftSize = 128;

        private const int DelaySize = 2;

        private const int DelaySizeMie = 2;

        /// <summary>
        /// First FFT bin of a stable-gain block; together with PackIndexSlut (116) it gives 111
        /// stored points.
        /// </summary>
        public const int PackIndexStart = 5;
        //skip some frequencies below fmin specified in MOerU

        private const int PackIndexSlut = PackFftSize - 12;
        //skip some frequencies above to be compatible with auCmn AQDV

        private const int MsgSize = PackIndexSlut - PackIndexStart + 2;
        //Message size = IndexSlut - Indexstart + scale factor + limiter level

        private const int NDirModes = 8;

        /// <summary>
        /// With 8 modes and 17 bands, a gain table holds 136 values.
        /// </summary>
        private const int NBands = 17;

        private const int DirGainBteLength = NDirModes * NBands;

        private const int DirGainMieLength = 136;

        /// <summary>
        /// Exact byte length DeSerialization accepts; any other length yields a default instance.
        /// </summary>
        public static int Size = 1420;
        #endregion
    }
}
