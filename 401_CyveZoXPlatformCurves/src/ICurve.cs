using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// Values over frequency.
    /// </summary>
    public interface ICurve : ICloneable
    {
        ObservableCollection<IPoint> CurvePoints { get; set; }

        /// <summary>
        /// The frequencies of the points that hold a value, in their order.
        /// </summary>
        List<short> AssignedFrequencies { get; }

        List<short> AllFrequencies { get; }

        /// <summary>
        /// The value at a frequency: NaN where the curve has no point there; setting adds the point.
        /// </summary>
        double this[short frequency] { get; set; }

        /// <summary>
        /// Adds the other curve's values at the frequencies both curves hold.
        /// </summary>
        void Add(ICurve curve);

        /// <summary>
        /// Subtracts the other curve's values at the frequencies both curves hold.
        /// </summary>
        void Subtract(ICurve curve);

        void ConvertToIntegers();

        bool HasData();

        double[] GetIntensities();

        void CopyValues(ICurve curve);

        void ApplyMinLimit(double limit);

        void ApplyMaxLimit(double limit);

        void ApplyMaxLimit(ICurve limit);

        /// <summary>
        /// Orders the points by frequency and fills the points holding no value by linear interpolation.
        /// </summary>
        void Prepare();
    }
}
