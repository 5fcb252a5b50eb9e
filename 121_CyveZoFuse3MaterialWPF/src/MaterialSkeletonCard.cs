/*
 * Defines a card control that can draw a drop shadow, animate that shadow on hover, take its
 * padding from the breakpoint of the nearest MaterialGrid above it, and hold a skeleton loader
 * next to its content. Shadow values and their hover twins are dependency properties. Change
 * callbacks push the base values into the live DropShadowEffect, while the hover values are read
 * only when a Storyboard is built on mouse enter or leave. Loaded wires column events, creates the
 * loader if needed and runs Refresh, which caches local bindings before the shadow and padding
 * logic overwrite them with local values. Unloaded clears the loader and unwires the events.
 */
namespace CyveZo.Fuse3.Material.WPF;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

/// <summary>
/// Most of the shadow and padding work runs only while IsLoaded, so values set before the control
/// is loaded take effect when Loaded calls Refresh.
/// </summary>
public class MaterialSkeletonCard : Control, IMaterialAddChild
{
    /// <summary>
    /// Margin in screen units used by OnMouseLeave: a leave counts as real only when the pointer is
    /// within this distance of an edge or outside the bounds.
    /// </summary>
    private const int OFFSET = 10;

    //-------------------------------------------------------------------------
    #region Properties
    //-------------------------------------------------------------------------

    private readonly Thickness _DefaultBorderThickness;
    /// <summary>
    /// Gates the hover-in animation in OnMouseEnter. It is set false when a MouseLeave fires while
    /// the pointer is still well inside the card, so the matching re-enter does not replay the
    /// animation. Refresh and a real leave set it back to true.
    /// </summary>
    private bool _DidMouseReallyLeave;
    /// <summary>
    /// These three hold the local bindings that ShowShadowChanged and ParentBreakpointChanged
    /// replace with plain values, so the bindings can be put back later.
    /// </summary>
    private Binding? _CachedBackgroundBinding;
    private Binding? _CachedBorderThicknessBinding;
    private Binding? _CachedPaddingBinding;
    /// <summary>
    /// Rebuilt only in ShadowHoverMillisecondsChanged, which means only when
    /// ShadowHoverMilliseconds actually changes. Every hover animation reads its duration from
    /// here.
    /// </summary>
    private Duration _ShadowHoverDuration;

    /// <summary>
    /// Per-size column overrides. The change callback moves the collection and item event handlers
    /// from the old value to the new one, then raises MaterialColumnChangedEvent.
    /// </summary>
    public static readonly DependencyProperty MaterialColumnsProperty = DependencyProperty.Register(nameof(MaterialColumns), typeof(MaterialColumns), typeof(MaterialSkeletonCard), new PropertyMetadata(null, OnMaterialColumnsChanged));
    public MaterialColumns? MaterialColumns
    {
        get => (MaterialColumns?)GetValue(MaterialColumnsProperty);
        set => SetValue(MaterialColumnsProperty, value);
    }

    /// <summary>
    /// Column settings used when MaterialColumns has no entry for the requested size. See
    /// GetMaterialColumn.
    /// </summary>
    public static readonly DependencyProperty MaterialColumnProperty = DependencyProperty.Register(nameof(MaterialColumn), typeof(MaterialColumn), typeof(MaterialSkeletonCard), new PropertyMetadata(null, OnMaterialColumnChanged));
    public MaterialColumn? MaterialColumn
    {
        get => (MaterialColumn?)GetValue(MaterialColumnProperty);
        set => SetValue(MaterialColumnProperty, value);
    }

    /// <summary>
    /// Turning this on restores the cached Background and BorderThickness bindings and installs a
    /// new DropShadowEffect. Turning it off removes the effect, clears a white background and
    /// resets BorderThickness.
    /// </summary>
    public static readonly DependencyProperty ShowShadowProperty = DependencyProperty.Register(nameof(ShowShadow), typeof(bool), typeof(MaterialSkeletonCard), new PropertyMetadata(false, OnShowShadowChanged));
    public bool ShowShadow
    {
        get => (bool)GetValue(ShowShadowProperty);
        set => SetValue(ShowShadowProperty, value);
    }

    /// <summary>
    /// Has no change callback. It is read at each mouse enter and leave, so a change affects only
    /// the next hover.
    /// </summary>
    public static readonly DependencyProperty ShowHoverAnimationProperty = DependencyProperty.Register(nameof(ShowHoverAnimation), typeof(bool), typeof(MaterialSkeletonCard), new PropertyMetadata(false));
    public bool ShowHoverAnimation
    {
        get => (bool)GetValue(ShowHoverAnimationProperty);
        set => SetValue(ShowHoverAnimationProperty, value);
    }

