using System;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Wrap Measured and Estimated 
    /// </summary>
    public class RealEarMeasurementData : IRealEarMeasurementData, IDisposable
    {
        private SysCurve _CurveMeasured;
        private SysCurve _CurveEstimated;
        private Acoustic_Transform_Procedures _Transducer;
        private bool _UsingMeasured;
        private bool _IsModified;
        private RemDataType _DataType = RemDataType.Undefined;
        private DateTime _CreationDate = DateTime.MinValue;

        public RealEarMeasurementData()
        {
            Initialize(EarSide.NO_EARS, FittingRuleConstants.ExtendedTargetFrequencies, RemDataType.Undefined, Acoustic_Transform_Procedures.DEFAULT);
        }
        public RealEarMeasurementData(EarSide side)
        {
            Initialize(side, FittingRuleConstants.ExtendedTargetFrequencies, RemDataType.Undefined, Acoustic_Transform_Procedures.DEFAULT);
        }
        public RealEarMeasurementData(EarSide side, RemDataType dataType)
        {
            Initialize(side, FittingRuleConstants.ExtendedTargetFrequencies, dataType, Acoustic_Transform_Procedures.DEFAULT);
        }
        public RealEarMeasurementData(EarSide side, double[] frequencies)
        {
            Initialize(side, frequencies, RemDataType.Undefined, Acoustic_Transform_Procedures.DEFAULT);
        }
        public RealEarMeasurementData(EarSide side, double[] frequencies, RemDataType dataType)
        {
            Initialize(side, frequencies, dataType, Acoustic_Transform_Procedures.DEFAULT);
        }
        public RealEarMeasurementData(EarSide side, double[] frequencies, RemDataType dataType, Acoustic_Transform_Procedures transducer)
        {
            Initialize(side, frequencies, dataType, transducer);
        }

        public EarSide EarSide { get; set; }

        /// <summary>
        /// On any public property being set, this flag will mark the data as modified. The event DataUpdated
        /// is raised from the setter because it retains the private value. All other options will hew to the public
        /// setter and affect the value before raising the DataUpdated event.
        /// </summary>
        public bool IsModified { get { return _IsModified; } private set { _IsModified = value; OnDataUpdated(); } }
        public DateTime CreationDate { get { return _CreationDate; } set { _CreationDate = value; IsModified = true; } }
        public bool UsingMeasured { get { return _UsingMeasured; } set { _UsingMeasured = value; IsModified = true; } }
        public Acoustic_Transform_Procedures Transducer { get { return _Transducer; } set { _Transducer = value; IsModified = true; } }
        public event EventHandler DataUpdated;
        public RemDataType DataType
        {
            get
            {
                return _DataType;
            }

            set
            {
                _DataType = value;

                if (value != RemDataType.Undefined)
                {
                    // Any defined type other than REUG maps the curves to the RECD curve type.
                    if (_CurveMeasured != null)
                        _CurveMeasured.Type = (value == RemDataType.REUG) ? CurveTypes.REUG : CurveTypes.RECD;

                    if (_CurveEstimated != null)
                        _CurveEstimated.Type = (value == RemDataType.REUG) ? CurveTypes.REUG : CurveTypes.RECD;
                }
            }
        }
        public SysCurve Estimated
        {
            get { return _CurveEstimated; }
            set
            {
                // Null clears the existing curve instead of replacing it, so references already
                // handed out keep seeing this data.
                if (value == null) _CurveEstimated.Pairs.Clear();
                else _CurveEstimated.CopyPairs(value);
                IsModified = true;
            }
        }
        public SysCurve Measured
        {
            get { return _CurveMeasured; }
            set
            {
                if (value == null) _CurveMeasured.Pairs.Clear();
                else _CurveMeasured.CopyPairs(value);
                IsModified = true;
            }
        }

        /// <summary>
        /// Copies one instance of RealEarMeasurementData to this instance including the measured values, procedures and instantiation date. The
        /// instantiation date is used to time stamp the data only. The private fields are used for date, procedure and measured flag,
        /// so only copying the measured curve causes IsModified to be set.
        /// </summary>
        /// <param name="data"></param>
        public void CopyFrom(RealEarMeasurementData data)
        {
            // The backing fields are written directly so only the Measured assignment marks the
            // data modified and raises DataUpdated once. The estimated curve and the data type are
            // not copied.
            _CreationDate = data.CreationDate;
            _Transducer = data.Transducer;
            _UsingMeasured = data.UsingMeasured;
            Measured = data.Measured;
        }

        public void Dispose()
        {
            // Clearing the handlers and curves makes later access to Measured or Estimated return
            // null, and their setters then throw.
            DataUpdated = null;
            _CurveMeasured = null;
            _CurveEstimated = null;
        }

        /// <summary>
        /// Initializes the instance of data.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="frequencies"></param>
        /// <param name="dataType"></param>
        /// <param name="transducer"></param>
        private void Initialize(EarSide side, double[] frequencies, RemDataType dataType, Acoustic_Transform_Procedures transducer)
        {
            // This goes through the public setter, so IsModified becomes true and DataUpdated
            // fires during construction, before any handler can be attached.
            CreationDate = DateTime.MinValue;
            EarSide = side;
            _CurveMeasured = null;
            _CurveEstimated = null;
            _CurveMeasured = new SysCurve(frequencies, CurveTypes.Undefined);
            _CurveEstimated = new SysCurve(frequencies, CurveTypes.Undefined);
            _DataType = dataType;
            if (dataType != RemDataType.Undefined)
            {
                _CurveMeasured.Type = (dataType == RemDataType.REUG) ? CurveTypes.REUG : CurveTypes.RECD;
                _CurveEstimated.Type = (dataType == RemDataType.REUG) ? CurveTypes.REUG : CurveTypes.RECD;
            }
            _Transducer = transducer;
        }

        /// <summary>
        /// Raises the DataUpdated event to notify listeners that data is ready to be updated.
        /// </summary>
        protected void OnDataUpdated()
        {
            // The handler is checked and invoked through the field, so a handler removed on
            // another thread between the two reads can still cause a NullReferenceException.
            if (DataUpdated != null)
                DataUpdated(this, new EventArgs());
        }
    }
}
