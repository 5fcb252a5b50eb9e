/*
 * Describes a fixed-size NVRAM layout item that holds two dB offsets, the zoom rear filter
 * coefficients and an FRM filter mode as firmware integers. Property setters convert values into
 * those integer forms. Serialization orders them as output offset, input offset, filter symbols
 * and mode, and DeSerialization reads the same order back. BeforeWrite formats that list as one
 * 24-bit memory block into the item's bytes. AfterRead parses the bytes, requires one chunk of
 * twelve ints and deserializes it. Both constructors call Reset, so the filter field is set before
 * any serialization.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// The purpose of this class is to deliver the layout information for an
    /// item to be placed in the NVRAM memory.
    /// </summary>
    public class PrivateAppCalibration : FixedSizeLayoutItem
    {
        private int[] _zoomRearFilterCoefficients;
        private int _inputCalibrationProductionOffset;
        private int _outputCalibrationProductionOffset;
        private int _frmFilterMode;

        [CustomDataSerializer(typeof(FilterCoefficientsSerializer))]
        public FilterCoefficients ZoomRearFilterCoefficients
        {
            get { return OnePoleFilterFirmware.ConvertFromSymbolValue(_zoomRearFilterCoefficients); }
            set
            {
                // Only filters with exactly eight B coefficients are accepted, and a null value
                // throws instead of being stored.
                if (value == null || value.B.Length != 8)
                    throw new ArgumentException();
                _zoomRearFilterCoefficients = new OnePoleFilterFirmware(value).SymbolValue;
            }
        }

        public FrmFilterMode FrmFilterMode
        {
            get { return (FrmFilterMode)_frmFilterMode; }
            set { _frmFilterMode = (int)value; }
        }



        /// <summary>
        /// The integer n from ToDSPdB is stored as n &lt;&lt; 8, i.e. n * 256, and the getter's
        /// &gt;&gt; 8 gives n back.
        /// </summary>
        public double OutputCalibrationProductionOffset
        {
            get { return (_outputCalibrationProductionOffset >> 8).FromDSPdB(); }
            set { _outputCalibrationProductionOffset = value.ToDSPdB() << 8; }
        }

        public double InputCalibrationProductionOffset
        {
            get { return (_inputCalibrationProductionOffset >> 8).FromDSPdB(); }
            set
            {
                // Magnitudes above 12 dB are rejected before conversion; e.g. -12.5 throws and 12
                // is accepted.
                if (Math.Abs(value) > InputOffsetMax)
                    throw new ArgumentException(string.Format("The input offset must not exceed {0} dB", InputOffsetMax));
                _inputCalibrationProductionOffset = value.ToDSPdB() << 8;
            }
        }

        private readonly LoaderFormat _loader = new Coyote5LoaderFormat();

        /// <summary>
        /// The item covers 0x100 = 256 bytes starting at this NVRAM address.
        /// </summary>
        private const int StartAddress = 0x31F40;
        private const int Length = 0x100;
        private const int FilterSize = 9;
        private const int InputOffsetMax = 12;

        public PrivateAppCalibration()
            : base(PrivateAppCalibrationInformation.Name, StartAddress, Length, true)
        {
            Reset();
        }

        protected PrivateAppCalibration(DataRow row) : base(row) { Reset(); }

        public void Reset()
        {
            // The default filter passes the signal unchanged: B is 1 followed by zeros and A, the
            // one-pole filter's single feedback term, is 0.
            ZoomRearFilterCoefficients = new FilterCoefficients(new Vector(new[] {1, 0, 0, 0, 0, 0, 0, 0.0}),
                new Vector(1, 0));
            OutputCalibrationProductionOffset = 0;
            InputCalibrationProductionOffset = 0;
            FrmFilterMode = FrmFilterMode.None;
        }

        public int[] Serialization()
        {
            List<int> returnList = new List<int> { _outputCalibrationProductionOffset, _inputCalibrationProductionOffset };
            returnList.AddRange(_zoomRearFilterCoefficients);
            returnList.Add(_frmFilterMode);
            return returnList.ToArray();
        }

        public void DeSerialization(int[] values)
        {
            // Index 11 holds the mode because it follows the two offsets and the nine filter
            // symbols.
            _outputCalibrationProductionOffset = values.First();
            _inputCalibrationProductionOffset = values.Skip(1).First();
            _zoomRearFilterCoefficients = values.SubArray(2, FilterSize);
            _frmFilterMode = values.Skip(11).First();
        }

        public override void BeforeWrite()
        {
            var i = Serialization();

            // Length is in bytes, so at most 256 / 4 = 64 words fit; the current list has 12.
            if (i.Length > Length / 4)
                throw new ArgumentException(string.Format("The firmware only support a DeviceSpecificApplicationCalibration length of {0} words, current length is {1}",
                    Length / 4, i.Length));

            var m = new MemoryBlock24(new MemorySpace("Xram24", 3), 0, i);
            // The loader field is reused across writes, so old chunks are cleared before this
            // block is formatted.
            _loader.ClearChunks();
            _loader.Format(m);
            SetRange(0, _loader.Data);
        }

        public override void AfterRead()
        {
            var data = GetRange(0, Size);
            _loader.Parse(data);

            if (_loader.NumberOfChunks != 1)
                throw new ArgumentException(string.Format("The number of chunks in the private app calibration is not 1, the number read is {0}", _loader.NumberOfChunks));

            var m = _loader[0].ToMemoryBlock();

            // Twelve ints are expected: two offsets, nine filter symbols and one mode.
            if (m.Data.GetType() != typeof(int[]) || m.Data.Length != FilterSize + 3)
                throw new ArgumentException("The type or length is not as expected");

            DeSerialization(((int[])m.Data));
        }
    }
}