    /// <summary>
    /// The base shadow values below are rounded and clamped by their coerce callbacks. Their change
    /// callbacks write the coerced value into the current DropShadowEffect.
    /// </summary>
    public static readonly DependencyProperty ShadowBlurRadiusProperty = DependencyProperty.Register(nameof(ShadowBlurRadius), typeof(double), typeof(MaterialSkeletonCard), new PropertyMetadata(default(double), OnShadowBlurRadiusChanged, CoerceNotNegativeDouble));
    public double ShadowBlurRadius
    {
        get => (double)GetValue(ShadowBlurRadiusProperty);
        set => SetValue(ShadowBlurRadiusProperty, value);
    }

    /// <summary>
    /// The hover counterparts share the same coercion but have no change callback. They are read
    /// only when CreateAndStartAnimation builds a Storyboard.
    /// </summary>
    public static readonly DependencyProperty ShadowHoverBlurRadiusProperty = DependencyProperty.Register(nameof(ShadowHoverBlurRadius), typeof(double), typeof(MaterialSkeletonCard), new PropertyMetadata(default(double), null, CoerceNotNegativeDouble));
    public double ShadowHoverBlurRadius
    {
        get => (double)GetValue(ShadowHoverBlurRadiusProperty);
        set => SetValue(ShadowHoverBlurRadiusProperty, value);
    }

    public static readonly DependencyProperty ShadowOpacityProperty = DependencyProperty.Register(nameof(ShadowOpacity), typeof(double), typeof(MaterialSkeletonCard), new PropertyMetadata(default(double), OnShadowOpacityChanged, CoerceShadowOpacity));
    public double ShadowOpacity
    {
        get => (double)GetValue(ShadowOpacityProperty);
        set => SetValue(ShadowOpacityProperty, value);
    }

    public static readonly DependencyProperty ShadowHoverOpacityProperty = DependencyProperty.Register(nameof(ShadowHoverOpacity), typeof(double), typeof(MaterialSkeletonCard), new PropertyMetadata(default(double), null, CoerceShadowOpacity));
    public double ShadowHoverOpacity
    {
        get => (double)GetValue(ShadowHoverOpacityProperty);
        set => SetValue(ShadowHoverOpacityProperty, value);
    }

    public static readonly DependencyProperty ShadowDirectionProperty = DependencyProperty.Register(nameof(ShadowDirection), typeof(double), typeof(MaterialSkeletonCard), new PropertyMetadata(default(double), OnShadowDirectionChanged, CoerceShadowDirection));
    public double ShadowDirection
    {
        get => (double)GetValue(ShadowDirectionProperty);
        set => SetValue(ShadowDirectionProperty, value);
    }

    public static readonly DependencyProperty ShadowHoverDirectionProperty = DependencyProperty.Register(nameof(ShadowHoverDirection), typeof(double), typeof(MaterialSkeletonCard), new PropertyMetadata(default(double), null, CoerceShadowDirection));
    public double ShadowHoverDirection
    {
        get => (double)GetValue(ShadowHoverDirectionProperty);
        set => SetValue(ShadowHoverDirectionProperty, value);
    }

    public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register(nameof(ShadowDepth), typeof(double), typeof(MaterialSkeletonCard), new PropertyMetadata(default(double), OnShadowDepthChanged, CoerceNotNegativeDouble));
    public double ShadowDepth
    {
        get => (double)GetValue(ShadowDepthProperty);
        set => SetValue(ShadowDepthProperty, value);
    }

    public static readonly DependencyProperty ShadowHoverDepthProperty = DependencyProperty.Register(nameof(ShadowHoverDepth), typeof(double), typeof(MaterialSkeletonCard), new PropertyMetadata(default(double), null, CoerceNotNegativeDouble));
    public double ShadowHoverDepth
    {
        get => (double)GetValue(ShadowHoverDepthProperty);
        set => SetValue(ShadowHoverDepthProperty, value);
    }

    public static readonly DependencyProperty ShadowColorProperty = DependencyProperty.Register(nameof(ShadowColor), typeof(SolidColorBrush), typeof(MaterialSkeletonCard), new PropertyMetadata(null, OnShadowColorChanged));
    public SolidColorBrush? ShadowColor
    {
        get => (SolidColorBrush?)GetValue(ShadowColorProperty);
        set => SetValue(ShadowColorProperty, value);
    }

    public static readonly DependencyProperty ShadowHoverColorProperty = DependencyProperty.Register(nameof(ShadowHoverColor), typeof(SolidColorBrush), typeof(MaterialSkeletonCard), new PropertyMetadata(null));
    public SolidColorBrush? ShadowHoverColor
    {
        get => (SolidColorBrush?)GetValue(ShadowHoverColorProperty);
        set => SetValue(ShadowHoverColorProperty, value);
    }

