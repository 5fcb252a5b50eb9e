/*
 * Implements a WPF card: a Border that can draw a drop shadow, animate that shadow while the mouse
 * is over it, take its padding from the breakpoint of an enclosing MaterialGrid, and report its
 * column span and offsets to a parent layout through IMaterialAddChild. Each dependency property
 * change goes through a static callback to an instance method, and most of that work is skipped
 * until the card is loaded. ShowShadowChanged switches the Effect on or off, and it saves and
 * restores the Background, BorderBrush and BorderThickness bindings or values. OnPropertyChanged
 * keeps those saved values current, but the ignore flags make it skip the card's own writes.
 * Loaded hooks the column listeners and calls Refresh to rebuild this state, and Unloaded unhooks
 * them.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace CyveZo.Fuse3.Material.WPF
{
    /// <summary>
    /// Besides the Border behaviour, the card exposes a per-size column lookup (MaterialColumns
    /// with MaterialColumn as fallback) that a parent reads through the interface methods at the
    /// end of the class.
    /// </summary>
    public class MaterialCard : Border, IMaterialAddChild
    {
        #region fields

        /// <summary>
        /// Margin in device-independent units inside each edge. A mouse leave reported within this
        /// distance of an edge counts as a real leave. For example, on a 200 by 100 card a leave at
        /// X = 5 qualifies because 5 &lt;= 0 + 10.
        /// </summary>
        private const int OFFSET = 10;
        /// <summary>
        /// An all-zero Thickness, used as the "no border" value when shadow transparency clears the
        /// border, and compared against to see whether a border is present.
        /// </summary>
        private readonly Thickness _DefaultBorderThickness;

        /// <summary>
        /// Gates the hover-in animation. It is false after a leave reported away from the edges, so
        /// the next enter does not replay the animation. Refresh sets it to true.
        /// </summary>
        private bool _DidMouseReallyLeave;

        /// <summary>
        /// Bindings read from the card when the shadow is switched off or on Refresh. They are put
        /// back when the shadow is switched on, because switching off may have replaced them with
        /// local values.
        /// </summary>
        private Binding _CachedBackgroundBinding;
        private Binding _CachedBorderBrushBinding;
        private Binding _CachedBorderThicknessBinding;
        private Binding _CachedPaddingBinding;

        /// <summary>
        /// Last user-supplied values of the three properties, used only while the matching property
        /// has no binding. OnPropertyChanged keeps them current.
        /// </summary>
        private Brush _CachedBackgroundBrush;
        private Brush _CachedBorderBrush;
        private Thickness _CachedBorderThickness;

        /// <summary>
        /// Set just before the card writes one of these properties itself, so OnPropertyChanged
        /// does not store that write in the cache. A flag is cleared by the next change of its
        /// property or at the end of the shadow-off branch.
        /// </summary>
        private bool _IgnoreBackgroundCache;
        private bool _IgnoreBorderBrushCache;
        private bool _IgnoreBorderThicknessCache;

        /// <summary>
        /// Rebuilt only when ShadowHoverMilliseconds changes. If that property keeps its default of
        /// 0, no change callback fires and animations use the value set in the constructor.
        /// </summary>
        private Duration _ShadowHoverDuration;

        #endregion

        #region dependency properties

        /// <summary>
        /// Size-specific column settings; the first entry whose MaterialSize matches a requested
        /// size overrides MaterialColumn. The change callback moves the collection and item
        /// listeners from the old value to the new one.
        /// </summary>
        public static readonly DependencyProperty MaterialColumnsProperty =
            DependencyProperty.Register(nameof(MaterialColumns), typeof(MaterialColumns), typeof(MaterialCard),
                new PropertyMetadata(null, OnMaterialColumnsChanged));

        /// <summary>
        /// Fallback column setting, used when MaterialColumns is null or has no entry for the
        /// requested size.
        /// </summary>
        public static readonly DependencyProperty MaterialColumnProperty =
            DependencyProperty.Register(nameof(MaterialColumn), typeof(MaterialColumn), typeof(MaterialCard),
                new PropertyMetadata(null, OnMaterialColumnChanged));

        public static readonly DependencyProperty ShowShadowProperty =
            DependencyProperty.Register(nameof(ShowShadow), typeof(bool), typeof(MaterialCard),
                new PropertyMetadata(false, OnShowShadowChanged));

        /// <summary>
        /// Only read while the shadow is off. It chooses between clearing white brushes and the
        /// border, or restoring the cached values.
        /// </summary>
        public static readonly DependencyProperty ShowShadowTransparencyProperty =
            DependencyProperty.Register(nameof(ShowShadowTransparency), typeof(bool), typeof(MaterialCard),
                new PropertyMetadata(false, OnShowShadowTransparencyChanced));

        /// <summary>
        /// Has no change callback; it is read only when the mouse enters or leaves.
        /// </summary>
        public static readonly DependencyProperty ShowHoverAnimationProperty =
            DependencyProperty.Register(nameof(ShowHoverAnimation), typeof(bool), typeof(MaterialCard),
                new PropertyMetadata(false));

        /// <summary>
        /// Each base shadow property updates the live effect through its change callback. Each
        /// Hover counterpart has no callback and is read only when a hover animation is built.
        /// </summary>
        public static readonly DependencyProperty ShadowBlurRadiusProperty =
            DependencyProperty.Register(nameof(ShadowBlurRadius), typeof(double), typeof(MaterialCard),
                new PropertyMetadata(default(double), OnShadowBlurRadiusChanged, CoerceNotNegativeDouble));

        public static readonly DependencyProperty ShadowHoverBlurRadiusProperty =
            DependencyProperty.Register(nameof(ShadowHoverBlurRadius), typeof(double), typeof(MaterialCard),
                new PropertyMetadata(default(double), null, CoerceNotNegativeDouble));

        /// <summary>
        /// Coerced to one decimal place within 0 to 1; see CoerceShadowOpacity.
        /// </summary>
        public static readonly DependencyProperty ShadowOpacityProperty =
            DependencyProperty.Register(nameof(ShadowOpacity), typeof(double), typeof(MaterialCard),
                new PropertyMetadata(default(double), OnShadowOpacityChanged, CoerceShadowOpacity));

        public static readonly DependencyProperty ShadowHoverOpacityProperty =
            DependencyProperty.Register(nameof(ShadowHoverOpacity), typeof(double), typeof(MaterialCard),
                new PropertyMetadata(default(double), null, CoerceShadowOpacity));

        /// <summary>
        /// Coerced to whole degrees within 0 to 360; see CoerceShadowDirection.
        /// </summary>
        public static readonly DependencyProperty ShadowDirectionProperty =
            DependencyProperty.Register(nameof(ShadowDirection), typeof(double), typeof(MaterialCard),
                new PropertyMetadata(default(double), OnShadowDirectionChanged, CoerceShadowDirection));

        public static readonly DependencyProperty ShadowHoverDirectionProperty =
            DependencyProperty.Register(nameof(ShadowHoverDirection), typeof(double), typeof(MaterialCard),
                new PropertyMetadata(default(double), null, CoerceShadowDirection));

        public static readonly DependencyProperty ShadowDepthProperty =
            DependencyProperty.Register(nameof(ShadowDepth), typeof(double), typeof(MaterialCard),
                new PropertyMetadata(default(double), OnShadowDepthChanged, CoerceNotNegativeDouble));

        public static readonly DependencyProperty ShadowHoverDepthProperty =
            DependencyProperty.Register(nameof(ShadowHoverDepth), typeof(double), typeof(MaterialCard),
                new PropertyMetadata(default(double), null, CoerceNotNegativeDouble));

        /// <summary>
        /// A null brush gives a transparent shadow when the effect is built, and leaves an existing
        /// effect's colour unchanged.
        /// </summary>
        public static readonly DependencyProperty ShadowColorProperty =
            DependencyProperty.Register(nameof(ShadowColor), typeof(SolidColorBrush), typeof(MaterialCard),
                new PropertyMetadata(default(SolidColorBrush), OnShadowColorChanged));

        public static readonly DependencyProperty ShadowHoverColorProperty =
            DependencyProperty.Register(nameof(ShadowHoverColor), typeof(SolidColorBrush), typeof(MaterialCard),
                new PropertyMetadata(default(SolidColorBrush)));

        /// <summary>
        /// Coerced so it is never negative. Its callback rebuilds _ShadowHoverDuration.
        /// </summary>
        public static readonly DependencyProperty ShadowHoverMillisecondsProperty =
            DependencyProperty.Register(nameof(ShadowHoverMilliseconds), typeof(int), typeof(MaterialCard),
                new PropertyMetadata(default(int), OnShadowHoverMillisecondsChanged, CoerceNotNegativeInt));

        /// <summary>
        /// May be null, in which case the animations run without easing.
        /// </summary>
        public static readonly DependencyProperty ShadowHoverEasingProperty =
            DependencyProperty.Register(nameof(ShadowHoverEasing), typeof(IEasingFunction), typeof(MaterialCard),
                new PropertyMetadata(default(IEasingFunction)));

        /// <summary>
        /// When true, Padding is set from the current breakpoint. When false, a padding binding
        /// saved earlier is put back.
        /// </summary>
        public static readonly DependencyProperty IsPaddingBasedOfBreakpointProperty =
            DependencyProperty.Register(nameof(IsPaddingBasedOfBreakpoint), typeof(bool), typeof(MaterialCard),
                new PropertyMetadata(default(bool), OnIsPaddingBasedOfBreakpointChanged));

        /// <summary>
        /// Per-size padding values. A size without an entry falls back to the fixed table in
        /// ParentBreakpointChanged.
        /// </summary>
        public static readonly DependencyProperty PaddingMaterialThicknessesProperty =
            DependencyProperty.Register(nameof(PaddingMaterialThicknesses), typeof(MaterialThicknesses),
                typeof(MaterialCard),
                new PropertyMetadata(null, OnPaddingMaterialThicknessesChanged));

        public MaterialColumns MaterialColumns
        {
            get => (MaterialColumns)GetValue(MaterialColumnsProperty);
            set => SetValue(MaterialColumnsProperty, value);
        }

        public MaterialColumn MaterialColumn
        {
            get => (MaterialColumn)GetValue(MaterialColumnProperty);
            set => SetValue(MaterialColumnProperty, value);
        }

        public bool ShowShadow
        {
            get => (bool)GetValue(ShowShadowProperty);
            set => SetValue(ShowShadowProperty, value);
        }

        public bool ShowShadowTransparency
        {
            get => (bool)GetValue(ShowShadowTransparencyProperty);
            set => SetValue(ShowShadowTransparencyProperty, value);
        }

        public bool ShowHoverAnimation
        {
            get => (bool)GetValue(ShowHoverAnimationProperty);
            set => SetValue(ShowHoverAnimationProperty, value);
        }

        public double ShadowBlurRadius
        {
            get => (double)GetValue(ShadowBlurRadiusProperty);
            set => SetValue(ShadowBlurRadiusProperty, value);
        }

        public double ShadowHoverBlurRadius
        {
            get => (double)GetValue(ShadowHoverBlurRadiusProperty);
            set => SetValue(ShadowHoverBlurRadiusProperty, value);
        }

        public double ShadowOpacity
        {
            get => (double)GetValue(ShadowOpacityProperty);
            set => SetValue(ShadowOpacityProperty, value);
        }

        public double ShadowHoverOpacity
        {
            get => (double)GetValue(ShadowHoverOpacityProperty);
            set => SetValue(ShadowHoverOpacityProperty, value);
        }

        public double ShadowDirection
        {
            get => (double)GetValue(ShadowDirectionProperty);
            set => SetValue(ShadowDirectionProperty, value);
        }

        public double ShadowHoverDirection
        {
            get => (double)GetValue(ShadowHoverDirectionProperty);
            set => SetValue(ShadowHoverDirectionProperty, value);
        }

        public double ShadowDepth
        {
            get => (double)GetValue(ShadowDepthProperty);
            set => SetValue(ShadowDepthProperty, value);
        }

        public double ShadowHoverDepth
        {
            get => (double)GetValue(ShadowHoverDepthProperty);
            set => SetValue(ShadowHoverDepthProperty, value);
        }

        public SolidColorBrush ShadowColor
        {
            get => (SolidColorBrush)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

        public SolidColorBrush ShadowHoverColor
        {
            get => (SolidColorBrush)GetValue(ShadowHoverColorProperty);
            set => SetValue(ShadowHoverColorProperty, value);
        }

        public int ShadowHoverMilliseconds
        {
            get => (int)GetValue(ShadowHoverMillisecondsProperty);
            set => SetValue(ShadowHoverMillisecondsProperty, value);
        }

        public IEasingFunction ShadowHoverEasing
        {
            get => (IEasingFunction)GetValue(ShadowHoverEasingProperty);
            set => SetValue(ShadowHoverEasingProperty, value);
        }

        public bool IsPaddingBasedOfBreakpoint
        {
            get => (bool)GetValue(IsPaddingBasedOfBreakpointProperty);
            set => SetValue(IsPaddingBasedOfBreakpointProperty, value);
        }

        public MaterialThicknesses PaddingMaterialThicknesses
        {
            get => (MaterialThicknesses)GetValue(PaddingMaterialThicknessesProperty);
            set => SetValue(PaddingMaterialThicknessesProperty, value);
        }

        /// <summary>
        /// Each static callback below only checks the owner type and forwards to the matching
        /// instance method; the instance method reads the current property values itself.
        /// </summary>
        private static void OnMaterialColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.MaterialColumnsChanged(e.OldValue as MaterialColumns, e.NewValue as MaterialColumns);
            }
        }

        private static void OnMaterialColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.MaterialColumnChanged(e.OldValue as MaterialColumn, e.NewValue as MaterialColumn);
            }
        }

        private static void OnShowShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.ShowShadowChanged();
            }
        }

        /// <summary>
        /// Both ShowShadow and ShowShadowTransparency route to ShowShadowChanged, so changing
        /// either one reapplies the whole shadow and brush state.
        /// </summary>
        private static void OnShowShadowTransparencyChanced(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.ShowShadowChanged();
            }
        }

        private static void OnShadowHoverMillisecondsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.ShadowHoverMillisecondsChanged();
            }
        }

        private static void OnShadowBlurRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.ShadowBlurRadiusChanged();
            }
        }

        private static void OnShadowOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.ShadowOpacityChanged();
            }
        }

        private static void OnShadowDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.ShadowDirectionChanged();
            }
        }

        private static void OnShadowDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.ShadowDepthChanged();
            }
        }

        private static void OnShadowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.ShadowColorChanged();
            }
        }

        private static void OnIsPaddingBasedOfBreakpointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.IsPaddingBasedOfBreakpointChanged();
            }
        }

        private static void OnPaddingMaterialThicknessesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialCard control)
            {
                control.PaddingMaterialThicknessesChanged();
            }
        }

        /// <summary>
        /// Rounds to one decimal place, then clamps to 0..1. For example, 1.34 rounds to 1.3 and is
        /// clamped to 1; -0.2 becomes 0. Math.Round uses banker's rounding by default, so 0.25
        /// becomes 0.2.
        /// </summary>
        private static object CoerceShadowOpacity(DependencyObject d, object value)
        {
            var newValue = Math.Round((double)value, 1);

            if (newValue < 0)
            {
                newValue = 0;
            }

            if (newValue > 1)
            {
                newValue = 1;
            }

            return newValue;
        }

        /// <summary>
        /// Rounds to whole degrees, then clamps to 0..360 without wrapping. For example, 45.6
        /// becomes 46, 370 becomes 360 rather than 10, and -5 becomes 0.
        /// </summary>
        private static object CoerceShadowDirection(DependencyObject d, object value)
        {
            var newValue = Math.Round((double)value, 0);

            if (newValue < 0)
            {
                newValue = 0;
            }

            if (newValue > 360)
            {
                newValue = 360;
            }

            return newValue;
        }

        /// <summary>
        /// Clamps negative integers to 0; 0 and positive values pass through unchanged.
        /// </summary>
        internal static object CoerceNotNegativeInt(DependencyObject d, object value)
        {
            var newValue = (int)value;

            if (newValue < 0)
            {
                newValue = 0;
            }

            return newValue;
        }

        /// <summary>
        /// Rounds to two decimal places, then clamps negatives to 0. For example, 3.14159 becomes
        /// 3.14 and -1.5 becomes 0.
        /// </summary>
        internal static object CoerceNotNegativeDouble(DependencyObject d, object value)
        {
            var newValue = Math.Round((double)value, 2);

            if (newValue < 0)
            {
                newValue = 0;
            }

            return newValue;
        }

        #endregion

        #region overrides

        /// <summary>
        /// When a different element is assigned, any FrameworkElement except a MaterialGrid gets
        /// layout rounding switched on before it becomes the child. A null child, or reassigning
        /// the same child, skips this step.
        /// </summary>
        public override UIElement Child
        {
            get => base.Child;
            set
            {
                if (Child != value)
                {
                    if (value is FrameworkElement materialContentControl && value is not MaterialGrid)
                    {
                        materialContentControl.UseLayoutRounding = true;
                    }
                }

                base.Child = value;
            }
        }

        /// <summary>
        /// Registers MaterialCard as its own default style key, so a theme style keyed to this type
        /// is applied.
        /// </summary>
        static MaterialCard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialCard),
                new FrameworkPropertyMetadata(typeof(MaterialCard)));
        }

        #endregion

        #region constructors

        /// <summary>
        /// Loaded and Unloaded drive the listener hookup and Refresh, so most setup waits until the
        /// card is in a tree.
        /// </summary>
        public MaterialCard()
        {
            base.Loaded += MaterialCard_Loaded;
            base.Unloaded += MaterialCard_Unloaded;

            _ShadowHoverDuration = new Duration();
            _DefaultBorderThickness = new Thickness();
        }

        /// <summary>
        /// The old collection is always unhooked. The new one is hooked only when the card is
        /// already loaded; otherwise MaterialCard_Loaded hooks it, which avoids attaching twice.
        /// The parent is then notified so it can re-read the columns.
        /// </summary>
        private void MaterialColumnsChanged(MaterialColumns oldValue, MaterialColumns newValue)
        {
            DetatchMaterialColumnsEvents(oldValue);

            if (IsLoaded)
            {
                AttachMaterialColumnsEvents(newValue);
            }

            MaterialColumnChanged();
        }

        /// <summary>
        /// Same pattern as MaterialColumnsChanged, for the single fallback column.
        /// </summary>
        private void MaterialColumnChanged(MaterialColumn oldValue, MaterialColumn newValue)
        {
            DetatchMaterialColumnEvents(oldValue);

            if (IsLoaded)
            {
                AttachMaterialColumnEvents(newValue);
            }

            MaterialColumnChanged();
        }

        private void ShowShadowChanged()
        {
            // Before Loaded this does nothing; Refresh calls it again once the card is loaded.
            if (IsLoaded)
            {
                if (ShowShadow == true)
                {
                    // Puts back bindings saved when the shadow was switched off. In transparency
                    // mode those bindings may have been replaced by local null or zero values.
                    if (_CachedBackgroundBinding != null)
                    {
                        BindingOperations.SetBinding(this, BackgroundProperty, _CachedBackgroundBinding);
                    }

                    if (_CachedBorderBrushBinding != null)
                    {
                        BindingOperations.SetBinding(this, BorderBrushProperty, _CachedBorderBrushBinding);
                    }

                    if (_CachedBorderThicknessBinding != null)
                    {
                        BindingOperations.SetBinding(this, BorderThicknessProperty, _CachedBorderThicknessBinding);
                    }

                    // For each property with no binding, takes the current value as the one to
                    // restore later.
                    if (_CachedBackgroundBinding == null)
                    {
                        _CachedBackgroundBrush = Background;
                    }

                    if (_CachedBorderBrushBinding == null)
                    {
                        _CachedBorderBrush = BorderBrush;
                    }

                    if (_CachedBorderThicknessBinding == null)
                    {
                        _CachedBorderThickness = BorderThickness;
                    }

                    // A new effect is built from the current base values every time, so no
                    // leftover animated values carry over.
                    Effect = CreateShadow();
                }
                else
                {
                    // Taken before any write below. Assigning a local value replaces a binding, so
                    // this is the only chance to save it.
                    _CachedBackgroundBinding = BindingOperations.GetBinding(this, BackgroundProperty);
                    _CachedBorderBrushBinding = BindingOperations.GetBinding(this, BorderBrushProperty);
                    _CachedBorderThicknessBinding = BindingOperations.GetBinding(this, BorderThicknessProperty);

                    if (ShowShadowTransparency == true)
                    {
                        // Only a solid white brush is cleared. Other colours and non-solid brushes
                        // stay, and the ignore flag keeps the cache holding the white brush for
                        // later restore. For example, a white Background becomes null while
                        // _CachedBackgroundBrush stays white.
                        if ((Background as SolidColorBrush)?.Color == System.Windows.Media.Colors.White)
                        {
                            _IgnoreBackgroundCache = true;
                            Background = null;
                        }

                        if ((BorderBrush as SolidColorBrush)?.Color == System.Windows.Media.Colors.White)
                        {
                            _IgnoreBorderBrushCache = true;
                            BorderBrush = null;
                        }

                        // Any non-zero border is reset to zero, with the previous thickness kept
                        // in the cache.
                        if (BorderThickness != _DefaultBorderThickness)
                        {
                            _IgnoreBorderThicknessCache = true;
                            BorderThickness = _DefaultBorderThickness;
                        }
                    }
                    else
                    {
                        // Restores the cached values of unbound properties. This undoes an earlier
                        // transparency clear when ShowShadowTransparency is turned off while the
                        // shadow stays off.
                        if (_CachedBackgroundBinding == null)
                        {
                            _IgnoreBackgroundCache = true;
                            Background = _CachedBackgroundBrush;
                        }

                        if (_CachedBorderBrushBinding == null)
                        {
                            _IgnoreBorderBrushCache = true;
                            BorderBrush = _CachedBorderBrush;
                        }

                        if (_CachedBorderThicknessBinding == null)
                        {
                            _IgnoreBorderThicknessCache = true;
                            BorderThickness = _CachedBorderThickness;
                        }
                    }

                    // A value set equal to the current one raises no change, so the flags are
                    // cleared here as well.
                    _IgnoreBackgroundCache = _IgnoreBorderBrushCache = _IgnoreBorderThicknessCache = false;

                    // Removing the effect also means later base-property changes find no
                    // DropShadowEffect and do nothing until the shadow is shown again.
                    Effect = null;
                }
            }
        }

        private void ShadowHoverMillisecondsChanged()
        {
            // For example, 250 gives a quarter-second Duration; 0 gives a zero-length Duration.
            _ShadowHoverDuration = new Duration(TimeSpan.FromMilliseconds(ShadowHoverMilliseconds));
        }

        /// <summary>
        /// Updates the live effect in place instead of rebuilding it. If the effect reports a
        /// different value after the assignment, ShowShadowChanged rebuilds the whole shadow with
        /// the current settings. With no DropShadowEffect present, nothing happens.
        /// </summary>
        private void ShadowBlurRadiusChanged()
        {
            if (Effect is DropShadowEffect shadow)
            {
                shadow.BlurRadius = ShadowBlurRadius;

                if (shadow.BlurRadius != ShadowBlurRadius)
                {
                    ShowShadowChanged();
                }
            }
        }

        /// <summary>
        /// Same in-place update and rebuild check as ShadowBlurRadiusChanged, for opacity.
        /// </summary>
        private void ShadowOpacityChanged()
        {
            if (Effect is DropShadowEffect shadow)
            {
                shadow.Opacity = ShadowOpacity;

                if (shadow.Opacity != ShadowOpacity)
                {
                    ShowShadowChanged();
                }
            }
        }

        /// <summary>
        /// Same in-place update and rebuild check, for direction.
        /// </summary>
        private void ShadowDirectionChanged()
        {
            if (Effect is DropShadowEffect shadow)
            {
                shadow.Direction = ShadowDirection;

                if (shadow.Direction != ShadowDirection)
                {
                    ShowShadowChanged();
                }
            }
        }

        /// <summary>
        /// Same in-place update and rebuild check, for depth.
        /// </summary>
        private void ShadowDepthChanged()
        {
            if (Effect is DropShadowEffect shadow)
            {
                shadow.ShadowDepth = ShadowDepth;

                if (shadow.ShadowDepth != ShadowDepth)
                {
                    ShowShadowChanged();
                }
            }
        }

        /// <summary>
        /// A null ShadowColor is skipped here, so the existing effect keeps its colour. Transparent
        /// is only used when a new effect is built.
        /// </summary>
        private void ShadowColorChanged()
        {
            if (Effect is DropShadowEffect color && ShadowColor != null)
            {
                color.Color = ShadowColor.Color;

                if (color.Color != ShadowColor.Color)
                {
                    ShowShadowChanged();
                }
            }
        }

        /// <summary>
        /// When the mode is switched on, the current padding binding is saved first, because
        /// ParentBreakpointChanged then assigns a local Padding that replaces it. Switching off
        /// keeps the saved binding so it can be restored.
        /// </summary>
        private void IsPaddingBasedOfBreakpointChanged()
        {
            if (IsPaddingBasedOfBreakpoint == true)
            {
                _CachedPaddingBinding = BindingOperations.GetBinding(this, PaddingProperty);
            }

            // The size comes from the enclosing MaterialGrid; with no such grid it is the default
            // MaterialSizes value.
            var materialBreakpoint = FindParentMaterialSize();
            ParentBreakpointChanged(materialBreakpoint);
        }

        private void PaddingMaterialThicknessesChanged()
        {
            var materialBreakpoint = FindParentMaterialSize();
            ParentBreakpointChanged(materialBreakpoint);
        }

        /// <summary>
        /// A new style can change Background, borders or padding, so the caches and shadow are
        /// rebuilt.
        /// </summary>
        protected override void OnStyleChanged(Style oldStyle, Style newStyle)
        {
            base.OnStyleChanged(oldStyle, newStyle);

            Refresh();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Plays the hover-in animation only if the last leave was a real one, so re-entering
            // after a leave away from the edges causes no replay.
            if (ShowShadow == true && ShowHoverAnimation == true && _DidMouseReallyLeave == true)
            {
                CreateAndStartAnimation(true);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // When the shadow or hover animation is off, the gate flag is left unchanged.
            if (ShowShadow == true && ShowHoverAnimation == true && e != null)
            {
                if (IsLoaded && PresentationSource.FromVisual(this) != null)
                {
                    // Both points are in this element's coordinates so they can be compared directly. The
                    // card rect starts at the top-left corner with the rendered size.
                    var mousePositon = e.GetPosition(this);
                    var cardRect = new Rect(new Point(0, 0), RenderSize);

                    // Each coordinate is compared against the band of width OFFSET along its edge.
                    // On a 200 by 100 card, a leave at (195, 50) passes 195 >= 200 + 0 - 10, so it
                    // animates back. A leave at (100, 50) meets none of the four tests, so the
                    // flag is cleared and no animation runs.
                    if (mousePositon.X <= cardRect.X + OFFSET || mousePositon.X >= cardRect.Width + cardRect.X - OFFSET ||
                        mousePositon.Y <= cardRect.Y + OFFSET || mousePositon.Y >= cardRect.Height + cardRect.Y - OFFSET)
                    {
                        CreateAndStartAnimation(false);
                        _DidMouseReallyLeave = true;
                    }
                    else
                    {
                        _DidMouseReallyLeave = false;
                    }
                }
                else
                {
                    // Without a presentation source the position cannot be trusted, so the leave
                    // is treated as real without animating.
                    _DidMouseReallyLeave = true;
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }

        /// <summary>
        /// Returning null means no layout clip, so the content and the shadow can draw outside the
        /// layout slot.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }

        /// <summary>
        /// Records every change of Background, BorderBrush or BorderThickness as the value to
        /// restore, including values set by bindings or styles, unless the matching ignore flag
        /// marks the change as the card's own. Each flag covers only one change.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (ReferenceEquals(e.Property, BackgroundProperty))
            {
                if (_IgnoreBackgroundCache == false)
                {
                    _CachedBackgroundBrush = e.NewValue as Brush;
                }

                _IgnoreBackgroundCache = false;
            }
            else if (ReferenceEquals(e.Property, BorderBrushProperty))
            {
                if (_IgnoreBorderBrushCache == false)
                {
                    _CachedBorderBrush = e.NewValue as Brush;
                }

                _IgnoreBorderBrushCache = false;
            }
            else if (ReferenceEquals(e.Property, BorderThicknessProperty))
            {
                if (_IgnoreBorderThicknessCache == false)
                {
                    _CachedBorderThickness = (Thickness)e.NewValue;
                }

                _IgnoreBorderThicknessCache = false;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Listeners are hooked for the values present at load time; changes made before loading
        /// only raised the column notification.
        /// </summary>
        private void MaterialCard_Loaded(object sender, RoutedEventArgs e)
        {
            AttachMaterialColumnsEvents(MaterialColumns);
            AttachMaterialColumnEvents(MaterialColumn);

            Refresh();
        }

        /// <summary>
        /// Unhooking on unload stops the columns from calling back into a card that is out of the
        /// tree; the next Loaded hooks them again.
        /// </summary>
        private void MaterialCard_Unloaded(object sender, RoutedEventArgs e)
        {
            DetatchMaterialColumnsEvents(MaterialColumns);
            DetatchMaterialColumnEvents(MaterialColumn);
        }

        /// <summary>
        /// Adding or removing entries only moves the listeners. The parent is notified when a
        /// hooked column raises PropertyChanged.
        /// </summary>
        private void MaterialColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    DetatchMaterialColumnEvents((MaterialColumn)item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    AttachMaterialColumnEvents((MaterialColumn)item);
                }
            }
        }

        /// <summary>
        /// Any property change on any hooked column, whether the fallback or a size-specific entry,
        /// raises MaterialColumnChangedEvent.
        /// </summary>
        private void MaterialColumn_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MaterialColumnChanged();
        }

        #endregion

        #region private - attactments

        /// <summary>
        /// Hooks the collection and each entry already in it, so later edits of existing entries
        /// are also reported.
        /// </summary>
        private void AttachMaterialColumnsEvents(MaterialColumns materialColumns)
        {
            if (materialColumns != null)
            {
                materialColumns.CollectionChanged += MaterialColumns_CollectionChanged;

                foreach (var item in materialColumns)
                {
                    AttachMaterialColumnEvents(item);
                }
            }
        }

        /// <summary>
        /// Mirrors AttachMaterialColumnsEvents, unhooking the collection and each of its current
        /// entries.
        /// </summary>
        private void DetatchMaterialColumnsEvents(MaterialColumns materialColumns)
        {
            if (materialColumns != null)
            {
                materialColumns.CollectionChanged -= MaterialColumns_CollectionChanged;

                foreach (var item in materialColumns)
                {
                    DetatchMaterialColumnEvents(item);
                }
            }
        }

        private void AttachMaterialColumnEvents(MaterialColumn materialColumn)
        {
            if (materialColumn != null)
            {
                materialColumn.PropertyChanged += MaterialColumn_PropertyChanged;
            }
        }

        private void DetatchMaterialColumnEvents(MaterialColumn materialColumn)
        {
            if (materialColumn != null)
            {
                materialColumn.PropertyChanged -= MaterialColumn_PropertyChanged;
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Rebuilds all cached state from the card's current properties, then reapplies shadow and
        /// padding. The bindings must be read first, because the shadow-on branch reinstalls
        /// whatever is cached.
        /// </summary>
        private void Refresh()
        {
            _DidMouseReallyLeave = true;

            _CachedBackgroundBinding = BindingOperations.GetBinding(this, BackgroundProperty);
            _CachedBorderBrushBinding = BindingOperations.GetBinding(this, BorderBrushProperty);
            _CachedBorderThicknessBinding = BindingOperations.GetBinding(this, BorderThicknessProperty);
            _CachedPaddingBinding = BindingOperations.GetBinding(this, PaddingProperty);

            if (_CachedBackgroundBinding == null)
            {
                _CachedBackgroundBrush = Background;
            }

            if (_CachedBorderBrushBinding == null)
            {
                _CachedBorderBrush = BorderBrush;
            }

            if (_CachedBorderThicknessBinding == null)
            {
                _CachedBorderThickness = BorderThickness;
            }

            // The shadow comes before padding. ParentBreakpointChanged runs even if no padding
            // mode changed, so a breakpoint padding is reapplied.
            ShowShadowChanged();
            PaddingMaterialThicknessesChanged();
        }

        /// <summary>
        /// Builds one animation for each shadow property whose hover value differs from its base
        /// value. isStarted chooses the hover values (true) or the base values (false) as targets.
        /// Each From is the effect's current value, so reversing mid-way continues from where the
        /// shadow is.
        /// </summary>
        private void CreateAndStartAnimation(bool isStarted)
        {
            if (IsLoaded && ShowShadow == true)
            {
                if (Effect is DropShadowEffect effect)
                {
                    var storyboard = new Storyboard();

                    // With equal base and hover values nothing is animated. For example,
                    // BlurRadius 10 with hover 20 and isStarted true animates from the current
                    // radius to 20.
                    if (ShadowBlurRadius != ShadowHoverBlurRadius)
                    {
                        var doubleAnimation = new DoubleAnimation
                        {
                            Duration = _ShadowHoverDuration,
                            EasingFunction = ShadowHoverEasing,
                            From = effect.BlurRadius,
                            To = isStarted ? ShadowHoverBlurRadius : ShadowBlurRadius
                        };

                        Storyboard.SetTarget(doubleAnimation, this);
                        Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(Effect).BlurRadius"));
                        storyboard.Children.Add(doubleAnimation);
                    }

                    if (ShadowOpacity != ShadowHoverOpacity)
                    {
                        var doubleAnimation = new DoubleAnimation
                        {
                            Duration = _ShadowHoverDuration,
                            EasingFunction = ShadowHoverEasing,
                            From = effect.Opacity,
                            To = isStarted ? ShadowHoverOpacity : ShadowOpacity
                        };

                        Storyboard.SetTarget(doubleAnimation, this);
                        Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(Effect).Opacity"));
                        storyboard.Children.Add(doubleAnimation);
                    }

                    if (ShadowDepth != ShadowHoverDepth)
                    {
                        var doubleAnimation = new DoubleAnimation
                        {
                            Duration = _ShadowHoverDuration,
                            EasingFunction = ShadowHoverEasing,
                            From = effect.ShadowDepth,
                            To = isStarted ? ShadowHoverDepth : ShadowDepth
                        };

                        Storyboard.SetTarget(doubleAnimation, this);
                        Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(Effect).ShadowDepth"));
                        storyboard.Children.Add(doubleAnimation);
                    }

                    if (ShadowDirection != ShadowHoverDirection)
                    {
                        var doubleAnimation = new DoubleAnimation
                        {
                            Duration = _ShadowHoverDuration,
                            EasingFunction = ShadowHoverEasing,
                            From = effect.Direction,
                            To = isStarted ? ShadowHoverDirection : ShadowDirection
                        };

                        Storyboard.SetTarget(doubleAnimation, this);
                        Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(Effect).Direction"));
                        storyboard.Children.Add(doubleAnimation);
                    }

                    // Colour is animated only when both brushes are set and their colours differ.
                    if (ShadowColor != null && ShadowHoverColor != null && ShadowColor.Color != ShadowHoverColor.Color)
                    {
                        var colorAnimation = new ColorAnimation
                        {
                            Duration = _ShadowHoverDuration,
                            EasingFunction = ShadowHoverEasing,
                            From = effect.Color,
                            To = isStarted ? ShadowHoverColor.Color : ShadowColor.Color
                        };

                        Storyboard.SetTarget(colorAnimation, this);
                        Storyboard.SetTargetProperty(colorAnimation, new PropertyPath("(Effect).Color"));
                        storyboard.Children.Add(colorAnimation);
                    }

                    // An empty storyboard is not started, so the card's settings decide whether
                    // hovering changes anything.
                    if (storyboard.Children.Count > 0)
                    {
                        storyboard.Begin();
                    }
                }
            }
        }

        /// <summary>
        /// Takes its values from the current base properties, with Transparent for a null colour;
        /// RenderingBias.Performance is set on every shadow.
        /// </summary>
        private DropShadowEffect CreateShadow()
        {
            var shadow = new DropShadowEffect
            {
                BlurRadius = ShadowBlurRadius,
                Opacity = ShadowOpacity,
                ShadowDepth = ShadowDepth,
                Direction = ShadowDirection,
                Color = ShadowColor != null ? ShadowColor.Color : System.Windows.Media.Colors.Transparent,
                RenderingBias = RenderingBias.Performance
            };

            return shadow;
        }

        /// <summary>
        /// Walks the visual parents starting at the card itself. The first MaterialGrid with a
        /// non-null CurrentMaterialBreakpoint supplies the size, and grids without one are passed
        /// over. The walk ends at the root, where GetParent returns null. If none is found, the
        /// result is default(MaterialSizes).
        /// </summary>
        private MaterialSizes FindParentMaterialSize()
        {
            var materialSize = default(MaterialSizes);
            var parent = this as DependencyObject;

            while (parent != null)
            {
                if (parent is MaterialGrid materialGridControl)
                {
                    if (materialGridControl.CurrentMaterialBreakpoint != null)
                    {
                        materialSize = materialGridControl.CurrentMaterialBreakpoint.MaterialSize;
                        break;
                    }
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return materialSize;
        }

        #endregion

        #region IMaterialAddChild

        /// <summary>
        /// The event arguments always carry the fallback MaterialColumn, even when the change came
        /// from a size-specific entry.
        /// </summary>
        public event MaterialColumnChangedEventHandler MaterialColumnChangedEvent;

        /// <summary>
        /// With no matching or fallback column, the column count is MaterialColumn.GetMaxColumns
        /// for that size.
        /// </summary>
        public int GetMaterialColumnColumns(MaterialSizes materialSize, out bool isSizeOverwritten)
        {
            var materialColumn = GetMaterialColumn(materialSize, out isSizeOverwritten);

            if (materialColumn == null)
            {
                return CyveZo.Fuse3.Material.MaterialColumn.GetMaxColumns(materialSize);
            }
            else
            {
                return materialColumn.Columns;
            }
        }

        /// <summary>
        /// With no column found, the offset is 0.
        /// </summary>
        public int GetMaterialColumnLeftOffset(MaterialSizes materialSize, out bool isSizeOverwritten)
        {
            var materialColumn = GetMaterialColumn(materialSize, out isSizeOverwritten);

            if (materialColumn == null)
            {
                return 0;
            }
            else
            {
                return materialColumn.LeftOffset;
            }
        }

        /// <summary>
        /// With no column found, the offset is 0.
        /// </summary>
        public int GetMaterialColumnRightOffset(MaterialSizes materialSize, out bool isSizeOverwritten)
        {
            var materialColumn = GetMaterialColumn(materialSize, out isSizeOverwritten);

            if (materialColumn == null)
            {
                return 0;
            }
            else
            {
                return materialColumn.RightOffset;
            }
        }

        /// <summary>
        /// The first MaterialColumns entry with the requested size wins and sets isSizeOverwritten;
        /// later duplicates are ignored. Otherwise the result is the fallback MaterialColumn,
        /// possibly null, with the flag false.
        /// </summary>
        public MaterialColumn GetMaterialColumn(MaterialSizes materialSize, out bool isSizeOverwritten)
        {
            isSizeOverwritten = false;

            var materialColumn = MaterialColumn;

            if (MaterialColumns != null)
            {
                var newValue = MaterialColumns.FirstOrDefault(p => p.MaterialSize == materialSize);

                if (newValue != null)
                {
                    materialColumn = newValue;
                    isSizeOverwritten = true;
                }
            }

            return materialColumn;
        }

        /// <summary>
        /// Public so other code can ask the parent to re-read this card's columns; the card also
        /// calls it whenever a column or collection property changes.
        /// </summary>
        public void MaterialColumnChanged()
        {
            MaterialColumnChangedEvent?.Invoke(this, new MaterialColumnChangedEventArgs(MaterialColumn));
        }

        public void ParentBreakpointChanged(MaterialSizes materialSize)
        {
            // Skipped before load or without a presentation source; Refresh from Loaded applies
            // the padding later.
            if (IsLoaded && PresentationSource.FromVisual(this) != null)
            {
                if (IsPaddingBasedOfBreakpoint == true)
                {
                    // A null PaddingMaterialThicknesses, or no entry for the size, falls through
                    // to the fixed table below.
                    var materialThickness = PaddingMaterialThicknesses?.FindMaterialThicknessOrDefault(materialSize);

                    // Fallback padding per size: XSmall 2, Small 4, Medium 8, Large 16,
                    // XLarge 24. Any other size gets a default thickness.
                    if (materialThickness == null)
                    {
                        switch (materialSize)
                        {
                            case MaterialSizes.XSmall:
                                materialThickness = new MaterialThickness(materialSize, 2);
                                break;
                            case MaterialSizes.Small:
                                materialThickness = new MaterialThickness(materialSize, 4);
                                break;
                            case MaterialSizes.Medium:
                                materialThickness = new MaterialThickness(materialSize, 8);
                                break;
                            case MaterialSizes.Large:
                                materialThickness = new MaterialThickness(materialSize, 16);
                                break;
                            case MaterialSizes.XLarge:
                                materialThickness = new MaterialThickness(materialSize, 24);
                                break;
                            default:
                                materialThickness = new MaterialThickness();
                                break;
                        }
                    }

                    // Each side is clamped to zero separately, so a negative entry in the
                    // collection never reaches Padding.
                    if (materialThickness.Left < 0)
                    {
                        materialThickness.Left = 0;
                    }

                    if (materialThickness.Top < 0)
                    {
                        materialThickness.Top = 0;
                    }

                    if (materialThickness.Right < 0)
                    {
                        materialThickness.Right = 0;
                    }

                    if (materialThickness.Bottom < 0)
                    {
                        materialThickness.Bottom = 0;
                    }

                    // Assigning a local value replaces any padding binding, which is why
                    // IsPaddingBasedOfBreakpointChanged saves that binding first.
                    Padding = new Thickness(materialThickness.Left, materialThickness.Top, materialThickness.Right, materialThickness.Bottom);
                }
                else
                {
                    // With no saved binding, Padding keeps the last value assigned from a
                    // breakpoint.
                    if (_CachedPaddingBinding != null)
                    {
                        BindingOperations.SetBinding(this, PaddingProperty, _CachedPaddingBinding);
                    }
                }
            }
        }

        #endregion
    }
}
