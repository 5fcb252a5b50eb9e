/*
 * Builds a scaled marker geometry for a multi-binding that supplies a marker, a target width and
 * an amount to subtract from that width. The marker can come as path markup, as a key into the
 * application resources, or as a Geometry object. The result is a frozen, scaled copy, or null
 * when the inputs do not fit.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CyveZo.Fuse3.Theme.WPF.Converters
{
    public class MarkerScaleTransformGeometryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must pass exactly three values, with doubles at index 1 and 2; anything
            // else gives null instead of throwing.
            if (values?.Length != 3 || !(values[1] is double) || !(values[2] is double))
                return null;

            Geometry markerGeometry = null!;
            if (values[0] is string markerKeyOrData)
            {
                if (!string.IsNullOrEmpty(markerKeyOrData))
                {
                    try { markerGeometry = Geometry.Parse(markerKeyOrData); }
                    catch (FormatException) { markerGeometry = null; }
                    // If the markup fails to parse or yields an empty geometry, the string is
                    // tried as a resource key; a missing key or a non-Geometry resource leaves
                    // null.
                    if (markerGeometry?.IsEmpty() ?? true)
                        markerGeometry = Application.Current.Resources[markerKeyOrData] as Geometry;
                }
            }
            else
            {
                markerGeometry = values[0] as Geometry;
            }

            if (markerGeometry is not null)
            {
                double width = (double)values[1];
                // The larger side of the bounds is fitted to width minus the subtracted amount.
                // For example, width 20, amount 4 and bounds 8 by 16 give (20 - 4) / 16 = 1.0.
                double scale = (width - (double)values[2]) / Math.Max(markerGeometry.Bounds.Width, markerGeometry.Bounds.Height);
                // Setting Transform on a frozen or shared geometry would throw or change it for
                // every user, so only the copy is transformed.
                markerGeometry = markerGeometry.Clone(); // Enable manipulation of geometry theme
                markerGeometry.Transform = new ScaleTransform() { ScaleX = scale, ScaleY = scale };
                markerGeometry.Freeze(); // Reduce unnecessary OnPropertyChanged calls (no use of feature since geomtry containter is not supposed to change)
            }

            return markerGeometry;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work; a two-way binding throws here.
            throw new NotSupportedException();
        }
    }
}
