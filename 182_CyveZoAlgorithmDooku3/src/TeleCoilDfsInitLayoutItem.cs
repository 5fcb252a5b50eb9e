/*
 * Exposes a TelecoilCalibration as a fixed-size layout item, following the same pattern as
 * DfsInitLayoutItem with a smaller set of fields. After reads, the byte range is deserialized into
 * the held calibration, and before writes it is refreshed from that calibration. The properties
 * forward single fields, and DfsInitDataBlock moves the whole serialized block. WriteTeleCoilData
 * fills the item from properties, and the telecoil save commands send it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

using CyveZo.Algorithm.Dooku2;

namespace CyveZo.Algorithm.Dooku3
{
    public class TeleCoilDfsInitLayoutItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// The calibration every property forwards to. SetTelecoilCalibration and Reset replace it,
        /// and deserialization fills it in place.
        /// </summary>
        private TelecoilCalibration _telecoilCalibration = new TelecoilCalibration();

        /// <summary>
        /// Rounded up to an even byte count, e.g. a Size of 7 gives 8 bytes; reads deserialize only
        /// the first Size bytes.
        /// </summary>
        private TeleCoilDfsInitLayoutItem() :
            base(
                typeof(TeleCoilDfsInitLayoutItem).Name,
                0,
                TelecoilCalibration.Size % 2 == 1 ? TelecoilCalibration.Size + 1 : TelecoilCalibration.Size,
                true
            )
        {
        }

        /// <summary>
        /// Serializes first so the base write sends current values. The BLE save calls SetRawData
        /// itself because it sends RawData directly.
        /// </summary>
        public override void BeforeWrite()
        {
            SetRawData();
            base.BeforeWrite();
        }


        public override void AfterRead()
        {
            _telecoilCalibration.DeSerialization(GetRange(0, TelecoilCalibration.Size));
            base.AfterRead();
        }

        public TelecoilCalibration GetTelecoilCalibration()
        {
            return _telecoilCalibration.ShallowCopy();
        }

        /// <summary>
        /// Keeps the given instance itself, so changes made through either reference are shared.
        /// </summary>
        public void SetTelecoilCalibration(TelecoilCalibration dfsCalibration)
        {
            _telecoilCalibration = dfsCalibration;
        }

        public void SetRawData()
        {
            SetRange(0, _telecoilCalibration.Serialization());
        }

        /// <summary>
        /// Deserializes right after the base read, with the same result as AfterRead.
        /// </summary>
        public override void Read(Channel channel)
        {
            base.Read(channel);
            _telecoilCalibration.DeSerialization(GetRange(0, TelecoilCalibration.Size));
        }

        public int SampleRate
        {
            get { return _telecoilCalibration.SampleRate; }
            set { _telecoilCalibration.SampleRate = value; }
        }

        public int Bandwidth
        {
            get { return _telecoilCalibration.Bandwidth; }
            set { _telecoilCalibration.Bandwidth = value; }
        }

        public string Mode
        {
            get { return _telecoilCalibration.Mode.ToString(); }
            // Throws ArgumentException for a name that is not a DfsType member; this item uses the
            // same enum as the DFS item.
            set { _telecoilCalibration.Mode = (DfsType) Enum.Parse(typeof(DfsType), value); }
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

        public double AScale
        {
            get { return _telecoilCalibration.ScaleA; }
            set { _telecoilCalibration.ScaleA = value; }
        }

        public double BScale
        {
            get { return _telecoilCalibration.ScaleB; }
            set { _telecoilCalibration.ScaleB = value; }
        }

        public double OutScale
        {
            get { return _telecoilCalibration.ScaleOut; }
            set { _telecoilCalibration.ScaleOut = value; }
        }

        [CustomDataSerializer(typeof(ListSerializer<byte>))]
        public List<byte> DfsInitDataBlock
        {
            // Serialized fresh on each get; assigning deserializes into the held instance in
            // place.
            get { return _telecoilCalibration.Serialization().ToList(); }
            set { _telecoilCalibration.DeSerialization(value.ToArray()); }
        }

        /// <summary>
        /// Replaces the calibration with a default one; an instance passed earlier to
        /// SetTelecoilCalibration is left as it was.
        /// </summary>
        public void Reset()
        {
            _telecoilCalibration =
                new TelecoilCalibration();
        }
    }
}
