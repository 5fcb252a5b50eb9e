/*
 * Keeps a DfsCalibration object as the working form of a fixed-size layout item's bytes. Read and
 * AfterRead deserialize the first DfsCalibration.Size bytes into the calibration. BeforeWrite, or
 * a direct call to SetRawData, serializes it back into the start of the item. The properties all
 * delegate to the calibration, so they match the bytes only after one of these steps. The item
 * length is DfsCalibration.Size rounded up to an even count, which leaves one pad byte when Size
 * is odd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Algorithm.Dooku1
{
    public class DfsInitLayoutItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// Every property and DfsInitDataBlock read and write this object. The base raw bytes
        /// change only when SetRawData runs.
        /// </summary>
        private DfsCalibration _dfsCalibration = new DfsCalibration(); // Storing the calibration data for easy access.
        
        /// <summary>
        /// An odd Size is padded by one byte: a Size of 101 gives a 102-byte item, while 100 stays
        /// 100.
        /// </summary>
        private DfsInitLayoutItem() : base(nameof(DfsInitLayoutItem), 0, (DfsCalibration.Size % 2 == 1) ? DfsCalibration.Size + 1 : DfsCalibration.Size, true)
        {
        }

        public DfsCalibration GetDfsCalibration()
        {
            // Callers get a shallow copy, so assigning fields on it leaves this item's calibration
            // unchanged. Reference-type members such as vectors and curves are still shared.
            return _dfsCalibration.ShallowCopy();
        }

        public void SetDfsCalibration(DfsCalibration dfsCalibration)
        {
            // Replaces the calibration outright. The raw bytes keep their old content until
            // SetRawData or BeforeWrite runs.
            _dfsCalibration = dfsCalibration;
        }

        public override void AfterRead()
        {
            // De-serialize the calibration from the  byte array.             
             _dfsCalibration.DeSerialization( GetRange(0, DfsCalibration.Size));
            base.AfterRead();
        }

        public override void BeforeWrite()
        {
            // Serializing before the base write keeps the outgoing bytes in step with any property
            // changes made since the last read.
            SetRawData();
            base.BeforeWrite();
        }

        public void SetRawData()
        {
            // Writes the serialized calibration from offset 0 and leaves any pad byte as it is.
            SetRange(0, _dfsCalibration.Serialization());
        }

        public override void Read(Channel channel)
        {
            base.Read(channel);

            // Refresh the properties through the deserialization
             _dfsCalibration.DeSerialization( GetRange(0, DfsCalibration.Size));
        }
        public int SampleRate
        {
            get { return _dfsCalibration.SampleRate; }
            set { _dfsCalibration.SampleRate = value;}
        }
        
        public int Bandwidth
        {
            get { return _dfsCalibration.Bandwidth; }
            set { _dfsCalibration.Bandwidth = value; }
        }

        public string Mode
        {
            get { return _dfsCalibration.Mode.ToString(); }
            // The setter takes an enum member name such as "TypeOmni". Enum.Parse throws
            // ArgumentException for any other text.
            set { _dfsCalibration.Mode = (DfsInitProp.DfsType) Enum.Parse(typeof(DfsInitProp.DfsType), value); }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector ACoefficients
        {
            get { return _dfsCalibration.CoefficientsA; }
            set { _dfsCalibration.CoefficientsA = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BCoefficients
        {
            get { return _dfsCalibration.CoefficientsB; }
            set { _dfsCalibration.CoefficientsB = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector CCoefficients
        {
            get { return _dfsCalibration.CoefficientsC; }
            set { _dfsCalibration.CoefficientsC = value; }
        }

        [CustomDataSerializer(typeof(CurveSerializer))]
        public Curve MaximumStableGainOmni
        {
            get { return _dfsCalibration.MaximumStableGainOmni; }
            set { _dfsCalibration.MaximumStableGainOmni = value; }
        }

        [CustomDataSerializer(typeof(CurveSerializer))]
        public Curve MaximumStableGainDual
        {
            get { return _dfsCalibration.MaximumStableGainDual; }
            set { _dfsCalibration.MaximumStableGainDual = value; }
        }
        
        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BulkDelays
        {
            get { return _dfsCalibration.BulkDelays; }
            set { _dfsCalibration.BulkDelays = value; }
        }

        public double AScale
        {
            get { return _dfsCalibration.ScaleA; }
            set { _dfsCalibration.ScaleA = value; }
        }
        
        public double BScale
        {
            get { return _dfsCalibration.ScaleB; }
            set { _dfsCalibration.ScaleB = value; }
        }
        public double CScale
        {
            get { return _dfsCalibration.ScaleC; }
            set { _dfsCalibration.ScaleC = value; }
        }
        public double OutScale
        {
            get { return _dfsCalibration.ScaleOut; }
            set { _dfsCalibration.ScaleOut = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector FeedbackPathReferenceGainOmni
        {
            get { return _dfsCalibration.FeedbackPathReferenceGainOmni; }
            set { _dfsCalibration.FeedbackPathReferenceGainOmni = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector FeedbackPathReferenceGainDual
        {
            get { return _dfsCalibration.FeedbackPathReferenceGainDual; }
            set { _dfsCalibration.FeedbackPathReferenceGainDual = value; }
        }

        public double BetaMin
        {
            get { return _dfsCalibration.BetaMin; }
            set { _dfsCalibration.BetaMin = value; }
        }

        public int PumpCount
        {
            // Stored in the calibration object. DfsInitData.PumpToBlackboard raises it by one for
            // each string it accepts.
            get { return _dfsCalibration.PumpCount; }

            set { _dfsCalibration.PumpCount = value; }
        }

        [CustomDataSerializer(typeof(ListSerializer<byte>))]
        public List<byte> DfsInitDataBlock
        {
            // Each get serializes the calibration again into a new list. Each set deserializes the
            // given bytes into the existing calibration object.
            get { return _dfsCalibration.Serialization().ToList(); }

            set { _dfsCalibration.DeSerialization(value.ToArray()); }
        }

        public void Reset()
        {
            // Only the calibration object is replaced; the raw bytes change at the next SetRawData
            // or BeforeWrite.
            _dfsCalibration = new DfsCalibration();
        }
    }
}
