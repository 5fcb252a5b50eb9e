/*
 * Splits a card's area between a side drawer and the main content, and shows, hides or slides the
 * drawer according to a drawer type and an open flag. Content assigned through Child is kept in
 * _ActualChild and wrapped in a DrawerGrid, which becomes the real child. DrawerView and MiniView
 * are added to that grid above the content, or into a MiniVariantGrid when the type is
 * MiniVariant. Property-changed callbacks forward to instance methods: type and side changes
 * rebuild columns and placement only once the control is loaded and shown, and IsOpen changes run
 * a storyboard chosen by the type. Visibility is always changed through storyboards, and the
 * cached _AnimationTimeSpan sets how long each animation takes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse3.Material.WPF;

/// <summary>
/// Derives from MaterialCard, so the drawer is itself a card whose single child slot ends up
/// holding the DrawerGrid built by RefreshChild.
/// </summary>
public class MaterialDrawer : MaterialCard
{
    /// <summary>
    /// The content element the caller assigned to Child. base.Child holds the DrawerGrid that wraps
    /// it, so this field is how the content is found again to move or replace it.
    /// </summary>
    private UIElement _ActualChild;
    /// <summary>
    /// AnimationMilliseconds converted once to a TimeSpan by AnimationMillisecondsChanged. Every
    /// animation reads it from here rather than from the property.
    /// </summary>
    private TimeSpan _AnimationTimeSpan;
    /// <summary>
    /// Inner grid that holds DrawerView and MiniView while the type is MiniVariant, so the pair
    /// sits in one drawer column and is resized as one. It is null before
    /// InitializeMiniVariantChild runs and after CleanupMiniVariantChild clears it.
    /// </summary>
    private MiniVariantGrid _MiniVariantGrid;

    /// <summary>
    /// The default is Permanent. The callback receives the old type so MaterialDrawerTypeChanged
    /// knows whether MiniVariant layout must be undone.
    /// </summary>
    public static readonly DependencyProperty MaterialDrawerTypeProperty =
        DependencyProperty.Register(nameof(MaterialDrawerType), typeof(MaterialDrawerTypes), typeof(MaterialDrawer),
            new PropertyMetadata(MaterialDrawerTypes.Permanent, OnMaterialDrawerTypeChanged)
        );

    /// <summary>
    /// The default is Left. A side change swaps the column order, the shadow direction and the edge
    /// a Temporary drawer aligns to.
    /// </summary>
    public static readonly DependencyProperty MaterialDrawerSidesProperty =
        DependencyProperty.Register(nameof(MaterialDrawerSide), typeof(MaterialDrawerSides), typeof(MaterialDrawer),
            new PropertyMetadata(MaterialDrawerSides.Left, OnMaterialDrawerSideChanged)
        );

    public static readonly DependencyProperty DrawerViewProperty =
        DependencyProperty.Register(nameof(DrawerView), typeof(MaterialCard), typeof(MaterialDrawer),
            new PropertyMetadata(null, OnDrawerViewPropertyChanged)
        );

    public static readonly DependencyProperty MiniViewProperty =
        DependencyProperty.Register(nameof(MiniView), typeof(MaterialCard), typeof(MaterialDrawer),
            new PropertyMetadata(null, OnMiniViewChanged)
        );

    /// <summary>
    /// Registered under the name DrawerWidth. It is the width of DrawerView when shown and the
    /// distance a Temporary drawer slides.
    /// </summary>
    public static readonly DependencyProperty ChildWidthProperty =
        DependencyProperty.Register(nameof(DrawerWidth), typeof(double), typeof(MaterialDrawer),
            new PropertyMetadata(0d, OnDrawerWidthChanged, CoerceNotNegativeDouble)
        );

    /// <summary>
    /// Registered under the name MiniWidth. It is the width MiniView gets and the width the
    /// MiniVariant inner grid grows to when closed.
    /// </summary>
    public static readonly DependencyProperty ClosedWidthProperty =
        DependencyProperty.Register(nameof(MiniWidth), typeof(double), typeof(MaterialDrawer),
            new PropertyMetadata(0d, OnMiniWidthChanged, CoerceNotNegativeDouble)
        );

    /// <summary>
    /// Length of one animation step. MiniVariant chains two steps, so its full switch takes twice
    /// this.
    /// </summary>
    public static readonly DependencyProperty AnimationMillisecondsProperty =
        DependencyProperty.Register(nameof(AnimationMilliseconds), typeof(int), typeof(MaterialDrawer),
            new PropertyMetadata(0, OnAnimationMillisecondsChanged, CoerceNotNegativeInt)
        );

    /// <summary>
    /// Has no changed callback: the easing is read each time an animation is built, so a new value
    /// applies from the next open or close.
    /// </summary>
    public static readonly DependencyProperty AnimationEasingProperty =
        DependencyProperty.Register(nameof(AnimationEasing), typeof(IEasingFunction), typeof(MaterialDrawer),
            new PropertyMetadata(null)
        );

    /// <summary>
    /// Binds two-way by default, and every write passes through CoerceIsOpen before OnIsOpenChanged
    /// sees the result.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(MaterialDrawer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged, CoerceIsOpen)
        );

    public MaterialDrawerTypes MaterialDrawerType
    {
        get { return (MaterialDrawerTypes) GetValue(MaterialDrawerTypeProperty); }
        set { SetValue(MaterialDrawerTypeProperty, value); }
    }

    public MaterialDrawerSides MaterialDrawerSide
    {
        get { return (MaterialDrawerSides) GetValue(MaterialDrawerSidesProperty); }
        set { SetValue(MaterialDrawerSidesProperty, value); }
    }

    public MaterialCard DrawerView
    {
        get { return (MaterialCard) GetValue(DrawerViewProperty); }
        set { SetValue(DrawerViewProperty, value); }
    }

    public MaterialCard MiniView
    {
        get { return (MaterialCard) GetValue(MiniViewProperty); }
        set { SetValue(MiniViewProperty, value); }
    }

    public double DrawerWidth
    {
        get { return (double) GetValue(ChildWidthProperty); }
        set { SetValue(ChildWidthProperty, value); }
    }

    public double MiniWidth
    {
        get { return (double) GetValue(ClosedWidthProperty); }
        set { SetValue(ClosedWidthProperty, value); }
    }
        
    public int AnimationMilliseconds
    {
        get { return (int) GetValue(AnimationMillisecondsProperty); }
        set { SetValue(AnimationMillisecondsProperty, value); }
    }

    public IEasingFunction AnimationEasing
    {
        get { return (IEasingFunction) GetValue(AnimationEasingProperty); }
        set { SetValue(AnimationEasingProperty, value); }
    }

    public bool IsOpen
    {
        get { return (bool) GetValue(IsOpenProperty); }
        set { SetValue(IsOpenProperty, value); }
    }

    /// <summary>
    /// Each static callback below checks the target type and forwards to the matching instance
    /// method, where the instance state is available.
    /// </summary>
    private static void OnMaterialDrawerTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialDrawer drawer)
        {
            drawer.MaterialDrawerTypeChanged((MaterialDrawerTypes) e.OldValue);
        }
    }

    private static void OnMaterialDrawerSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialDrawer drawer)
        {
            drawer.MaterialDrawerSideChanged();
        }
    }

    private static void OnDrawerViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialDrawer drawer)
        {
            // The true flag gives DrawerView the open role in Refresh. MiniView's callback below
            // passes false.
            drawer.AddAndRemoveChild(e.OldValue as MaterialCard, e.NewValue as MaterialCard, true);
        }
    }

    private static void OnMiniViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialDrawer drawer)
        {
            drawer.AddAndRemoveChild(e.OldValue as MaterialCard, e.NewValue as MaterialCard, false);
        }
    }

    private static void OnDrawerWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialDrawer drawer)
        {
            drawer.DrawerWidthChanged();
        }
    }

    private static void OnMiniWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialDrawer drawer)
        {
            drawer.MiniWidthChanged();
        }
    }
        
    private static void OnAnimationMillisecondsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialDrawer drawer)
        {
            drawer.AnimationMillisecondsChanged();
        }
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialDrawer drawer)
        {
            drawer.IsOpenChanged();
        }
    }

    /// <summary>
    /// A Permanent drawer cannot be closed: any false written to IsOpen is coerced back to true.
    /// Because IsOpen binds two-way by default, a bound source that sets false reads true again.
    /// </summary>
    private static object CoerceIsOpen(DependencyObject d, object value)
    {
        var result = (bool) value;

        if (result == false)
        {
            if (d is MaterialDrawer drawer && drawer.MaterialDrawerType == MaterialDrawerTypes.Permanent)
            {
                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Reading Child returns the DrawerGrid wrapper, not the element that was assigned. Writing
    /// hands the value to RefreshChild, which places it inside the grid; assigning null leaves
    /// everything unchanged.
    /// </summary>
    public override UIElement Child
    {
        get
        {
            return base.Child;
        }
        set
        {
            RefreshChild(value);
        }
    }

    /// <summary>
    /// Points the default style key at this type, so the theme style for MaterialDrawer is applied
    /// rather than the one for MaterialCard.
    /// </summary>
    static MaterialDrawer()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(MaterialDrawer),
            new FrameworkPropertyMetadata(typeof(MaterialDrawer))
        );
    }

    public MaterialDrawer()
    {
        // Changed callbacks do not run for a property's default value, so the cached TimeSpan is
        // synced here with the default of 0 milliseconds.
        AnimationMillisecondsChanged();
    }

    /// <summary>
    /// Moves the layout from the old type to the new one, and does nothing before the control is
    /// loaded and has a presentation source. Leaving MiniVariant empties and removes the inner
    /// grid. Entering MiniVariant builds a new inner grid and moves DrawerView into it.
    /// </summary>
    private void MaterialDrawerTypeChanged(MaterialDrawerTypes oldType)
    {
        if (IsLoaded && PresentationSource.FromVisual(this) != null)
        {
            if (oldType == MaterialDrawerTypes.MiniVariant)
            {
                CleanupMiniVariantChild(Child as DrawerGrid);
                // MaterialDrawerType already holds the new type here. AddAndRemoveChild therefore
                // puts DrawerView directly into the DrawerGrid, not into the inner grid that
                // cleanup has just removed.
                AddAndRemoveChild(null, DrawerView, true);
            }
            else
            {
                Refresh(DrawerView, true);
            }

            if (MaterialDrawerType == MaterialDrawerTypes.MiniVariant)
            {
                Refresh(MiniView, false);
                InitializeMiniVariantChild(Child as DrawerGrid);
            }

            // This is the same element as _ActualChild, so RefreshChild neither removes nor
            // re-adds it. It only rebuilds the columns (Temporary clears them) and resets the
            // content's column.
            RefreshChild(_ActualChild);
        }
    }

    /// <summary>
    /// Rearranges the layout for the new side, and only once the control is loaded and has a
    /// presentation source.
    /// </summary>
    private void MaterialDrawerSideChanged()
    {
        if (IsLoaded && PresentationSource.FromVisual(this) != null)
        {
            // The columns are rebuilt in the new order first, so the column indexes set below
            // refer to the right columns.
            SetUpDrawerGridColumns(Child as DrawerGrid);

            Grid.SetColumn(_ActualChild, GetChildColumn());

            // The shadow direction follows the side, so the shadow keeps falling toward the
            // content.
            SetStyle(DrawerView);
            SetStyle(MiniView);

            if (MaterialDrawerType == MaterialDrawerTypes.MiniVariant)
            {
                // In MiniVariant the inner grid takes the drawer column, while both views stay in
                // column 0 inside it.
                Grid.SetColumn(_MiniVariantGrid, GetDrawerColumn());
                Grid.SetColumn(DrawerView, 0);
                Grid.SetColumn(MiniView, 0);
            }
            else
            {
                // Refresh sets the drawer column and, for Temporary, the edge it aligns to and
                // slides off when closed.
                Refresh(DrawerView, true);
            }
        }
    }

    /// <summary>
    /// Moves a view card out of and into the layout when DrawerView or MiniView is replaced; isOpen
    /// is the card's role for Refresh. Nothing happens while Child is not yet a DrawerGrid, that is
    /// before content has been assigned. In MiniVariant with an inner grid the cards live there;
    /// otherwise they live directly in the DrawerGrid.
    /// </summary>
    private void AddAndRemoveChild(MaterialCard oldChild, MaterialCard newChild, bool isOpen)
    {
        if (Child is DrawerGrid drawerGrid && drawerGrid.Children != null)
        {
            if (oldChild != null)
            {
                RemoveLogicalChild(oldChild);
                if (_MiniVariantGrid != null && MaterialDrawerType == MaterialDrawerTypes.MiniVariant)
                {
                    _MiniVariantGrid.Children?.Remove(oldChild);
                }
                else
                {
                    drawerGrid.Children.Remove(oldChild);
                }
            }

            if (newChild != null)
            {
                SetStyle(newChild);
                // Z-index 1 keeps a drawer card above the content, which gets 0. This matters in
                // Temporary, where both share one cell.
                Panel.SetZIndex(newChild, 1);
                Refresh(newChild, isOpen);

                if (_MiniVariantGrid != null && MaterialDrawerType == MaterialDrawerTypes.MiniVariant)
                {
                    _MiniVariantGrid.Children.Add(newChild);
                }
                else
                {
                    drawerGrid.Children.Add(newChild);
                }
            }
        }
    }

    private void DrawerWidthChanged()
    {
        // Refresh reapplies the width for the current type. In Persistent a closed drawer
        // therefore keeps width 0, while an open one takes the new width at once.
        Refresh(DrawerView, true);
    }

    private void MiniWidthChanged()
    {
        // Only MiniView's own width is set here. The inner grid's width changes only through
        // AnimateMiniVariant.
        if (MiniView != null)
        {
            MiniView.Width = MiniWidth;
        }
    }
        
    private void AnimationMillisecondsChanged()
    {
        // For example, 250 gives a 250 ms span. MiniVariant uses it twice in a row when loaded, so
        // its switch then takes 500 ms.
        _AnimationTimeSpan = TimeSpan.FromMilliseconds(AnimationMilliseconds);
    }

    private void IsOpenChanged()
    {
        switch (MaterialDrawerType)
        {
            case MaterialDrawerTypes.MiniVariant:
                AnimateMiniVariant();
                break;
            case MaterialDrawerTypes.Persistent:
                AnimatePersistent();
                break;
            case MaterialDrawerTypes.Permanent:
                // Permanent keeps the drawer visible on every change, since coercion holds IsOpen at
                // true.
                AnimateVisibility(DrawerView, Visibility.Visible);
                break;
            case MaterialDrawerTypes.Temporary:
                AnimateTemporary();
                break;
        }
    }

    /// <summary>
    /// Places the content element inside the DrawerGrid, creating the grid the first time
    /// base.Child is null.
    /// </summary>
    private void RefreshChild(UIElement child)
    {
        if (child != null)
        {
            var isNewDrawerGrid = false;
            DrawerGrid drawerGrid;
            if (Child == null)
            {
                drawerGrid = new DrawerGrid();
                isNewDrawerGrid = true;
            }
            else
            {
                drawerGrid = Child as DrawerGrid;
            }

            SetUpDrawerGridColumns(drawerGrid);
            // A different element already in place is taken out of the grid and the logical tree.
            // Setting the same element again skips this and the add below, and only refreshes its
            // column.
            if (_ActualChild != null && _ActualChild != child)
            {
                if (drawerGrid?.Children != null)
                {
                    RemoveLogicalChild(_ActualChild);
                    drawerGrid.Children.Remove(_ActualChild);
                    _ActualChild = null;
                }
            }

            if (_ActualChild == null)
            {
                _ActualChild = child;
                // Z-index 0 keeps the content below the drawer cards, which get 1.
                Panel.SetZIndex(_ActualChild, 0);
                drawerGrid.Children.Add(_ActualChild);
            }

            Grid.SetColumn(_ActualChild, GetChildColumn());

            // A new grid is assigned to base.Child only after its columns, its content and, in
            // MiniVariant, its inner grid are in place.
            if (isNewDrawerGrid)
            {
                if (MaterialDrawerType == MaterialDrawerTypes.MiniVariant)
                {
                    InitializeMiniVariantChild(drawerGrid);
                }

                base.Child = drawerGrid;
            }
        }
    }

    /// <summary>
    /// Applies the current type's layout to one view card without animating width or position.
    /// isOpen is the card's role: true for DrawerView, false for MiniView. Visibility goes through
    /// AnimateVisibility; width, alignment and transform are set directly.
    /// </summary>
    private void Refresh(MaterialCard newChild, bool isOpen)
    {
        if (newChild != null)
        {
            Grid.SetColumn(newChild, GetDrawerColumn());

            switch (MaterialDrawerType)
            {
                case MaterialDrawerTypes.MiniVariant:

                    newChild.HorizontalAlignment = HorizontalAlignment.Stretch;
                    newChild.RenderTransformOrigin = new Point(0, 0);
                    newChild.RenderTransform = Transform.Identity;

                    // A card is shown when its role matches IsOpen. With IsOpen false, MiniView
                    // (role false) is Visible and DrawerView (role true) is Collapsed; with IsOpen
                    // true it is the reverse.
                    AnimateVisibility(newChild, IsOpen && isOpen || !IsOpen && !isOpen ? Visibility.Visible : Visibility.Collapsed);

                    // DrawerView takes DrawerWidth and MiniView takes MiniWidth, whatever IsOpen
                    // is.
                    newChild.Width = isOpen ? DrawerWidth : MiniWidth;
                    break;
                case MaterialDrawerTypes.Temporary:

                    // Temporary has no columns, so the card overlays the content and aligns to the
                    // chosen edge instead.
                    newChild.HorizontalAlignment = MaterialDrawerSide == MaterialDrawerSides.Left ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                    newChild.RenderTransformOrigin = new Point(0.5, 0.5);
                    newChild.Width = DrawerWidth;

                    if (IsOpen)
                    {
                        AnimateVisibility(newChild, Visibility.Visible);
                        newChild.RenderTransform = new TranslateTransform(0, 0);
                    }
                    else
                    {
                        AnimateVisibility(newChild, Visibility.Collapsed);
                        // When closed, the card is moved one drawer width past its edge. With
                        // DrawerWidth 250, X is -250 on the Left side and +250 on the Right side.
                        // AnimateTemporary needs this TranslateTransform to animate from.
                        newChild.RenderTransform = new TranslateTransform(MaterialDrawerSide == MaterialDrawerSides.Left ? -DrawerWidth : DrawerWidth, 0);
                    }
                    break;
                case MaterialDrawerTypes.Persistent:

                    newChild.HorizontalAlignment = HorizontalAlignment.Stretch;
                    newChild.RenderTransformOrigin = new Point(0, 0);
                    newChild.RenderTransform = Transform.Identity;

                    if (IsOpen)
                    {
                        AnimateVisibility(newChild, Visibility.Visible);
                        newChild.Width = DrawerWidth;
                    }
                    else
                    {
                        AnimateVisibility(newChild, Visibility.Collapsed);
                        // Width 0 shrinks the drawer's Auto column to nothing, so the star column
                        // gives all the space to the content.
                        newChild.Width = 0;
                    }

                    break;
                case MaterialDrawerTypes.Permanent:

                    // In this branch Permanent ignores both IsOpen and the role: the card is shown
                    // at DrawerWidth.
                    newChild.HorizontalAlignment = HorizontalAlignment.Stretch;
                    newChild.RenderTransformOrigin = new Point(0, 0);
                    newChild.RenderTransform = Transform.Identity;

                    AnimateVisibility(newChild, Visibility.Visible);
                    newChild.Width = DrawerWidth;
                    break;
            }
        }
    }

    /// <summary>
    /// Moves DrawerView from the parent grid into a new inner grid, adds MiniView to it, and puts
    /// the inner grid in the drawer column. It does nothing while an inner grid already exists or
    /// when no parent grid is given.
    /// </summary>
    private void InitializeMiniVariantChild(DrawerGrid parent)
    {
        if (_MiniVariantGrid == null)
        {
            if (parent?.Children != null)
            {
                _MiniVariantGrid = new MiniVariantGrid();
                if (DrawerView != null)
                {
                    RemoveLogicalChild(DrawerView);
                    parent.Children.Remove(DrawerView);
                    _MiniVariantGrid.Children.Add(DrawerView);
                }

                if (MiniView != null)
                {
                    _MiniVariantGrid.Children.Add(MiniView);
                }

                Grid.SetColumn(_MiniVariantGrid, GetDrawerColumn());
                parent.Children.Add(_MiniVariantGrid);
            }
        }
    }

    /// <summary>
    /// Reverses InitializeMiniVariantChild: both cards leave the inner grid, then the inner grid
    /// leaves the parent. The field is reset to null only when a parent grid is given.
    /// </summary>
    private void CleanupMiniVariantChild(DrawerGrid parent)
    {
        if (_MiniVariantGrid != null)
        {
            if (_MiniVariantGrid.Children != null)
            {
                if (DrawerView != null)
                {
                    RemoveLogicalChild(DrawerView);
                    _MiniVariantGrid.Children.Remove(DrawerView);
                }

                if (MiniView != null)
                {
                    RemoveLogicalChild(MiniView);
                    _MiniVariantGrid.Children.Remove(MiniView);
                }
            }

            if (parent?.Children != null)
            {
                RemoveLogicalChild(_MiniVariantGrid);
                parent.Children.Remove(_MiniVariantGrid);
                _MiniVariantGrid = null;
            }
        }
    }

    /// <summary>
    /// Every type except Temporary gets two columns, an Auto column for the drawer and a star
    /// column for the content, ordered by side: Left gives drawer then content, Right gives content
    /// then drawer. Temporary clears all columns, so drawer and content share one cell. Existing
    /// columns are replaced in place, since this method only ever leaves zero or two of them.
    /// </summary>
    private void SetUpDrawerGridColumns(DrawerGrid drawerGrid)
    {
        if (drawerGrid?.ColumnDefinitions != null)
        {
            if (!drawerGrid.ColumnDefinitions.IsReadOnly)
            {
                if (MaterialDrawerType != MaterialDrawerTypes.Temporary)
                {
                    if (drawerGrid.ColumnDefinitions.Count == 0)
                    {
                        if (MaterialDrawerSide == MaterialDrawerSides.Left)
                        {
                            drawerGrid.ColumnDefinitions.Add(CreateDrawerColumnDefinition());
                            drawerGrid.ColumnDefinitions.Add(CreateChildColumnDefinition());
                        }
                        else
                        {
                            drawerGrid.ColumnDefinitions.Add(CreateChildColumnDefinition());
                            drawerGrid.ColumnDefinitions.Add(CreateDrawerColumnDefinition());
                        }
                    }
                    else
                    {
                        if (MaterialDrawerSide == MaterialDrawerSides.Left)
                        {
                            drawerGrid.ColumnDefinitions[0] = CreateDrawerColumnDefinition();
                            drawerGrid.ColumnDefinitions[1] = CreateChildColumnDefinition();
                        }
                        else
                        {
                            drawerGrid.ColumnDefinitions[0] = CreateChildColumnDefinition();
                            drawerGrid.ColumnDefinitions[1] = CreateDrawerColumnDefinition();
                        }
                    }
                }
                else
                {
                    drawerGrid.ColumnDefinitions.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Switches between the full and mini views in three stages: it shrinks the inner grid to zero,
    /// swaps which view is visible, then grows the grid to the new width. With
    /// AnimationMilliseconds 300, the shrink runs from 0 to 300 ms, the swap lands at 300 ms, and
    /// the growth to DrawerWidth or MiniWidth runs from 300 to 600 ms.
    /// </summary>
    private void AnimateMiniVariant()
    {
        var storyboard = new Storyboard();
        // Before load every stage has zero length, so the views and the width jump straight to
        // their final state.
        var currentAnimationTimeSpan = IsLoaded ? _AnimationTimeSpan : TimeSpan.Zero;

        if (DrawerView != null)
        {
            var drawerViewVisibilityAnimation = new ObjectAnimationUsingKeyFrames
            {
                BeginTime = currentAnimationTimeSpan,
                Duration = TimeSpan.Zero,
                KeyFrames = new ObjectKeyFrameCollection
                {
                    new DiscreteObjectKeyFrame
                    {
                        // DrawerView is shown when open and MiniView when closed. Both switch at
                        // the end of the shrink, while the grid is at width zero.
                        Value = IsOpen ? Visibility.Visible : Visibility.Collapsed,
                        KeyTime = KeyTime.FromPercent(1)
                    }
                }
            };

            Storyboard.SetTarget(drawerViewVisibilityAnimation, DrawerView);
            Storyboard.SetTargetProperty(drawerViewVisibilityAnimation, new PropertyPath(VisibilityProperty));

            storyboard.Children.Add(drawerViewVisibilityAnimation);
        }

        if (MiniView != null)
        {
            var miniViewVisibilityAnimation = new ObjectAnimationUsingKeyFrames
            {
                BeginTime = currentAnimationTimeSpan,
                Duration = TimeSpan.Zero,
                KeyFrames = new ObjectKeyFrameCollection
                {
                    new DiscreteObjectKeyFrame
                    {
                        Value = IsOpen ? Visibility.Collapsed : Visibility.Visible,
                        KeyTime = KeyTime.FromPercent(1)
                    }
                }
            };

            Storyboard.SetTarget(miniViewVisibilityAnimation, MiniView);
            Storyboard.SetTargetProperty(miniViewVisibilityAnimation, new PropertyPath(VisibilityProperty));

            storyboard.Children.Add(miniViewVisibilityAnimation);
        }

        if (_MiniVariantGrid != null)
        {
            // Starts from the current rendered width, so a switch made during a running one
            // shrinks from wherever the grid is. Acceleration 0.7 and deceleration 0.3 add up to
            // 1, the most WPF accepts: the width speeds up for the first 70% of the run and slows
            // over the last 30%.
            var miniVariantShrinkAnimation = new DoubleAnimation
            {
                Duration = currentAnimationTimeSpan,
                From = _MiniVariantGrid.ActualWidth,
                To = 0,
                EasingFunction = AnimationEasing,
                AccelerationRatio = 0.7,
                DecelerationRatio = 0.3
            };

            Storyboard.SetTarget(miniVariantShrinkAnimation, _MiniVariantGrid);
            Storyboard.SetTargetProperty(miniVariantShrinkAnimation, new PropertyPath(WidthProperty));

            storyboard.Children.Add(miniVariantShrinkAnimation);

            // Both width animations target the same property in one storyboard. The grow stage
            // takes over at the moment the shrink stage ends.
            var miniVariantGrowAnimation = new DoubleAnimation
            {
                BeginTime = currentAnimationTimeSpan,
                Duration = currentAnimationTimeSpan,
                From = 0,
                To = IsOpen ? DrawerWidth : MiniWidth,
                EasingFunction = AnimationEasing,
                AccelerationRatio = 0.7,
                DecelerationRatio = 0.3
            };

            Storyboard.SetTarget(miniVariantGrowAnimation, _MiniVariantGrid);
            Storyboard.SetTargetProperty(miniVariantGrowAnimation, new PropertyPath(WidthProperty));

            storyboard.Children.Add(miniVariantGrowAnimation);
        }

        if (storyboard.Children != null && storyboard.Children.Count > 0)
        {
            storyboard.Begin(this);
        }
    }

    /// <summary>
    /// Opens by showing DrawerView at once and growing its width from 0 to DrawerWidth. Closes by
    /// shrinking the width from DrawerWidth to 0 and collapsing the card only when the shrink ends,
    /// so it stays visible while it narrows. The cached span is used whether or not the control is
    /// loaded.
    /// </summary>
    private void AnimatePersistent()
    {
        if (DrawerView != null)
        {
            var storyboard = new Storyboard();
            double fromValue;
            double toValue;
            Visibility toVisibility;
            TimeSpan beginTime;

            if (IsOpen)
            {
                beginTime = TimeSpan.Zero;
                toVisibility = Visibility.Visible;
                fromValue = 0;
                toValue = DrawerWidth;
            }
            else
            {
                beginTime = _AnimationTimeSpan;
                toVisibility = Visibility.Collapsed;
                fromValue = DrawerWidth;
                toValue = 0;
            }

            var visibilityAnimation = new ObjectAnimationUsingKeyFrames
            {
                BeginTime = beginTime,
                Duration = TimeSpan.Zero,
                KeyFrames = new ObjectKeyFrameCollection
                {
                    new DiscreteObjectKeyFrame
                    {
                        Value = toVisibility,
                        KeyTime = KeyTime.FromPercent(1)
                    }
                }
            };

            Storyboard.SetTarget(visibilityAnimation, DrawerView);
            Storyboard.SetTargetProperty(visibilityAnimation, new PropertyPath(VisibilityProperty));

            storyboard.Children.Add(visibilityAnimation);

            var storyboardAnimation = new DoubleAnimation
            {
                Duration = _AnimationTimeSpan,
                From = fromValue,
                To = toValue,
                EasingFunction = AnimationEasing,
                AccelerationRatio = 0.7,
                DecelerationRatio = 0.3
            };

            Storyboard.SetTarget(storyboardAnimation, DrawerView);
            Storyboard.SetTargetProperty(storyboardAnimation, new PropertyPath(WidthProperty));

            storyboard.Children.Add(storyboardAnimation);

            if (storyboard.Children != null && storyboard.Children.Count > 0)
            {
                storyboard.Begin();
            }
        }
    }

    /// <summary>
    /// Slides DrawerView along X from the transform's current X: to 0 when opening, or to one
    /// drawer width past its edge when closing. Nothing runs unless RenderTransform is a
    /// TranslateTransform, which Refresh sets only for Temporary. Opening shows the card first;
    /// closing collapses it when the slide ends.
    /// </summary>
    private void AnimateTemporary()
    {
        if (DrawerView != null)
        {
            var storyboard = new Storyboard();
            var currentRenderTransform = DrawerView.RenderTransform as TranslateTransform;
            if (currentRenderTransform != null)
            {
                var fromValue = currentRenderTransform.X;
                double toValue;
                Visibility toVisibility;
                TimeSpan beginTime;

                if (IsOpen)
                {
                    beginTime = TimeSpan.Zero;
                    toVisibility = Visibility.Visible;
                    toValue = 0;
                }
                else
                {
                    beginTime = _AnimationTimeSpan;
                    toVisibility = Visibility.Collapsed;
                    toValue = MaterialDrawerSide == MaterialDrawerSides.Left ? -DrawerWidth : DrawerWidth;
                }

                var visibilityAnimation = new ObjectAnimationUsingKeyFrames()
                {
                    BeginTime = beginTime,
                    Duration = TimeSpan.Zero,
                    KeyFrames = new ObjectKeyFrameCollection
                    {
                        new DiscreteObjectKeyFrame
                        {
                            Value = toVisibility,
                            KeyTime = KeyTime.FromPercent(1)
                        }
                    }
                };

                Storyboard.SetTarget(visibilityAnimation, DrawerView);
                Storyboard.SetTargetProperty(visibilityAnimation, new PropertyPath(VisibilityProperty));

                storyboard.Children.Add(visibilityAnimation);

                var storyboardAnimation = new DoubleAnimation
                {
                    Duration = _AnimationTimeSpan,
                    From = fromValue,
                    To = toValue,
                    EasingFunction = AnimationEasing
                };

                Storyboard.SetTarget(storyboardAnimation, DrawerView);
                // This property path depends on the TranslateTransform that was checked above.
                Storyboard.SetTargetProperty(storyboardAnimation, new PropertyPath("RenderTransform.X"));

                storyboard.Children.Add(storyboardAnimation);
            }

            if (storyboard.Children != null && storyboard.Children.Count > 0)
            {
                storyboard.Begin();
            }
        }
    }

    /// <summary>
    /// Sets Visibility through a zero-length storyboard instead of a local value. The other
    /// storyboards hold their end values, and animated values outrank local values, so a plain
    /// assignment could stay hidden behind an earlier animation.
    /// </summary>
    private void AnimateVisibility(DependencyObject dependencyObject, Visibility visibility)
    {
        if (dependencyObject != null)
        {
            var storyboard = new Storyboard();
            var animation = new ObjectAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.Zero,
                Duration = TimeSpan.Zero,
                KeyFrames = new ObjectKeyFrameCollection
                {
                    new DiscreteObjectKeyFrame
                    {
                        Value = visibility,
                        KeyTime = KeyTime.FromPercent(1)
                    }
                }
            };

            Storyboard.SetTarget(animation, dependencyObject);
            Storyboard.SetTargetProperty(animation, new PropertyPath(VisibilityProperty));

            storyboard.Children.Add(animation);

            if (storyboard.Children != null && storyboard.Children.Count > 0)
            {
                storyboard.Begin();
            }
        }
    }
        
    /// <summary>
    /// Both sides get the same shadow values except direction: 0 for Left and 180 for Right,
    /// applied to both the normal and the hover shadow.
    /// </summary>
    private void SetStyle(MaterialCard card)
    {
        if (card != null)
        {
            if (MaterialDrawerSide == MaterialDrawerSides.Left)
            {
                card.ShadowBlurRadius = 19;
                card.ShadowColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFCCCCCC"));
                card.ShadowDepth = 1;
                card.ShadowDirection = 0;
                card.ShadowHoverBlurRadius = 21;
                card.ShadowHoverColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFCCCCCC"));
                card.ShadowHoverDepth = 2;
                card.ShadowHoverDirection = 0;
                card.ShadowHoverOpacity = 1;
                card.ShadowOpacity = 1;
            }
            else
            {
                card.ShadowBlurRadius = 19;
                card.ShadowColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFCCCCCC"));
                card.ShadowDepth = 1;
                card.ShadowDirection = 180;
                card.ShadowHoverBlurRadius = 21;
                card.ShadowHoverColor = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFCCCCCC"));
                card.ShadowHoverDepth = 2;
                card.ShadowHoverDirection = 180;
                card.ShadowHoverOpacity = 1;
                card.ShadowOpacity = 1;
            }
        }
    }

    /// <summary>
    /// Left puts the drawer in column 0 and Right in column 1, matching the order
    /// SetUpDrawerGridColumns builds. In Temporary there are no column definitions, so WPF places
    /// any index in the single implicit column.
    /// </summary>
    private int GetDrawerColumn()
    {
        return MaterialDrawerSide == MaterialDrawerSides.Left ? 0 : 1;
    }

    /// <summary>
    /// The content takes the column the drawer does not. In Temporary it is 0, the only cell.
    /// </summary>
    private int GetChildColumn()
    {
        if (MaterialDrawerType != MaterialDrawerTypes.Temporary)
        {
            return MaterialDrawerSide == MaterialDrawerSides.Left ? 1 : 0;
        }
        else
        {
            return 0;
        }
    }

    private ColumnDefinition CreateDrawerColumnDefinition()
    {
        // Auto lets the column follow the width of the drawer card or inner grid, so the width
        // changes and animations above resize the drawer's share of the grid.
        return new ColumnDefinition
        {
            Width = GridLength.Auto
        };
    }

    private ColumnDefinition CreateChildColumnDefinition()
    {
        // Star sizing gives the content all the width the drawer column leaves.
        return new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        };
    }
}
