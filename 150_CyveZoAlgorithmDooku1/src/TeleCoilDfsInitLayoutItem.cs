/*
 * Mirrors DfsInitLayoutItem for the telecoil calibration. A TelecoilCalibration object holds the
 * working values, and the device bytes are deserialized into it after Read or AfterRead.
 * BeforeWrite or SetRawData serializes it back from offset 0. The item is TelecoilCalibration.Size
 * bytes, rounded up to an even count. Only the A and B coefficients, the omni stable-gain curve,
 * bulk delays, B scale and the basic settings are exposed.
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
    public class TeleCoilDfsInitLayoutItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// Every property reads and writes this object; the raw bytes follow only after SetRawData.
        /// </summary>
        private TelecoilCalibration _telecoilCalibration = new TelecoilCalibration(); // Storing the calibration
                                                                                      // data for easy access.
        
        private TeleCoilDfsInitLayoutItem() : base(nameof(TeleCoilDfsInitLayoutItem), 0, (TelecoilCalibration.Size % 2 == 1) ? TelecoilCalibration.Size + 1 : TelecoilCalibration.Size, true)
        {
        }
        
        public override void BeforeWrite()
        {
            // Serializes first, so the written bytes match the current property values.
            SetRawData();
            base.BeforeWrite();
        }

        /// <summary>
        /// Deserializes only Size bytes, which skips the pad byte when Size is odd, and does so
        /// before the base AfterRead.
        /// </summary>
        public override void AfterRead()
        {
            // De-serialize the calibration from the  byte array.             
            _telecoilCalibration.DeSerialization( GetRange(0, TelecoilCalibration.Size));
            base.AfterRead();
        }

        public TelecoilCalibration GetTelecoilCalibration()
        {
            // Returns a shallow copy, so reference-type members are still shared with this item.
            return _telecoilCalibration.ShallowCopy();
        }

        public void SetTelecoilCalibration(TelecoilCalibration dfsCalibration)
        {
            // DfsInitData.WriteTeleCoilData fills the item this way. RawData keeps its old bytes
            // until SetRawData or BeforeWrite runs.
            _telecoilCalibration = dfsCalibration;
        }

        public void SetRawData()
        {
            // DfsInitData's BLE telecoil save calls this before sending RawData.
            SetRange(0, _telecoilCalibration.Serialization());
        }

        public override void Read(Channel channel)
        {
            // Refreshes the calibration after the base read fills the bytes.
            base.Read(channel);

            // Refresh the properties through the deserialization
            _telecoilCalibration.DeSerialization( GetRange(0, TelecoilCalibration.Size));
        }
        
        public int SampleRate
        {
            get { return _telecoilCalibration.SampleRate; }
            set { _telecoilCalibration.SampleRate = value;}
        }
        
        public int Bandwidth
        {
            get { return _telecoilCalibration.Bandwidth; }
            set { _telecoilCalibration.Bandwidth = value; }
        }

        public string Mode
        {
            get { return _telecoilCalibration.Mode.ToString(); }
            // Takes a DfsType member name; Enum.Parse throws ArgumentException for anything else.
            set { _telecoilCalibration.Mode = (DfsInitProp.DfsType) Enum.Parse(typeof(DfsInitProp.DfsType), value); }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector ACoefficients
        {
            get { return _telecoilCalibration.CoefficientsA; }
            set { _telecoilCalibration.CoefficientsA = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BCoefficients
        {
            get { return _telecoilCalibration.CoefficientsB; }
            set { _telecoilCalibration.CoefficientsB = value; }
        }
        
        [CustomDataSerializer(typeof(CurveSerializer))]
        public Curve MaximumStableGainOmni
        {
            get { return _telecoilCalibration.MaximumStableGainOmni; }
            set { _telecoilCalibration.MaximumStableGainOmni = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BulkDelays
        {
            get { return _telecoilCalibration.BulkDelays; }
            set { _telecoilCalibration.BulkDelays = value; }
        }

        public double BScale
        {
            get { return _telecoilCalibration.ScaleB; }
            set { _telecoilCalibration.ScaleB = value; }
        }
        
        [CustomDataSerializer(typeof(ListSerializer<byte>))]
        public List<byte> DfsInitDataBlock
        {
            // Get serializes the calibration again each time, and set deserializes into the
            // existing calibration.
            get { return _telecoilCalibration.Serialization().ToList(); }

            set { _telecoilCalibration.DeSerialization(value.ToArray()); }
        }
        
        public void Reset()
        {
            // Only the object is replaced; the bytes update at the next SetRawData or BeforeWrite.
            _telecoilCalibration = new TelecoilCalibration();
        }
    }
}
