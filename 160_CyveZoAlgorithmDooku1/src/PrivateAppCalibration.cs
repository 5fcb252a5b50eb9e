/*
 * Holds a device calibration block in a fixed-size layout item: two offsets and two filter
 * coefficient sets, each kept in firmware integer form. BeforeWrite flattens them into an int
 * list, formats it through a MemoryBlock24 as one loader chunk, and writes the loader's data into
 * the item. AfterRead parses the item's data, requires a single chunk of 20 ints and loads them
 * back. Both constructors call Reset, so every field holds a value before the first write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.NvramLayout;
using String = System.String;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Private Algorithm calibration data-set.
    /// </summary>
    public class PrivateAppCalibration : FixedSizeLayoutItem
    {
        private const int startAddress = 204608;
        private const int Length = 256;

        private const int FilterSize = 9;
        private int[] _zoomRearFilterCoefficients;
        private int[] _swappedZoomRearFilterCoefficients;
        private int _productionInputCalibrationOffset;
        private int _productionSystemCalibrationOffset;

        /// <summary>
        /// Gets/sets the filter coefficients used for the Zoom rear processing
        /// </summary>
        [CustomDataSerializer(typeof(FilterCoefficientsSerializer))]
        public FilterCoefficients ZoomRearFilterCoefficients
        {
            get { return OnePoleFilterFirmware.ConvertFromSymbolValue(_zoomRearFilterCoefficients); }
            set
            {
                // B must have exactly FilterSize - 1 = 8 entries; null or any other length throws
                // before anything is stored.
                if (value == null || value.B.Length != (FilterSize - 1))
                {
                    throw new ArgumentException();
                }

                _zoomRearFilterCoefficients = new OnePoleFilterFirmware(value).SymbolValue;
            }
        }

        /// <summary>
        /// Gets/sets the filter coefficients used for the Swapped Zoom rear processing
        /// </summary>
        [CustomDataSerializer(typeof(FilterCoefficientsSerializer))]
        public FilterCoefficients SwappedZoomRearFilterCoefficients
        {
            get { return OnePoleFilterFirmware.ConvertFromSymbolValue(_swappedZoomRearFilterCoefficients); }
            set
            {
                if (value == null || value.B.Length != (FilterSize - 1))
                {
                    throw new ArgumentException();
                }

                _swappedZoomRearFilterCoefficients = new OnePoleFilterFirmware(value).SymbolValue;
            }
        }

        public double ProductionSystemCalibrationOffset
        {
            // The dB code sits in the upper bits with the low 8 bits zero. A code of 5 is stored
            // as 1280 and shifted back to 5 on read, and the arithmetic shift keeps negative codes
            // negative.
            get { return (_productionSystemCalibrationOffset >> 8).FromDSPdB(); }
            set { _productionSystemCalibrationOffset = value.ToDSPdB() << 8; }
        }

        public double ProductionInputCalibrationOffset
        {
            get { return (_productionInputCalibrationOffset >> 8).FromDSPdB(); }
            set { _productionInputCalibrationOffset = value.ToDSPdB() << 8; }
        }

        /// <summary>
        /// One loader instance serves both reads and writes, so its chunk list is state shared
        /// between calls.
        /// </summary>
        private readonly LoaderFormat _loader = new Coyote5LoaderFormat();

        public PrivateAppCalibration()
            : base(PrivateAppCalibrationInformation.Name, startAddress, Length, true)
        {
            Reset();
        }

        protected PrivateAppCalibration(DataRow row)
            : base(row)
        {
            Reset();
        }

        public void Reset()
        {
            // Both B arrays have 8 entries, the length the setters require.
            ZoomRearFilterCoefficients = new FilterCoefficients
            {
                B = new double[] { 1, 0, 0, 0, 0, 0, 0, 0 },
                A = new MathNet.Numerics.LinearAlgebra.Vector(1,0)
            };

            SwappedZoomRearFilterCoefficients = new FilterCoefficients
            {
                B = new double[] { 1, 0, 0, 0, 0, 0, 0, 0 },
                A = new MathNet.Numerics.LinearAlgebra.Vector(1, 0)
            };

            ProductionSystemCalibrationOffset = 0;
            ProductionInputCalibrationOffset = 0;
        }

        public int[] Serialization()
        {
            // The order is fixed: system offset, input offset, then the Zoom rear and the swapped
            // Zoom rear coefficients. DeSerialization reads them back in the same order.
            var values = new List<int> {_productionSystemCalibrationOffset, _productionInputCalibrationOffset};

            values.AddRange(_zoomRearFilterCoefficients);
            values.AddRange(_swappedZoomRearFilterCoefficients);

            return values.ToArray();
        }

        public void DeSerialization(int[] values)
        {
            _productionSystemCalibrationOffset = values.First();
            _productionInputCalibrationOffset = values.Skip(1).First();
            // Each filter takes FilterSize = 9 ints, so a 20-int block holds 2 offsets plus 9 + 9
            // coefficients.
            _zoomRearFilterCoefficients = values.SubArray(2,FilterSize);
            _swappedZoomRearFilterCoefficients = values.SubArray(2+FilterSize, FilterSize);
        }

        public override void BeforeWrite()
        {
            var values = Serialization();

            // The 64-word check runs before any formatting, so an oversize list throws and leaves
            // the item's data unchanged.
            if (values.Length > 64)
            {
                throw new ArgumentException(String.Format("The firmware only support a DeviceSpecificApplicationCalibration length of 64 words, current length is {0}", values.Length));
            }

            MemoryBlock data = new MemoryBlock24(new MemorySpace("Xram24", 3),0, values);

            // Clearing first keeps chunks from an earlier write or read out of the formatted data.
            _loader.ClearChunks();
            _loader.Format(data);
            SetRange(0, _loader.Data);
        }

        public override void AfterRead()
        {
            var data = GetRange(0, Size);

            _loader.Parse(data);

            if (_loader.NumberOfChunks != 1)
            {
                throw new ArgumentException(String.Format("The number of chunks in the private app calibration is not 1, the number read is {0}", _loader.NumberOfChunks));
            }

            MemoryBlock block = _loader[0].ToMemoryBlock();

            // Only an int[] of exactly 20 values, the count DeSerialization consumes, is accepted.
            if (block.Data.GetType() != typeof(int[]) || block.Data.Length != 20)
            {
                throw new ArgumentException(String.Format("The type or length is not as expected"));
            }

            DeSerialization((int[])block.Data);
        }
    }

    /// <summary>
    /// Supplies the name that the public constructor passes to the base class.
    /// </summary>
    public static class PrivateAppCalibrationInformation
    {
        private const string CalibrationName = "DeviceSpecificApplicationCalibration";
        public static String Name { get { return CalibrationName; } }        
    }
}
