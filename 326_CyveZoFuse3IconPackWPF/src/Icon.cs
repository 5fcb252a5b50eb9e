/*
 * A WPF control that turns an IconTypes value into something a template can draw. Setting IconType
 * runs a callback that first asks IconPackWPFExtentions for a single geometry and falls back to a
 * geometry collection. It publishes the result through the read-only ActiveGeometry and
 * IsComplexGeometry properties. Fill, Stroke, StrokeThickness and Stretch are plain styling
 * properties with no callbacks, and the static constructor makes WPF look up a default style keyed
 * to this type.
 */
using CyveZo.Fuse3.IconPack.WPF;
using System.Data.Common;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace CyveZo.Fuse3.IconPack.WPF
{
    public class Icon : Control
    {
        /// <summary>
        /// Defaults to IconTypes.Empty, and a binding on IconType is two-way unless the binding
        /// says otherwise.
        /// </summary>
        public static readonly DependencyProperty IconTypeProperty = DependencyProperty.Register(nameof(IconType), typeof(IconTypes), typeof(Icon),
        new FrameworkPropertyMetadata(IconTypes.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnIconTypeChanged)));

        public IconTypes IconType
        {
            get => (IconTypes)GetValue(IconTypeProperty);
            set => SetValue(IconTypeProperty, value);
        }
        /// <summary>
        /// Runs only when IconType actually changes, so an icon left at the default Empty never
        /// performs a lookup and ActiveGeometry stays null.
        /// </summary>
        private static void OnIconTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = (Icon)d;

            // The single-geometry lookup runs first, so an icon type that both lookups know
            // resolves to a plain Geometry.
            var geometry = IconPackWPFExtentions.GetGeometryBasedOnIconTypes(icon.IconType);

            // If both lookups return null, ActiveGeometry and IsComplexGeometry keep whatever
            // values they held for the previous icon type.
            if (geometry == null)
            {
                var geometryCollection = IconPackWPFExtentions.GetGeometryCollectionBasedOnIconTypes(icon.IconType);

                if (geometryCollection != null)
                {
                    icon.ActiveGeometry = geometryCollection;
                    // Set together with ActiveGeometry so consumers know the object holds a
                    // GeometryCollection rather than one Geometry.
                    icon.IsComplexGeometry = true;
                }
            }
            else
            {
                icon.ActiveGeometry = geometry;
                // Reset to false here, because an earlier icon type may have set it to true.
                icon.IsComplexGeometry = false;
            }
        }

        /// <summary>
        /// The brush defaults to null, so nothing is painted until a style or the user sets it.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(Icon), new PropertyMetadata(null));

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        /// <summary>
        /// With the default Stretch.None, the geometry is drawn at its own coordinates and size.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(nameof(Stretch), typeof(Stretch), typeof(Icon), new PropertyMetadata(Stretch.None));

        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        /// <summary>
        /// The thickness defaults to 0, so no outline shows until it is raised, even if Stroke is
        /// set.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(Icon), new PropertyMetadata(0d));

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(Icon), new PropertyMetadata(null));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>
        /// The key is protected, so only Icon and its subclasses can write the value, while the
        /// public ActiveGeometryProperty below still allows reading and binding.
        /// </summary>
        protected static readonly DependencyPropertyKey ActiveGeometryPropertyKey = DependencyProperty.RegisterReadOnly(nameof(ActiveGeometry),
          typeof(object), typeof(Icon), new PropertyMetadata(null));

        public static readonly DependencyProperty ActiveGeometryProperty = ActiveGeometryPropertyKey.DependencyProperty;

        /// <summary>
        /// Typed as object because the callback stores either a Geometry or a GeometryCollection
        /// here.
        /// </summary>
        public object ActiveGeometry
        {
            get => GetValue(ActiveGeometryProperty);
            protected set => SetValue(ActiveGeometryPropertyKey, value);
        }

        /// <summary>
        /// Defaults to false, which matches the state where ActiveGeometry is null or holds a
        /// single Geometry.
        /// </summary>
        protected static readonly DependencyPropertyKey IsComplexGeometryPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IsComplexGeometry),
          typeof(bool), typeof(Icon), new PropertyMetadata(false));

        public static readonly DependencyProperty IsComplexGeometryProperty = IsComplexGeometryPropertyKey.DependencyProperty;

        public bool IsComplexGeometry
        {
            get => (bool)GetValue(IsComplexGeometryProperty);
            protected set => SetValue(IsComplexGeometryPropertyKey, value);
        }

        /// <summary>
        /// Uses the same protected-key pattern as ActiveGeometry, so outside code can read and bind
        /// it but not set it.
        /// </summary>
        protected static readonly DependencyPropertyKey GeometryPropertyKey = DependencyProperty.RegisterReadOnly(nameof(Geometry),
          typeof(Geometry), typeof(Icon), new PropertyMetadata(null));

        public static readonly DependencyProperty GeometryProperty = GeometryPropertyKey.DependencyProperty;

        public Geometry Geometry
        {
            get => (Geometry)GetValue(GeometryProperty);
            protected set => SetValue(GeometryPropertyKey, value);
        }

        protected static readonly DependencyPropertyKey GeometryCollectionPropertyKey = DependencyProperty.RegisterReadOnly(nameof(GeometryCollection),
          typeof(GeometryCollection), typeof(Icon), new PropertyMetadata(null));

        public static readonly DependencyProperty GeometryCollectionProperty = GeometryCollectionPropertyKey.DependencyProperty;

        public GeometryCollection GeometryCollection
        {
            get => (GeometryCollection)GetValue(GeometryCollectionProperty);
            protected set => SetValue(GeometryCollectionPropertyKey, value);
        }

        static Icon()
        {
            // Without this override, Icon would inherit Control's default style key, and a theme
            // style written for Icon would not be applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Icon),new FrameworkPropertyMetadata(typeof(Icon)));
        }
    }
}
