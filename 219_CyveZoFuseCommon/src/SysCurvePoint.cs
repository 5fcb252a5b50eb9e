/*
 * Holds one point of a curve: a frequency, an intensity, a masking intensity and two flags, with
 * NaN marking a value that is not set. Each public setter raises PropertyChanged with a cached
 * argument object, so bound listeners see every assignment. Equals and GreaterThan compare points
 * using helpers that treat two NaNs as equal. Clone builds a new point from the five stored
 * values.
 */
using System;
using System.ComponentModel;

namespace CyveZo.Fuse.Common
{
    public class SysCurvePoint : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Intensity and masking intensity start as NaN and both flags as false.
        /// </summary>
        public SysCurvePoint(double frequency)
            : this(frequency, double.NaN, false, false)
        {
        }

        public SysCurvePoint(double frequency, double intensity)
            : this(frequency, intensity, false, false)
        {
        }

        public SysCurvePoint(double frequency, double intensity, bool isMasked, bool isNoResponse)
            : this(frequency, intensity, isMasked, isNoResponse, double.NaN)
        {
        }

        /// <summary>
        /// Every constructor chains to the five-argument one, which overwrites these defaults.
        /// </summary>
        private double _Frequency = double.NaN;
        private double _Intensity = double.NaN;
        private double _MaskingIntensity = double.NaN;
        private bool _IsMasked;
        private bool _IsNoResponse;

        public SysCurvePoint(double frequency, double intensity, bool isMasked, bool isNoResponse, double maskingintensity)
        {
            _Frequency = frequency;
            _Intensity = intensity;
            _IsMasked = isMasked;
            _IsNoResponse = isNoResponse;
            _MaskingIntensity = maskingintensity;
        }

        /// <summary>
        /// The setter is private and the constructors write the field directly, so callers outside
        /// the class can never change the frequency.
        /// </summary>
        public double Frequency 
        {
            get { return _Frequency; }
            private set { 
                _Frequency = value; 
                OnPropertyChanged(_FrequencyEventArgs); 
            } 
        }

        public double Intensity 
        {
            get { return _Intensity; }
            // The event is raised on every assignment, even when the new value equals the old one.
            set { 
                _Intensity = value;
                OnPropertyChanged(_IntensityEventArgs);
            }
        }

        public double MaskingIntensity 
        {
            get { return _MaskingIntensity; }
            set
            {
                _MaskingIntensity = value;
                OnPropertyChanged(_MaskingIntensityEventArgs);
            }
        }

        public bool IsMasked 
        {
            get { return _IsMasked; }
            set
            {
                _IsMasked = value;
                OnPropertyChanged(_IsMaskedEventArgs);
            }
        }

        public bool IsNoResponse
        {
            get { return _IsNoResponse; }
            set
            {
                _IsNoResponse = value;
                OnPropertyChanged(_IsNoResponseEventArgs);
            }
        }

        /// <summary>
        /// One static instance per property is shared by all points; the names must match the
        /// property names for listeners that filter by name.
        /// </summary>
        static readonly PropertyChangedEventArgs _FrequencyEventArgs = new PropertyChangedEventArgs("Frequency");
        static readonly PropertyChangedEventArgs _IntensityEventArgs = new PropertyChangedEventArgs("Intensity");
        static readonly PropertyChangedEventArgs _MaskingIntensityEventArgs = new PropertyChangedEventArgs("MaskingIntensity");
        static readonly PropertyChangedEventArgs _IsMaskedEventArgs = new PropertyChangedEventArgs("IsMasked");
        static readonly PropertyChangedEventArgs _IsNoResponseEventArgs = new PropertyChangedEventArgs("IsNoResponse");

        #region " ICloneable Implementations "

        /// <summary>
        /// This is an overload, not an override of object.Equals. Two points that both have NaN
        /// intensity compare equal here, although NaN == NaN is false.
        /// </summary>
        public bool Equals(SysCurvePoint point)
        {
            if (point == null)
                return false;
            else
                return DoubleEquals(point.Frequency, _Frequency) && DoubleEquals(point.Intensity, _Intensity) && DoubleEquals(point.MaskingIntensity, _MaskingIntensity) && point.IsMasked == _IsMasked && point.IsNoResponse == _IsNoResponse;
        }

        /// <summary>
        /// Returns true only at the same frequency: (1000, 40) against (1000, 30) gives true, while
        /// (1000, 30) against (500, 10) gives false.
        /// </summary>
        public bool GreaterThan(SysCurvePoint point)
        {
            if (point == null)
                return false;
            else
                return DoubleEquals(_Frequency, point.Frequency) && DoubleGreaterThan(_Intensity, point.Intensity);
        }

        private bool DoubleEquals(double val1, double val2)
        {
            if (double.IsNaN(val1) && double.IsNaN(val2))
                return true;
            else
                return val1 == val2;
        }

        /// <summary>
        /// A NaN first value counts as greater than any number: NaN against 30 gives true, 30
        /// against NaN gives false, and NaN against NaN gives false.
        /// </summary>
        private bool DoubleGreaterThan(double val1, double val2)
        {
            if (double.IsNaN(val1) && double.IsNaN(val2))
                return false;
            else if (double.IsNaN(val1))
                return true;
            else if (double.IsNaN(val2))
                return false;
            else
                return val1 > val2;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public SysCurvePoint Clone()
        {
            // The copy starts with no PropertyChanged subscribers, and masking intensity goes last
            // to match the five-argument constructor.
            return new SysCurvePoint(_Frequency, _Intensity, _IsMasked, _IsNoResponse, _MaskingIntensity);
        }

        #endregion
    }
}
