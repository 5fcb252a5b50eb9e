/*
 * Holds two mutable per-frequency records. TargetPoint carries the stimulus, response and gains of
 * one target-curve frequency. MeasurementPoint carries one measured frequency's input, output,
 * three percentiles, insertion gain and point status. Both are serializable reference types whose
 * properties only read and write a private backing field, with no checks or conversions.
 */
using System;

namespace Privevex.IMC2.DataDefinitions
{
    /// <summary>
    /// Binary serialization of a [Serializable] class stores its private field names, so renaming
    /// _Freq or its sibling fields stops data written under the old names from loading.
    /// </summary>
    [Serializable]
    public class TargetPoint
    {
        private int               _Freq;
        private Decimal           _Stimulus;
        private Decimal           _Response;
        private Decimal           _AidedGain;
        private Decimal           _InsertionGain;

        /// <summary>
        /// Frequency is an int while every level and gain is Decimal, so a fractional frequency
        /// cannot be stored.
        /// </summary>
        public int    Frequency     { get { return _Freq;           } set { _Freq = value;           } }
        public Decimal Stimulus      { get { return _Stimulus;       } set { _Stimulus = value;       } }
        public Decimal Response      { get { return _Response;       } set { _Response = value;       } }
        public Decimal AidedGain     { get { return _AidedGain;      } set { _AidedGain = value;      } }
        public Decimal InsertionGain { get { return _InsertionGain;  } set { _InsertionGain = value;  } }
    }

    /// <summary>
    /// A new MeasurementPoint has every Decimal at zero and Status at TPointStatus.Unknown, since
    /// Unknown is that enum's zero member.
    /// </summary>
    [Serializable]
    public class MeasurementPoint
    {
        private int               _Frequency;
        private Decimal           _Input;
        private Decimal           _Output;
        private Decimal           _Percentile1;
        private Decimal           _Percentile2;
        private Decimal           _Percentile3;
        private Decimal           _InsertionGain;
        private TPointStatus      _Status;

        public int    Frequency      { get { return _Frequency;       } set { _Frequency = value;        } }
        public Decimal Input          { get { return _Input;           } set { _Input = value;            } }
        public Decimal Output         { get { return _Output;          } set { _Output = value;           } }
        public Decimal Percentile1    { get { return _Percentile1;     } set { _Percentile1 = value;     } }
        public Decimal Percentile2    { get { return _Percentile2;     } set { _Percentile2 = value;     } }
        public Decimal Percentile3    { get { return _Percentile3;     } set { _Percentile3 = value;     } }
        public Decimal InsertionGain  { get { return _InsertionGain;   } set { _InsertionGain = value;   } }
        public TPointStatus Status     { get { return _Status;          } set { _Status = value;          } }
    }
}
