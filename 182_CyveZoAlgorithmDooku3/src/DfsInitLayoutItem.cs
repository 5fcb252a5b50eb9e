/*
 * Exposes a DfsCalibration as a fixed-size layout item whose byte range mirrors the calibration's
 * serialized form. Reads fill the range and then deserialize its first DfsCalibration.Size bytes
 * into the held calibration. Writes serialize the calibration back into the range first. The
 * public properties forward single fields to the calibration, and DfsInitDataBlock moves the whole
 * serialized block at once. An extension class fetches this item and its telecoil counterpart by
 * name from a layout item dictionary.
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
    public class DfsInitLayoutItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// The calibration every property reads and writes. SetDfsCalibration and Reset replace it,
        /// and deserialization fills it in place.
        /// </summary>
        private DfsCalibration _dfsCalibration = new DfsCalibration();

        /// <summary>
        /// The size is rounded up to an even byte count, e.g. a Size of 101 gives 102 bytes. The
        /// reads shown deserialize only the first Size bytes, so the extra byte is not loaded.
        /// </summary>
        private DfsInitLayoutItem() :
            base(
                typeof(DfsInitLayoutItem).Name,
                0,
                (DfsCalibration.Size % 2) == 1 ? DfsCalibration.Size + 1 : DfsCalibration.Size,
                true
            )
        {
        }

        public DfsCalibration GetDfsCalibration()
        {
            return _dfsCalibration.ShallowCopy();
        }

        /// <summary>
        /// Stores the given instance itself, so later changes made through either reference are
        /// seen by both.
        /// </summary>
        public void SetDfsCalibration(DfsCalibration dfsCalibration)
        {
            _dfsCalibration = dfsCalibration;
        }

        /// <summary>
        /// Loads the calibration from the range before the base handling runs.
        /// </summary>
        public override void AfterRead()
        {
            _dfsCalibration.DeSerialization(GetRange(0, DfsCalibration.Size));
            base.AfterRead();
        }

        /// <summary>
        /// Serializes the calibration into the range first, so the base write sees the current
        /// values.
        /// </summary>
        public override void BeforeWrite()
        {
            SetRawData();
            base.BeforeWrite();
        }

        public void SetRawData()
        {
            SetRange(0, _dfsCalibration.Serialization());
        }

        /// <summary>
        /// Deserializes straight after the base read, with the same result as AfterRead.
        /// </summary>
        public override void Read(Channel channel)
        {
            base.Read(channel);
            _dfsCalibration.DeSerialization(GetRange(0, DfsCalibration.Size));
        }

        public int SampleRate
        {
            get { return _dfsCalibration.SampleRate; }
            set { _dfsCalibration.SampleRate = value; }
        }

        public int Bandwidth
        {
            get { return _dfsCalibration.Bandwidth; }
            set { _dfsCalibration.Bandwidth = value; }
        }

        public string Mode
        {
            get { return _dfsCalibration.Mode.ToString(); }
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a DfsType member.
            set { _dfsCalibration.Mode = (DfsType) Enum.Parse(typeof(DfsType), value); }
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
        public Vector ACoefficientsMie
        {
            get { return _dfsCalibration.CoefficientsAMie; }
            set { _dfsCalibration.CoefficientsAMie = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BCoefficientsMie
        {
            get { return _dfsCalibration.CoefficientsBMie; }
            set { _dfsCalibration.CoefficientsBMie = value; }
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

        [CustomDataSerializer(typeof(CurveSerializer))]
        public Curve MaximumStableGainMie
        {
            get { return _dfsCalibration.MaximumStableGainMie; }
            set { _dfsCalibration.MaximumStableGainMie = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BulkDelays
        {
            get { return _dfsCalibration.BulkDelays; }
            set { _dfsCalibration.BulkDelays = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector BulkDelaysMie
        {
            get { return _dfsCalibration.BulkDelaysMie; }
            set { _dfsCalibration.BulkDelaysMie = value; }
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

        public double AScaleMie
        {
            get { return _dfsCalibration.ScaleAMie; }
            set { _dfsCalibration.ScaleAMie = value; }
        }

        public double BScaleMie
        {
            get { return _dfsCalibration.ScaleBMie; }
            set { _dfsCalibration.ScaleBMie = value; }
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

        public double BetaMinBte
        {
            get { return _dfsCalibration.BetaMinBte; }
            set { _dfsCalibration.BetaMinBte = value; }
        }

        public double BetaMinMie
        {
            get { return _dfsCalibration.BetaMinMie; }
            set { _dfsCalibration.BetaMinMie = value; }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector DirGainBte
        {
            get
            {
                // The layout is chosen from the matrix currently held. More than 8 rows uses the
                // New conversion and 8 or fewer the Old one, e.g. a 10x17 matrix goes through New.
                if (_dfsCalibration.DirGainBte.RowCount > 8)
                {
                    return DfsCalibration.AfgcConvertMatrixToVectorNew(_dfsCalibration.DirGainBte);
                }

                return DfsCalibration.AfgcConvertMatrixToVectorOld(_dfsCalibration.DirGainBte);
            }
            set
            {
                // The setter decides from the matrix held before assignment, not from the incoming
                // vector, so the held matrix must already have the row count of the data's layout.
                if (_dfsCalibration.DirGainBte.RowCount > 8)
                {
                    _dfsCalibration.DirGainBte = DfsCalibration.AfgcConvertVectorToMatrixNew(value);
                    return;
                }

                _dfsCalibration.DirGainBte = DfsCalibration.AfgcConvertVectorToMatrixOld(value);
            }
        }

        [CustomDataSerializer(typeof(VectorSerializer))]
        public Vector DirGainMie
        {
            // The getter and the setter both convert with the New method, so a value read here and
            // written back keeps its layout.
            get { return DfsCalibration.AfgcConvertMatrixToVectorNew(_dfsCalibration.DirGainMie); }
            set { _dfsCalibration.DirGainMie = DfsCalibration.AfgcConvertVectorToMatrixNew(value); }
        }

        public int DirGainScaleBte
        {
            get { return _dfsCalibration.DirGainScaleBte; }
            set { _dfsCalibration.DirGainScaleBte = value; }
        }

        public int DirGainScaleMie
        {
            get { return _dfsCalibration.DirGainScaleMie; }
            set { _dfsCalibration.DirGainScaleMie = value; }
        }

        /// <summary>
        /// PumpToBlackboard raises this by one on each accepted import.
        /// </summary>
        public int PumpCount
        {
            get { return _dfsCalibration.PumpCount; }
            set { _dfsCalibration.PumpCount = value; }
        }

        [CustomDataSerializer(typeof(ListSerializer<byte>))]
        public List<byte> DfsInitDataBlock
        {
            // Serializes on every get, so the list is a fresh snapshot; editing it changes nothing
            // until it is assigned back.
            get { return _dfsCalibration.Serialization().ToList(); }
            // Deserializes into the held instance in place rather than replacing it.
            set { _dfsCalibration.DeSerialization(value.ToArray()); }
        }

        /// <summary>
        /// FakeInit sets this to true whenever DirGainBte has a row count other than 8.
        /// </summary>
        public bool DnnDetectedPackAfgcDirGains
        {
            get { return _dfsCalibration.DnnDetectedPackAfgcDirGains; }
            set { _dfsCalibration.DnnDetectedPackAfgcDirGains = value; }
        }

        /// <summary>
        /// Replaces the calibration with a new default instance; an instance handed in earlier
        /// through SetDfsCalibration is not modified.
        /// </summary>
        public void Reset()
        {
            _dfsCalibration =
                new DfsCalibration();
        }
    }

    /// <summary>
    /// Fetches each item by the same string its constructor passes to the base class as the item
    /// name.
    /// </summary>
    public static class DfsInitLayoutItemExtension
    {
        public static DfsInitLayoutItem DfsLayoutItem(
            this ReadOnlyDictionary<string, LayoutItem> layoutItem)
        {
            // The indexer throws KeyNotFoundException if the entry is absent, and the cast throws
            // InvalidCastException if the entry has another type.
            return (DfsInitLayoutItem) layoutItem["DfsInitLayoutItem"];
        }

        public static TeleCoilDfsInitLayoutItem TeleCoilDfsInitLayoutItem(
            this ReadOnlyDictionary<string, LayoutItem> layoutItem)
        {
            return (TeleCoilDfsInitLayoutItem) layoutItem["TeleCoilDfsInitLayoutItem"];
        }
    }
}
