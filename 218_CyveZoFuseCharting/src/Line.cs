/*
 * Draws one straight line between (X1, Y1) and (X2, Y2). Each coordinate is a dependency property
 * that accepts only finite values, and changing one triggers measure and render.
 * CacheDefiningGeometry passes both endpoints through RemapPoint, wraps them in a frozen
 * LineGeometry and caches it in _LineGeometry, which DefiningGeometry returns.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;

namespace CyveZo.Fuse.Charting
{
	/// <summary>
	/// Draws a line between two points.
	/// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class Line : Shape
	{
		#region Overrides
        
        /// <summary>
        /// Null until CacheDefiningGeometry first runs. After that it always holds a LineGeometry,
        /// never Geometry.Empty.
        /// </summary>
        private Geometry _LineGeometry;
        protected override Geometry DefiningGeometry
        {
            get
            {
                return _LineGeometry;
            }
        }

		#endregion

		#region Constructor

        public Line()
        {
        }

        #endregion Constructor

        #region X1 (Dependency Property)

        /// <summary>
        /// Defaults to 0. The validate callback makes SetValue refuse NaN or infinity, so the
        /// geometry code never has to handle them.
        /// </summary>
        public static readonly DependencyProperty X1Property =
                DependencyProperty.Register("X1",
                                             typeof(double),
                                             typeof(Line),
                                             new FrameworkPropertyMetadata((double)0.0d,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender),
                                             new ValidateValueCallback(IsDoubleFinite));


        /// <summary>
        /// LengthConverter lets markup give the value as a string, including unit suffixes such as
        /// in, cm or pt, which it converts to device-independent pixels.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double X1
        {
            get
            {
                return (double)GetValue(X1Property);
            }
            set
            {
                SetValue(X1Property, value);
            }
        }
        #endregion X1 (Dependency Property)


        /// <summary>
        /// Returns true only for a value that is neither infinite nor NaN. For example, 12.5 passes
        /// and Double.PositiveInfinity fails.
        /// </summary>
        private static bool IsDoubleFinite(object obj)
        {
            double value = (double)obj;
            return !Double.IsInfinity(value) && !value.IsNaN();
        }


        #region Y1 Property

        /// <summary>
        /// Validated the same way as X1, with a default of 0.
        /// </summary>
        public static readonly DependencyProperty Y1Property =
                DependencyProperty.Register("Y1",
                                             typeof(double),
                                             typeof(Line),
                                             new FrameworkPropertyMetadata((double)0.0d,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender),
                                                 new ValidateValueCallback(IsDoubleFinite));


        [TypeConverter(typeof(LengthConverter))]
        public double Y1
        {
            get
            {
                return (double)GetValue(Y1Property);
            }
            set
            {
                SetValue(Y1Property, value);
            }
        }

        #endregion Y1 Property

        #region X2 Property

        /// <summary>
        /// Validated the same way as X1, with a default of 0. With every coordinate left at the
        /// default, both ends are equal.
        /// </summary>
        public static readonly DependencyProperty X2Property =
                DependencyProperty.Register("X2",
                                             typeof(double),
                                             typeof(Line),
                                             new FrameworkPropertyMetadata((double)0.0d,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender),
                                                 new ValidateValueCallback(IsDoubleFinite));

        [TypeConverter(typeof(LengthConverter))]
        public double X2
        {
            get
            {
                return (double)GetValue(X2Property);
            }
            set
            {
                SetValue(X2Property, value);
            }
        }

        #endregion X2 Property

        #region Y2 Property

        /// <summary>
        /// Validated the same way as X1, with a default of 0.
        /// </summary>
        public static readonly DependencyProperty Y2Property =
                DependencyProperty.Register("Y2",
                                             typeof(double),
                                             typeof(Line),
                                             new FrameworkPropertyMetadata((double)0.0d,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender),
                                                 new ValidateValueCallback(IsDoubleFinite));

        [TypeConverter(typeof(LengthConverter))]
        public double Y2
        {
            get
            {
                return (double)GetValue(Y2Property);
            }
            set
            {
                SetValue(Y2Property, value);
            }
        }

        #endregion Y2 Property

        #region Shape Geometry Building Methods

        /// <summary>
        /// This method has no NaN check, because validation already keeps NaN out of all four
        /// coordinates. A zero-length line, such as the all-zero default, still gives a
        /// LineGeometry rather than empty geometry.
        /// </summary>
        protected override void CacheDefiningGeometry()
        {            
            Point startPoint = RemapPoint(X1, Y1);
            Point endPoint = RemapPoint(X2, Y2);
            
            // Create a LineGeometry for geometry information.
            LineGeometry lineGeometry = new LineGeometry(startPoint, endPoint);
            // Freeze the geometry for performance benefits
            lineGeometry.Freeze();

            _LineGeometry = lineGeometry;
        }

        #endregion
    }
}