    /// <summary>
    /// Coerced to zero or more. The value is converted into _ShadowHoverDuration by its change
    /// callback.
    /// </summary>
    public static readonly DependencyProperty ShadowHoverMillisecondsProperty = DependencyProperty.Register(nameof(ShadowHoverMilliseconds), typeof(int), typeof(MaterialSkeletonCard), new PropertyMetadata(default(int), OnShadowHoverMillisecondsChanged, CoerceNotNegativeInt));
    public int ShadowHoverMilliseconds
    {
        get => (int)GetValue(ShadowHoverMillisecondsProperty);
        set => SetValue(ShadowHoverMillisecondsProperty, value);
    }

    /// <summary>
    /// Passed straight to each hover animation. With null, WPF animations interpolate linearly.
    /// </summary>
    public static readonly DependencyProperty ShadowHoverEasingProperty = DependencyProperty.Register(nameof(ShadowHoverEasing), typeof(IEasingFunction), typeof(MaterialSkeletonCard), new PropertyMetadata(null));
    public IEasingFunction? ShadowHoverEasing
    {
        get => (IEasingFunction?)GetValue(ShadowHoverEasingProperty);
        set => SetValue(ShadowHoverEasingProperty, value);
    }

    /// <summary>
    /// When true, ParentBreakpointChanged writes a local Padding chosen by breakpoint. When false,
    /// it restores the Padding binding cached in Refresh or here.
    /// </summary>
    public static readonly DependencyProperty IsPaddingBasedOfBreakpointProperty = DependencyProperty.Register(nameof(IsPaddingBasedOfBreakpoint), typeof(bool), typeof(MaterialSkeletonCard), new PropertyMetadata(false, OnIsPaddingBasedOfBreakpointChanged));
    public bool IsPaddingBasedOfBreakpoint
    {
        get => (bool)GetValue(IsPaddingBasedOfBreakpointProperty);
        set => SetValue(IsPaddingBasedOfBreakpointProperty, value);
    }

    /// <summary>
    /// Per-size padding overrides, looked up with FindMaterialThicknessOrDefault before the
    /// built-in sizes are used.
    /// </summary>
    public static readonly DependencyProperty PaddingMaterialThicknessesProperty = DependencyProperty.Register(nameof(PaddingMaterialThicknesses), typeof(MaterialThicknesses), typeof(MaterialSkeletonCard), new PropertyMetadata(null, OnPaddingMaterialThicknessesChanged));
    public MaterialThicknesses? PaddingMaterialThicknesses
    {
        get => (MaterialThicknesses?)GetValue(PaddingMaterialThicknessesProperty);
        set => SetValue(PaddingMaterialThicknessesProperty, value);
    }

