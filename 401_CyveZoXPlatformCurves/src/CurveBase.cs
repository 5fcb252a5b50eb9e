using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// The points of a curve and the arithmetic over them shared by domain and audiogram curves.
    /// </summary>
    public abstract class CurveBase : ICurve
    {
        private ObservableCollection<IPoint> _CurvePoints = new ObservableCollection<IPoint>();

        public virtual ObservableCollection<IPoint> CurvePoints
        {
            get { return _CurvePoints; }
            set { _CurvePoints = value ?? new ObservableCollection<IPoint>(); }
        }

        /// <summary>
        /// The frequencies of the points that hold a value, in their order.
        /// </summary>
        public List<short> AssignedFrequencies
        {
            get { return CurvePoints.Where(p => !double.IsNaN(p.Intensity)).Select(p => p.Frequency).ToList(); }
        }

        /// <summary>
        /// The frequencies of all points, in their order.
        /// </summary>
        public List<short> AllFrequencies
        {
            get { return CurvePoints.Select(p => p.Frequency).ToList(); }
        }

        public double this[short frequency]
        {
            get
            {
                var point = CurvePoints.FirstOrDefault(p => p.Frequency == frequency);
                return point != null ? point.Intensity : double.NaN;
            }
            set
            {
                var point = CurvePoints.FirstOrDefault(p => p.Frequency == frequency);
                if (point != null)
                {
                    point.Intensity = value;
                }
                else
                {
                    CurvePoints.Add(CreatePoint(frequency, value));
                }
            }
        }

        public void Add(ICurve curve)
        {
            Combine(curve, 1);
        }

        public void Subtract(ICurve curve)
        {
            Combine(curve, -1);
        }

        /// <summary>
        /// Whether any point holds a value.
        /// </summary>
        public bool HasData()
        {
            return CurvePoints.Any(p => !double.IsNaN(p.Intensity));
        }

        /// <summary>
        /// The values of the points, in their order.
        /// </summary>
        public double[] GetIntensities()
        {
            return CurvePoints.Select(p => p.Intensity).ToArray();
        }

        public short[] GetFrequencies()
        {
            return CurvePoints.Select(p => p.Frequency).ToArray();
        }

        public int[] GetIntensitiesAsIntegers()
        {
            return CurvePoints.Select(p => (int)Math.Round(p.Intensity)).ToArray();
        }

        /// <summary>
        /// Takes the other curve's values at the frequencies both curves hold.
        /// </summary>
        public void CopyValues(ICurve curve)
        {
            if (curve == null)
            {
                return;
            }

            foreach (var point in CurvePoints)
            {
                var other = curve.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);
                if (other != null)
                {
                    point.Intensity = other.Intensity;
                }
            }
        }

        /// <summary>
        /// Raises the values below <paramref name="limit"/> to it.
        /// </summary>
        public void ApplyMinLimit(double limit)
        {
            foreach (var point in CurvePoints.Where(p => p.Intensity < limit))
            {
                point.Intensity = limit;
            }
        }

        /// <summary>
        /// Lowers the values above <paramref name="limit"/> to it.
        /// </summary>
        public void ApplyMaxLimit(double limit)
        {
            foreach (var point in CurvePoints.Where(p => p.Intensity > limit))
            {
                point.Intensity = limit;
            }
        }

        /// <summary>
        /// Lowers each value above the other curve's value at the same frequency to it.
        /// </summary>
        public void ApplyMaxLimit(ICurve limit)
        {
            if (limit == null)
            {
                return;
            }

            foreach (var point in CurvePoints)
            {
                var other = limit.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);
                if (other != null && point.Intensity > other.Intensity)
                {
                    point.Intensity = other.Intensity;
                }
            }
        }

        /// <summary>
        /// Multiplies each value by <paramref name="factor"/>.
        /// </summary>
        public void Multiply(double factor)
        {
            foreach (var point in CurvePoints)
            {
                point.Intensity *= factor;
            }
        }

        /// <summary>
        /// The values as the instrument stores them: one byte each, rounded, with 255 for a point holding no value.
        /// </summary>
        public byte[] GetBytesForStorage()
        {
            return CurvePoints.Select(p => double.IsNaN(p.Intensity) ? byte.MaxValue : (byte)Math.Round(p.Intensity, 0, MidpointRounding.AwayFromZero)).ToArray();
        }

        public void ConvertToIntegers()
        {
            foreach (var point in CurvePoints)
            {
                point.Intensity = Math.Round(point.Intensity, 0, MidpointRounding.AwayFromZero);
            }
        }

        public object Clone()
        {
            var copy = (CurveBase)MemberwiseClone();
            copy._CurvePoints = new ObservableCollection<IPoint>();
            foreach (var point in CurvePoints)
            {
                var pointCopy = CreatePoint(point.Frequency, point.Intensity);
                if (point is AudiogramPoint source && pointCopy is AudiogramPoint target)
                {
                    target.IsNoResponse = source.IsNoResponse;
                    target.IsMasked = source.IsMasked;
                    target.MaskingIntensity = source.MaskingIntensity;
                }

                copy._CurvePoints.Add(pointCopy);
            }

            return copy;
        }

        /// <summary>
        /// Orders the points by frequency and fills the points holding no value by linear interpolation
        /// between their nearest neighbours that hold one.
        /// </summary>
        public void Prepare()
        {
            var points = CurvePoints.OrderBy(p => p.Frequency).ToList();
            CurvePoints = new ObservableCollection<IPoint>(points);

            for (int i = 0; i < points.Count; i++)
            {
                if (!double.IsNaN(points[i].Intensity))
                {
                    continue;
                }

                var below = points.Take(i).LastOrDefault(p => !double.IsNaN(p.Intensity));
                var above = points.Skip(i + 1).FirstOrDefault(p => !double.IsNaN(p.Intensity));
                if (below != null && above != null)
                {
                    points[i].Intensity = below.Intensity + (above.Intensity - below.Intensity) *
                        (points[i].Frequency - below.Frequency) / (above.Frequency - below.Frequency);
                }
            }
        }

        protected abstract IPoint CreatePoint(short frequency, double intensity);

        protected void SetPoints(System.Collections.IEnumerable frequencies, double value)
        {
            if (frequencies == null)
            {
                return;
            }

            foreach (var frequency in frequencies)
            {
                CurvePoints.Add(CreatePoint(Convert.ToInt16(frequency), value));
            }
        }

        private void Combine(ICurve curve, int sign)
        {
            if (curve == null)
            {
                return;
            }

            foreach (var point in CurvePoints)
            {
                var other = curve.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);
                if (other != null)
                {
                    point.Intensity += sign * other.Intensity;
                }
            }
        }
    }
}
