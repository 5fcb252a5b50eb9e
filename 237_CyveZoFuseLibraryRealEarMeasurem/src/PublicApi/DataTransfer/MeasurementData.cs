/*
 * Holds a raw and a smoothed measurement curve with curve type, filter length and status flags,
 * and checks itself through ISelfValidating. The copy constructor first runs the default
 * constructor and then takes the source's values. SubtractRaw replaces Raw with a point-by-point
 * difference against another instance's Raw curve. Validity combines the null-object flag with a
 * FilterLength range, and subclasses can widen the check by overriding AreWeValid.
 */
using System.Linq;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    public abstract class MeasurementData : ISelfValidating
    {
        #region Data

        private int _CurveTypeId;

        private int _FilterLength;

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Starts as Measurement.Null rather than null, and the Raw setter keeps it that way, so
        /// Raw never returns null.
        /// </summary>
        private Measurement _Raw = Measurement.Null;

        private Measurement _Smooth = Measurement.Null;

        #endregion

        protected MeasurementData()
        {
            _CurveTypeId = 0;
            _FilterLength = 1;

            IsNullObject = false;
        }

        /// <summary>
        /// A null target leaves the defaults in place: curve type 0, filter length 1, not a null
        /// object.
        /// </summary>
        protected MeasurementData(MeasurementData target) : this()
        {
            if (target != null)
            {
                IsNullObject = target.IsNullObject;
                _CurveTypeId = target._CurveTypeId;
                _FilterLength = target._FilterLength;
                Raw = new Measurement(target.Raw);
                Smooth = new Measurement(target.Smooth);
            }
        }
        #region UI Methods 

        /// <summary>
        /// Tests the flags: true only when every bit of status is also set in Status, so a status
        /// of 0 is always applicable.
        /// </summary>
        public virtual bool IsStatusApplicable(MeasurementStatus status)
        {
            return (Status & status) == status;
        }

        #endregion

        /// <summary>
        /// Reads the first 161 entries of both curves and stores ours minus target at each index,
        /// e.g. ours 50 and target 20 give 30.
        /// </summary>
        public void SubtractRaw(MeasurementData targetData)
        {
            _Validator.ValidateArgument(targetData);
            _Validator.ValidateArgument(targetData._Raw);
            _Validator.ValidateArgument(_Raw);

            int[] data = Enumerable.Repeat(-32767, 161).ToArray();

            for (int indexer = 0; indexer < data.Length; indexer++)
            {
                data[indexer] = SubtractIfDefined(targetData.Raw.GetMeasurements()[indexer], _Raw.GetMeasurements()[indexer]);
            }

            _Raw = new Measurement(data);
        }

        #region Data Manipulation

        #region Static privates  

        /// <summary>
        /// If either value is -32767, the result is -32767 instead of a difference, so that marker
        /// carries through SubtractRaw.
        /// </summary>
        private static int SubtractIfDefined(int target, int ours)
        {
            return
                (target != -32767) &&
                (ours != -32767) ?
                ours - target : -32767;
        }

        #endregion
        #endregion Data Manipulation

        #region ISelfValidating interface

        public int CurveTypeId
        {
            get { return _CurveTypeId; }
            set { _CurveTypeId = value; }
        }

        public int FilterLength
        {
            get { return _FilterLength; }
            set { _FilterLength = value; }
        }

        public Measurement Raw
        {
            get { return _Raw; }
            set { _Raw = value ?? Measurement.Null; }
        }

        public Measurement Smooth
        {
            get { return _Smooth; }
            set { _Smooth = value ?? Measurement.Null; }

        }

        public MeasurementStatus Status { get; set; }

        /// <summary>
        /// FilterLength must be between 1 and 23 inclusive, so the constructor default of 1 passes.
        /// </summary>
        protected virtual bool AreWeValid()
        {
            return (!IsNullObject && IsInRange(FilterLength, 1, 23));
        }

        protected static bool IsInRange(int target, int min, int max)
        {
            return (target >= min && target <= max);
        }

        #endregion

        #region Abstract Methods

        public abstract bool IsFinished();

        #endregion

        #region ISelfValidating Interface
        
        public virtual bool IsValid
        {
            get { return AreWeValid(); }
        }

        public bool IsNullObject { get; set; }

        #endregion ISelfValidating Interface
    }
}