    /// <summary>
    /// Has no change callback. It is exposed for the control's style or template to read.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(MaterialSkeletonCard), new PropertyMetadata(false));
    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }

    /// <summary>
    /// Holds the MaterialSkeletonLoader created by CreateLoadingContent. Each replacement disposes
    /// the previous value if it is IDisposable.
    /// </summary>
    public static readonly DependencyProperty LoadingContentProperty = DependencyProperty.Register(nameof(LoadingContent), typeof(object), typeof(MaterialSkeletonCard), new PropertyMetadata(null, OnLoadingContentChanged));
    public object? LoadingContent
    {
        get => GetValue(LoadingContentProperty);
        set => SetValue(LoadingContentProperty, value);
    }

    public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(MaterialSkeletonCard), new PropertyMetadata(null));
    public object? Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    /// <summary>
    /// Flows one way into the loader's SkeletonTypeProperty through the binding made in
    /// CreateLoadingContent.
    /// </summary>
    public static readonly DependencyProperty MaterialSkeletonTypeProperty = DependencyProperty.Register(nameof(MaterialSkeletonType), typeof(MaterialSkeletonType), typeof(MaterialSkeletonCard), new PropertyMetadata(MaterialSkeletonType.None));
    public MaterialSkeletonType MaterialSkeletonType
    {
        get => (MaterialSkeletonType)GetValue(MaterialSkeletonTypeProperty);
        set => SetValue(MaterialSkeletonTypeProperty, value);
    }

    #endregion

    //-------------------------------------------------------------------------
    #region Property changed listeners
    //-------------------------------------------------------------------------
    private static void OnMaterialColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.MaterialColumnsChanged(e.OldValue as MaterialColumns, e.NewValue as MaterialColumns);
    }

    /// <summary>
    /// Each static callback below forwards to an instance method only when the sender is a
    /// MaterialSkeletonCard.
    /// </summary>
    private static void OnMaterialColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.MaterialColumnChanged(e.OldValue as MaterialColumn, e.NewValue as MaterialColumn);
    }

    private static void OnShowShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.ShowShadowChanged();
    }

    private static void OnShadowHoverMillisecondsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.ShadowHoverMillisecondsChanged();
    }

    private static void OnShadowBlurRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.ShadowBlurRadiusChanged();
    }

    private static void OnShadowOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.ShadowOpacityChanged();
    }

    private static void OnShadowDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.ShadowDirectionChanged();
    }

    private static void OnShadowDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.ShadowDepthChanged();
    }

    private static void OnShadowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.ShadowColorChanged();
    }

    private static void OnIsPaddingBasedOfBreakpointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.IsPaddingBasedOfBreakpointChanged();
    }

    private static void OnPaddingMaterialThicknessesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialSkeletonCard materialSkeletonCard)
            materialSkeletonCard.PaddingMaterialThicknessesChanged();
    }

    /// <summary>
    /// Any exception from Dispose is swallowed, so replacing or clearing the loader never fails the
    /// property change.
    /// </summary>
    private static void OnLoadingContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is IDisposable disposable)
        {
            try
            {
                disposable.Dispose();
            }
            catch { }
        }
    }

    #endregion

    //-------------------------------------------------------------------------
    #region Coerce
    //-------------------------------------------------------------------------
    private static object CoerceShadowOpacity(DependencyObject d, object value)
    {
        // Rounds to one decimal place, then clamps to 0..1. For example 0.46 becomes 0.5 and 1.3
        // becomes 1.
        double number = Math.Round((double)value, 1);

        if (number < 0)
            number = 0;

        if (number > 1)
            number = 1;

        return number;
    }

    private static object CoerceShadowDirection(DependencyObject d, object value)
    {
        // Rounds to whole degrees, then clamps to 0..360. For example 370.4 becomes 360 and -5
        // becomes 0, so the range is not wrapped.
        double degree = Math.Round((double)value, 0);

        if (degree < 0)
            degree = 0;
        else if (degree > 360)
            degree = 360;

        return degree;
    }

    internal static object CoerceNotNegativeInt(DependencyObject d, object value)
    {
        // Shared by ShadowHoverMilliseconds. A negative value such as -200 becomes 0.
        int number = (int)value;

        if (number < 0)
            number = 0;

        return number;
    }

    internal static object CoerceNotNegativeDouble(DependencyObject d, object value)
    {
        // Rounds to two decimal places (Math.Round uses banker's rounding at midpoints), then
        // floors at zero. For example 3.456 becomes 3.46 and -1 becomes 0.
        double number = Math.Round((double)value, 2);

        if (number < 0)
            number = 0;

        return number;
    }

    #endregion

    //-------------------------------------------------------------------------
    #region Constructors
    //-------------------------------------------------------------------------
    static MaterialSkeletonCard()
    {
        // Makes WPF look up the default style keyed by this type instead of the Control style.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialSkeletonCard), new FrameworkPropertyMetadata(typeof(MaterialSkeletonCard)));
    }

    public MaterialSkeletonCard()
    {
        // Event wiring, loader creation and the first Refresh happen in these handlers rather than
        // in the constructor, because they need the visual tree and IsLoaded.
        Loaded += MaterialSkeletonCard_Loaded;
        Unloaded += MaterialSkeletonCard_Unloaded;
    }
    #endregion

    //-------------------------------------------------------------------------
    #region Events
    //-------------------------------------------------------------------------
    public event MaterialColumnChangedEventHandler? MaterialColumnChangedEvent;
    #endregion

    //-------------------------------------------------------------------------
    #region Methods
    //-------------------------------------------------------------------------

    protected override void OnStyleChanged(Style? oldStyle, Style? newStyle)
    {
        base.OnStyleChanged(oldStyle, newStyle);

        // A new style can supply different bindings or values, so Refresh re-caches the bindings
        // and reapplies the shadow and padding.
        Refresh();
    }

    protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
    {
        base.OnMouseEnter(e);

        // Skipped after a false leave, because the pointer never really exited and the shadow is
        // still in its hover state.
        if (ShowShadow && ShowHoverAnimation && _DidMouseReallyLeave)
            CreateAndStartAnimation(true);
    }

    protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs? e)
    {
        base.OnMouseLeave(e);

        // A null e counts as no decision, and _DidMouseReallyLeave keeps its last value.
        if (ShowShadow && ShowHoverAnimation && e is not null)
        {
            // PointToScreen requires the control to be attached to a presentation source. When it
            // is not, the leave is treated as real without testing the position.
            if (IsLoaded && PresentationSource.FromVisual(this) is not null)
            {
                Point mousePosition = PointToScreen(e.GetPosition(this));
                Rect screenBounds = new(PointToScreen(new Point(0, 0)), RenderSize);

                // Example: a card at screen X 100 with width 200 counts as left when the pointer X
                // is 110 or less, or 290 or more. A MouseLeave reported from the middle is treated
                // as false.
                if (mousePosition.X <= screenBounds.X + OFFSET || mousePosition.X >= screenBounds.Width + screenBounds.X - OFFSET || mousePosition.Y <= screenBounds.Y + OFFSET || mousePosition.Y >= screenBounds.Height + screenBounds.Y - OFFSET)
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
                _DidMouseReallyLeave = true;
            }
        }
    }

    /// <summary>
    /// Returning null turns off clipping to the layout slot, so nothing the control draws is cut at
    /// the slot edges.
    /// </summary>
    protected override Geometry? GetLayoutClip(Size layoutSlotSize) => null;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Each new template gets a fresh loader. Replacing LoadingContent disposes the old one
        // through OnLoadingContentChanged.
        CreateLoadingContent();
    }

    private void CreateLoadingContent()
    {
        // Binds to this card's MaterialSkeletonType, so changes on the card reach the loader.
        var loaderBinding = new Binding(nameof(MaterialSkeletonType))
        {
            Source = this
        };

        LoadingContent = new MaterialSkeletonLoader();

        BindingOperations.SetBinding(LoadingContent as MaterialSkeletonLoader, MaterialSkeletonLoader.SkeletonTypeProperty, loaderBinding);
    }

    private void MaterialSkeletonCard_Loaded(object sender, RoutedEventArgs e)
    {
        // Handlers are attached here, and in the change callbacks only when IsLoaded, so an
        // unloaded card holds no subscriptions on its column objects.
        AttachMaterialColumnsEvents(MaterialColumns);
        AttachMaterialColumnEvents(MaterialColumn);

        // Unloaded cleared the loader. When the template is not reapplied on the next load, it is
        // recreated here.
        if (LoadingContent is null)
            CreateLoadingContent();

        Refresh();
    }

    private void MaterialSkeletonCard_Unloaded(object sender, RoutedEventArgs e)
    {
        // Clearing LoadingContent disposes a disposable loader through OnLoadingContentChanged. A
        // new loader is created by the next OnApplyTemplate or Loaded.
        LoadingContent = null;

        DetatchMaterialColumnsEvents(MaterialColumns);
        DetatchMaterialColumnEvents(MaterialColumn);
    }

    private void MaterialColumns_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Keeps item subscriptions in step with the collection: removed items are unhooked and
        // added items hooked. This handler does not raise MaterialColumnChangedEvent itself.
        if (e.OldItems is not null)
        {
            foreach (MaterialColumn materialColumn in e.OldItems)
            {
                DetatchMaterialColumnEvents(materialColumn);
            }
        }

        if (e.NewItems is not null)
        {
            foreach (MaterialColumn materialColumn in e.NewItems)
            {
                AttachMaterialColumnEvents(materialColumn);
            }
        }
    }

    private void MaterialColumn_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any property change on a watched column, whether MaterialColumn or an item of
        // MaterialColumns, is reported as a general column change.
        MaterialColumnChanged();
    }

    private void MaterialColumnsChanged(MaterialColumns? oldValue, MaterialColumns? newValue)
    {
        // Detaching the old value runs even when not loaded. Unsubscribing a handler that was
        // never added has no effect.
        DetatchMaterialColumnsEvents(oldValue);

        if (IsLoaded)
            AttachMaterialColumnsEvents(newValue);

        MaterialColumnChanged();
    }

    private void MaterialColumnChanged(MaterialColumn? oldValue, MaterialColumn? newValue)
    {
        DetatchMaterialColumnEvents(oldValue);

        if (IsLoaded)
            AttachMaterialColumnEvents(newValue);

        MaterialColumnChanged();
    }

    private void AttachMaterialColumnsEvents(MaterialColumns? materialColumns)
    {
        if (materialColumns is not null)
        {
            // Subscribes to the collection and to each item already in it.
            // DetatchMaterialColumnsEvents mirrors this step for step.
            materialColumns.CollectionChanged += MaterialColumns_CollectionChanged;

            foreach (MaterialColumn materialColumn in materialColumns)
            {
                AttachMaterialColumnEvents(materialColumn);
            }
        }
    }

    private void DetatchMaterialColumnsEvents(MaterialColumns? materialColumns)
    {
        if (materialColumns is not null)
        {
            materialColumns.CollectionChanged -= MaterialColumns_CollectionChanged;

            foreach (MaterialColumn materialColumn in materialColumns)
            {
                DetatchMaterialColumnEvents(materialColumn);
            }
        }
    }

    private void AttachMaterialColumnEvents(MaterialColumn? materialColumn)
    {
        if (materialColumn is not null)
        {
            materialColumn.PropertyChanged += MaterialColumn_PropertyChanged;
        }
    }

    private void DetatchMaterialColumnEvents(MaterialColumn? materialColumn)
    {
        if (materialColumn is not null)
        {
            materialColumn.PropertyChanged -= MaterialColumn_PropertyChanged;
        }
    }

    private void Refresh()
    {
        // Arms the hover-in animation so the first enter after a refresh always animates.
        _DidMouseReallyLeave = true;

        // Captures local bindings before ShowShadowChanged and ParentBreakpointChanged may replace
        // them with plain values. Once replaced, GetBinding would return null.
        _CachedBackgroundBinding = BindingOperations.GetBinding(this, BackgroundProperty);
        // This caches the BorderThickness binding, and ShowShadowChanged puts it back on
        // BorderThicknessProperty.
        _CachedBorderThicknessBinding = BindingOperations.GetBinding(this, BorderThicknessProperty);
        _CachedPaddingBinding = BindingOperations.GetBinding(this, PaddingProperty);

        // The shadow is applied first, then padding. Both are no-ops while the control is not
        // loaded.
        ShowShadowChanged();
        PaddingMaterialThicknessesChanged();
    }

    private void ShowShadowChanged()
    {
        // Runs only while loaded, so early property changes wait for Refresh in Loaded.
        if (IsLoaded)
        {
            if (ShowShadow)
            {
                // Restoring the cached bindings undoes the local values that the no-shadow branch
                // wrote.
                if (_CachedBackgroundBinding is not null)
                    SetBinding(BackgroundProperty, _CachedBackgroundBinding);

                if (_CachedBorderThicknessBinding is not null)
                    SetBinding(BorderThicknessProperty, _CachedBorderThicknessBinding);

                // A new effect is created on each enable, so any running hover animation on the
                // old effect is dropped along with it.
                Effect = CreateShadow();
            }
            else
            {
                // A null background is first set to white so the white check below can clear it
                // again. A bound, non-null background is left untouched here.
                Background ??= new SolidColorBrush(System.Windows.Media.Colors.White);

                // The bindings are cached before the local assignments below, because assigning
                // Background or BorderThickness replaces a binding.
                _CachedBackgroundBinding = BindingOperations.GetBinding(this, BackgroundProperty);
                _CachedBorderThicknessBinding = BindingOperations.GetBinding(this, BorderThicknessProperty);

                // A white background, whether bound or just set, is cleared to null. Any other
                // colour or brush type stays.
                if ((Background as SolidColorBrush)?.Color == System.Windows.Media.Colors.White)
                    Background = null;

                // Assigning only when different avoids replacing a binding whose value already
                // matches.
                if (BorderThickness != _DefaultBorderThickness)
                    BorderThickness = _DefaultBorderThickness;

                Effect = null;
            }
        }
    }

    private void ShadowHoverMillisecondsChanged()
    {
        _ShadowHoverDuration = new Duration(TimeSpan.FromMilliseconds(ShadowHoverMilliseconds));
    }

    private void ShadowBlurRadiusChanged()
    {
        if (Effect is DropShadowEffect dropShadow)
        {
            // The live effect is updated in place. If the property does not hold the new value,
            // ShowShadowChanged rebuilds the shadow from the current settings. The other base
            // shadow callbacks follow the same pattern.
            dropShadow.BlurRadius = ShadowBlurRadius;

            if (dropShadow.BlurRadius != ShadowBlurRadius)
                ShowShadowChanged();
        }
    }

    private void ShadowOpacityChanged()
    {
        if (Effect is DropShadowEffect dropShadow)
        {
            dropShadow.Opacity = ShadowOpacity;

            if (dropShadow.Opacity != ShadowOpacity)
                ShowShadowChanged();
        }
    }

    private void ShadowDirectionChanged()
    {
        if (Effect is DropShadowEffect dropShadow)
        {
            dropShadow.Direction = ShadowDirection;

            if (dropShadow.Direction != ShadowDirection)
                ShowShadowChanged();
        }
    }

    private void ShadowDepthChanged()
    {
        if (Effect is DropShadowEffect dropShadow)
        {
            dropShadow.ShadowDepth = ShadowDepth;

            if (dropShadow.ShadowDepth != ShadowDepth)
                ShowShadowChanged();
        }
    }

    private void ShadowColorChanged()
    {
        // A null ShadowColor leaves the current effect colour unchanged. CreateShadow uses
        // Transparent in that case.
        if (Effect is DropShadowEffect dropShadow && ShadowColor is not null)
        {
            dropShadow.Color = ShadowColor.Color;

            if (dropShadow.Color != ShadowColor.Color)
                ShowShadowChanged();
        }
    }

    private void IsPaddingBasedOfBreakpointChanged()
    {
        // The binding is cached only when switching on, before ParentBreakpointChanged overwrites
        // Padding with a local value. Switching off restores whatever was cached.
        if (IsPaddingBasedOfBreakpoint)
            _CachedPaddingBinding = BindingOperations.GetBinding(this, PaddingProperty);

        // The breakpoint is recomputed from the visual tree on each call, rather than being
        // stored.
        MaterialSizes breakpoint = FindParentMaterialSize();
        ParentBreakpointChanged(breakpoint);
    }

    private void PaddingMaterialThicknessesChanged()
    {
        MaterialSizes breakpoint = FindParentMaterialSize();
        ParentBreakpointChanged(breakpoint);
    }

    private void CreateAndStartAnimation(bool isStarted)
    {
        // Runs only while loaded, with the shadow shown and the current Effect still a
        // DropShadowEffect. Otherwise nothing animates.
        if (IsLoaded && ShowShadow)
        {
            if (Effect is DropShadowEffect dropShadow)
            {
                Storyboard storyboard = new();

                //-------------------------------------------------------------
                #region Create animations
                //-------------------------------------------------------------
                if (ShadowBlurRadius != ShadowHoverBlurRadius)
                {
                    var blurAnimation = new DoubleAnimation()
                    {
                        Duration = _ShadowHoverDuration,
                        EasingFunction = ShadowHoverEasing,
                        From = dropShadow.BlurRadius,
                        To = isStarted ? ShadowHoverBlurRadius : ShadowBlurRadius,
                    };

                    Storyboard.SetTarget(blurAnimation, this);
                    // The path resolves through this card's Effect property to the shadow's own
                    // property, because the DropShadowEffect is not a named element the storyboard
                    // could target.
                    Storyboard.SetTargetProperty(blurAnimation, new PropertyPath("(Effect).BlurRadius"));

                    storyboard.Children.Add(blurAnimation);
                }

                if (ShadowOpacity != ShadowHoverOpacity)
                {
                    var opacityAnimation = new DoubleAnimation()
                    {
                        Duration = _ShadowHoverDuration,
                        EasingFunction = ShadowHoverEasing,
                        From = dropShadow.Opacity,
                        To = isStarted ? ShadowHoverOpacity : ShadowOpacity
                    };

                    Storyboard.SetTarget(opacityAnimation, this);
                    Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("(Effect).Opacity"));

                    storyboard.Children.Add(opacityAnimation);
                }

                if (ShadowDepth != ShadowHoverDepth)
                {
                    var depthAnimation = new DoubleAnimation()
                    {
                        Duration = _ShadowHoverDuration,
                        EasingFunction = ShadowHoverEasing,
                        From = dropShadow.ShadowDepth,
                        To = isStarted ? ShadowHoverDepth : ShadowDepth
                    };

                    Storyboard.SetTarget(depthAnimation, this);
                    Storyboard.SetTargetProperty(depthAnimation, new PropertyPath("(Effect).ShadowDepth"));

                    storyboard.Children.Add(depthAnimation);
                }

                if (ShadowDirection != ShadowHoverDirection)
                {
                    var directionAnimation = new DoubleAnimation()
                    {
                        Duration = _ShadowHoverDuration,
                        EasingFunction = ShadowHoverEasing,
                        From = dropShadow.Direction,
                        To = isStarted ? ShadowHoverDirection : ShadowDirection
                    };

                    Storyboard.SetTarget(directionAnimation, this);
                    Storyboard.SetTargetProperty(directionAnimation, new PropertyPath("(Effect).Direction"));

                    storyboard.Children.Add(directionAnimation);
                }

                // The colour is animated only when both brushes are set and their colours differ.
                if (ShadowColor is not null && ShadowHoverColor is not null && ShadowColor.Color != ShadowHoverColor.Color)
                {
                    var colorAnimation = new ColorAnimation()
                    {
                        Duration = _ShadowHoverDuration,
                        EasingFunction = ShadowHoverEasing,
                        From = dropShadow.Color,
                        To = isStarted ? ShadowHoverColor.Color : ShadowColor.Color
                    };

                    Storyboard.SetTarget(colorAnimation, this);
                    Storyboard.SetTargetProperty(colorAnimation, new PropertyPath("(Effect).Color"));

                    storyboard.Children.Add(colorAnimation);
                }
                #endregion

                // Skips an empty storyboard. For example, when all hover values equal the base
                // values, nothing runs.
                if (storyboard.Children.Count > 0)
                    storyboard.Begin();
            }
        }
    }

    private DropShadowEffect CreateShadow()
    {
        // Quality rendering bias is chosen on every shadow. A missing ShadowColor gives a
        // transparent, invisible shadow.
        return new()
        {
            BlurRadius = ShadowBlurRadius,
            Opacity = ShadowOpacity,
            ShadowDepth = ShadowDepth,
            Direction = ShadowDirection,
            Color = ShadowColor is not null ? ShadowColor.Color : System.Windows.Media.Colors.Transparent,
            RenderingBias = RenderingBias.Quality
        };
    }

    private MaterialSizes FindParentMaterialSize()
    {
        MaterialSizes breakpoint = default;

        // The search starts at the card itself and climbs the visual tree. It stops at the first
        // MaterialGrid with a current breakpoint, or at the root, where it returns
        // default(MaterialSizes).
        DependencyObject? parent = this;
        while (parent is not null)
        {
            if (parent is MaterialGrid grid && grid.CurrentMaterialBreakpoint is not null)
            {
                breakpoint = grid.CurrentMaterialBreakpoint.MaterialSize;
                break;
            }

            parent = VisualTreeHelper.GetParent(parent);
        }

        return breakpoint;
    }

    public int GetMaterialColumnColumns(MaterialSizes materialSize, out bool isSizeOverwritten)
    {
        // A null column falls back to the maximum column count for the size. The two offset
        // getters below fall back to 0.
        MaterialColumn? materialColumn = GetMaterialColumn(materialSize, out isSizeOverwritten);

        return materialColumn is null ? MaterialColumn.GetMaxColumns(materialSize) : materialColumn.Columns;
    }

    public int GetMaterialColumnLeftOffset(MaterialSizes materialSize, out bool isSizeOverwritten)
    {
        MaterialColumn? materialColumn = GetMaterialColumn(materialSize, out isSizeOverwritten);

        return materialColumn is null ? 0 : materialColumn.LeftOffset;
    }

    public int GetMaterialColumnRightOffset(MaterialSizes materialSize, out bool isSizeOverwritten)
    {
        MaterialColumn? materialColumn = GetMaterialColumn(materialSize, out isSizeOverwritten);

        return materialColumn is null ? 0 : materialColumn.RightOffset;
    }

    public MaterialColumn GetMaterialColumn(MaterialSizes materialSize, out bool isSizeOverwritten)
    {
        isSizeOverwritten = false;
        MaterialColumn materialColumn = MaterialColumn;

        if (MaterialColumns is not null)
        {
            // The first MaterialColumns entry for the requested size wins over MaterialColumn.
            // isSizeOverwritten tells the caller which source was used.
            MaterialColumn? overwritenMaterialColumn = MaterialColumns.FirstOrDefault(p => p.MaterialSize == materialSize);

            if (overwritenMaterialColumn is not null)
            {
                materialColumn = overwritenMaterialColumn;
                isSizeOverwritten = true;
            }
        }

        // The result can be null when MaterialColumn is unset and no entry matches. The three Get…
        // helpers above handle that case.
        return materialColumn;
    }

    /// <summary>
    /// The event argument always carries MaterialColumn, even when the change came from an entry in
    /// MaterialColumns.
    /// </summary>
    public void MaterialColumnChanged() => MaterialColumnChangedEvent?.Invoke(this, new MaterialColumnChangedEventArgs(MaterialColumn));

    public void ParentBreakpointChanged(MaterialSizes materialSize)
    {
        // This needs a presentation source as well as IsLoaded. A call made before the card is
        // attached leaves Padding unchanged.
        if (IsLoaded && PresentationSource.FromVisual(this) is not null)
        {
            if (IsPaddingBasedOfBreakpoint)
            {
                MaterialThickness? materialThickness = PaddingMaterialThicknesses?.FindMaterialThicknessOrDefault(materialSize);

                // Built-in padding for each size when no override is found. XLarge gets 24 and
                // XSmall gets 2 on each side. Any other size gets a default MaterialThickness.
                materialThickness ??= materialSize switch
                {
                    MaterialSizes.XSmall => new MaterialThickness(materialSize, 2),
                    MaterialSizes.Small => new MaterialThickness(materialSize, 4),
                    MaterialSizes.Medium => new MaterialThickness(materialSize, 8),
                    MaterialSizes.Large => new MaterialThickness(materialSize, 16),
                    MaterialSizes.XLarge => new MaterialThickness(materialSize, 24),
                    _ => new MaterialThickness()
                };

                // Negative sides are clamped to zero before conversion. For example Left -4 and
                // Top 8 give a padding of 0, 8 and so on.
                if (materialThickness.Left < 0)
                    materialThickness.Left = 0;
                if (materialThickness.Top < 0)
                    materialThickness.Top = 0;
                if (materialThickness.Right < 0)
                    materialThickness.Right = 0;
                if (materialThickness.Bottom < 0)
                    materialThickness.Bottom = 0;

                // A local assignment replaces any Padding binding. The else branch restores the
                // one cached when padding by breakpoint was off.
                Padding = new Thickness(materialThickness.Left, materialThickness.Top, materialThickness.Right, materialThickness.Bottom);
            }
            else
            {
                if (_CachedPaddingBinding is not null)
                    SetBinding(PaddingProperty, _CachedPaddingBinding);
            }
        }
    }
    #endregion
}
