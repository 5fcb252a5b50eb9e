/*
 * Shows queued snackbar items one at a time in a templated card that grows and shrinks vertically.
 * Update can be called directly or through the MaterialSnackbarItemUpdate property. It clears or
 * enqueues items, then either opens the next one or closes the current one. Open dequeues an item
 * and animates the card's ScaleY to 1; when that storyboard completes, Storyboard_Opened allows
 * closing and may start a background timer. Close animates ScaleY to 0, and Storyboard_Closed
 * clears the content, allows opening and opens the next queued item, so _CanOpen and _CanClose
 * alternate and items follow one another. Mouse, close-button and timer triggers call Close
 * depending on the current item's SnackbarType.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse3.Material.WPF
{
    /// <summary>
    /// Only PART_Root is declared as a template part, but the close button and check box are also
    /// looked up by name in OnApplyTemplate; every use of the three parts checks for null, so each
    /// is optional.
    /// </summary>
    [TemplatePart(Name = ROOT, Type = typeof(MaterialCard))]
    public class MaterialSnackbar : Control, IDisposable
    {
        private const string ROOT = "PART_Root";

        private const string CLOSE_BUTTON = "PART_CloseButton";

        private const string CHECKBOX = "PART_CheckBox";

        /// <summary>
        /// Items waiting to be shown; Open takes from the front, Update adds to the back or clears
        /// it.
        /// </summary>
        private readonly Queue<MaterialSnackbarItem> _SnackbarQueue;

        /// <summary>
        /// Card whose ScaleTransform is animated; when the template lacks it, Animate starts no
        /// storyboard, so the open and close completion handlers are never reached.
        /// </summary>
        private MaterialCard _Root;

        private Button _CloseButton;

        private CheckBox _CheckBox;

        /// <summary>
        /// Storyboard from the latest Animate call; each call replaces it, and the completion
        /// handlers detach themselves from it.
        /// </summary>
        private Storyboard _Storyboard;

        /// <summary>
        /// Non-null while the timer task for a Timer or TimerAndCloseButton item runs; its timeout
        /// is SnackbarTypesTimerMilliseconds, and StopThread cancels and clears it.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;

        /// <summary>
        /// True only from the end of the open animation until Close starts, so repeated triggers
        /// close an item once.
        /// </summary>
        private bool _CanClose;

        /// <summary>
        /// True when no item is showing or animating; Open sets it false and Storyboard_Closed sets
        /// it back to true.
        /// </summary>
        private bool _CanOpen = true;

        /// <summary>
        /// Length of each open and close animation; until AnimationTimeMilliseconds changes from
        /// its default of 0 the change callback never runs and this keeps the default Duration.
        /// </summary>
        private Duration _OpenCloseTimeDuration = new Duration();

        /// <summary>
        /// Set while MaterialSnackbarItemUpdateChanged writes null back to the property, so the
        /// change callback raised by that write is ignored.
        /// </summary>
        private bool _IsRemovingMaterialSnackbarItemUpdate;

        private bool _IsDisposed = false;

        #region Dependency Properties Registration

        /// <summary>Registers a dependency property as backing store for the Content property. This enables
        /// animation, styling, binding, etc...</summary>
        private static readonly DependencyPropertyKey ContentKey =
            DependencyProperty.RegisterReadOnly(
                "Content",
                typeof(object),
                typeof(MaterialSnackbar),
                new PropertyMetadata());

        /// <summary>
        /// Public read-only identifier; setting goes through the private ContentKey.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            ContentKey.DependencyProperty;

        /// <summary>Registers a dependency property as backing store for the SnackbarType property. This enables
        /// animation, styling, binding, etc...</summary>
        private static readonly DependencyPropertyKey CurrentSnackbarTypeKey =
            DependencyProperty.RegisterReadOnly(
                "CurrentSnackbarType",
                typeof(SnackbarTypes),
                typeof(MaterialSnackbar),
                new PropertyMetadata(SnackbarTypes.Enter)
            );

        /// <summary>
        /// Read-only identifier registered with the default Enter, the type in force until the
        /// first item is opened.
        /// </summary>
        public static readonly DependencyProperty SnackbarTypeProperty =
            CurrentSnackbarTypeKey.DependencyProperty;

        /// <summary>
        /// Binds two-way by default so a bound source receives the null written back after each
        /// item is taken; the nullable type and the use of Value show the item is a value type.
        /// </summary>
        public static readonly DependencyProperty MaterialSnackbarItemUpdateProperty =
            DependencyProperty.Register(
                "MaterialSnackbarItemUpdate",
                typeof(MaterialSnackbarItem?),
                typeof(MaterialSnackbar),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMaterialSnackbarItemUpdateChanged));

        /// <summary>
        /// Only a change fires OnAnimationTimeMillisecondsChanged, which rebuilds
        /// _OpenCloseTimeDuration.
        /// </summary>
        public static readonly DependencyProperty AnimationTimeMillisecondsProperty =
            DependencyProperty.Register(
                "AnimationTimeMilliseconds",
                typeof(int),
                typeof(MaterialSnackbar),
                new PropertyMetadata(0, OnAnimationTimeMillisecondsChanged));

        /// <summary>
        /// Read by StartThread when the open animation finishes; with 0 the token cancels at once,
        /// so a timer item closes right after opening.
        /// </summary>
        public static readonly DependencyProperty SnackbarTypesTimerMillisecondsProperty =
            DependencyProperty.Register(
                "SnackbarTypesTimerMilliseconds",
                typeof(int),
                typeof(MaterialSnackbar),
                new PropertyMetadata(0));

        public static readonly DependencyProperty EasingProperty =
            DependencyProperty.Register(
                "Easing",
                typeof(IEasingFunction),
                typeof(MaterialSnackbar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty MaterialCardStyleProperty =
            DependencyProperty.Register(
                "MaterialCardStyle",
                typeof(Style),
                typeof(MaterialSnackbar),
                new PropertyMetadata(null));

        /// <summary>
        /// Registered separately from FrameworkElement's property of the same name; the default Top
        /// plus CoerceVerticalAlignment keep it at Top or Bottom.
        /// </summary>
        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register(
                "VerticalAlignment",
                typeof(VerticalAlignment),
                typeof(MaterialSnackbar),
                new PropertyMetadata(VerticalAlignment.Top, OnVerticalAlignmentChanged, CoerceVerticalAlignment));

        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register(
                "HorizontalContentAlignment",
                typeof(HorizontalAlignment),
                typeof(MaterialSnackbar),
                new PropertyMetadata(HorizontalAlignment.Left));

        public static readonly DependencyProperty VerticalContentAlignmentProperty =
            DependencyProperty.Register(
                "VerticalContentAlignment",
                typeof(VerticalAlignment),
                typeof(MaterialSnackbar),
                new PropertyMetadata(VerticalAlignment.Top));

        public static readonly DependencyProperty CloseButtonGeometryProperty =
            DependencyProperty.Register(
                "CloseButtonGeometry",
                typeof(Geometry),
                typeof(MaterialSnackbar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CloseButtonStyleProperty =
            DependencyProperty.Register(
                "CloseButtonStyle",
                typeof(Style),
                typeof(MaterialSnackbar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CloseButtonAutomationIdProperty =
            DependencyProperty.Register(
                "CloseButtonAutomationId",
                typeof(string),
                typeof(MaterialSnackbar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CloseButtonToolTipProperty =
            DependencyProperty.Register(
                "CloseButtonToolTip",
                typeof(object),
                typeof(MaterialSnackbar),
                new PropertyMetadata(null));

        public static readonly DependencyProperty MaterialMarginSideProperty =
            DependencyProperty.Register(
                "MaterialMarginSide",
                typeof(MaterialMarginSides),
                typeof(MaterialSnackbar),
                new PropertyMetadata(MaterialMarginSides.Left));

        /// <summary>
        /// Cleared by Close each time an item starts closing.
        /// </summary>
        public static readonly DependencyProperty CheckBoxContentProperty =
            DependencyProperty.Register(
                "CheckBoxContent",
                typeof(object),
                typeof(MaterialSnackbar),
                new PropertyMetadata(null));

        /// <summary>
        /// Kept in step with the template check box by CheckBox_Click.
        /// </summary>
        public static readonly DependencyProperty IsCheckBoxCheckedProperty =
            DependencyProperty.Register(
                "IsCheckBoxChecked",
                typeof(bool),
                typeof(MaterialSnackbar),
                new PropertyMetadata(false));

        /// <summary>
        /// Executed once with a null parameter when the current item starts closing, then set back
        /// to null, so each item needs its own command assigned.
        /// </summary>
        public static readonly DependencyProperty AfterCloseCommandProperty =
            DependencyProperty.Register(
                "AfterCloseCommand",
                typeof(ICommand),
                typeof(MaterialSnackbar),
                new PropertyMetadata(null));

        #endregion Dependency Properties Registration

        #region CLR Properties

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentKey, value);
        }

        public SnackbarTypes CurrentSnackbarType
        {
            get => (SnackbarTypes)GetValue(SnackbarTypeProperty);
            set => SetValue(CurrentSnackbarTypeKey, value);
        }

        public MaterialSnackbarItem? MaterialSnackbarItemUpdate
        {
            get => (MaterialSnackbarItem?)GetValue(MaterialSnackbarItemUpdateProperty);
            set => SetValue(MaterialSnackbarItemUpdateProperty, value);
        }

        public int AnimationTimeMilliseconds
        {
            get => (int)GetValue(AnimationTimeMillisecondsProperty);
            set => SetValue(AnimationTimeMillisecondsProperty, value);
        }

        public int SnackbarTypesTimerMilliseconds
        {
            get => (int)GetValue(SnackbarTypesTimerMillisecondsProperty);
            set => SetValue(SnackbarTypesTimerMillisecondsProperty, value);
        }

        public IEasingFunction Easing
        {
            get => (IEasingFunction)GetValue(EasingProperty);
            set => SetValue(EasingProperty, value);
        }

        public Style MaterialCardStyle
        {
            get => (Style)GetValue(MaterialCardStyleProperty);
            set => SetValue(MaterialCardStyleProperty, value);
        }

        public VerticalAlignment VerticalAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalAlignmentProperty);
            set => SetValue(VerticalAlignmentProperty, value);
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty);
            set => SetValue(HorizontalContentAlignmentProperty, value);
        }

        public VerticalAlignment VerticalContentAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalContentAlignmentProperty);
            set => SetValue(VerticalContentAlignmentProperty, value);
        }

        public Geometry CloseButtonGeometry
        {
            get => (Geometry)GetValue(CloseButtonGeometryProperty);
            set => SetValue(CloseButtonGeometryProperty, value);
        }
        
        public Style CloseButtonStyle
        {
            get => (Style)GetValue(CloseButtonStyleProperty);
            set => SetValue(CloseButtonStyleProperty, value);
        }

        public string CloseButtonAutomationId
        {
            get => (string)GetValue(CloseButtonAutomationIdProperty);
            set => SetValue(CloseButtonAutomationIdProperty, value);
        }

        public object CloseButtonToolTip
        {
            get => GetValue(CloseButtonToolTipProperty);
            set => SetValue(CloseButtonToolTipProperty, value);
        }

        public MaterialMarginSides MaterialMarginSide
        {
            get => (MaterialMarginSides)GetValue(MaterialMarginSideProperty);
            set => SetValue(MaterialMarginSideProperty, value);
        }

        public object CheckBoxContent
        {
            get => GetValue(CheckBoxContentProperty);
            set => SetValue(CheckBoxContentProperty, value);
        }

        public bool IsCheckBoxChecked
        {
            get => (bool)GetValue(IsCheckBoxCheckedProperty);
            set => SetValue(IsCheckBoxCheckedProperty, value);
        }

        public ICommand AfterCloseCommand
        {
            get => (ICommand)GetValue(AfterCloseCommandProperty);
            set => SetValue(AfterCloseCommandProperty, value);
        }

        #endregion CLR Properties

        #region Static Callbacks

        /// <summary>
        /// Called when [material snackbar item update changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnMaterialSnackbarItemUpdateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MaterialSnackbar)?.MaterialSnackbarItemUpdateChanged();
        }

        private static void OnAnimationTimeMillisecondsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MaterialSnackbar)?.SnackbarOpenCloseTimeChanged();
        }

        private static void OnVerticalAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MaterialSnackbar)?.VerticalAlignmentChanged();
        }

        /// <summary>
        /// Keeps Top or Bottom as given but maps Stretch and Center to the current value, e.g.
        /// current Top and requested Center gives Top; for an object that is not a MaterialSnackbar
        /// it returns Bottom.
        /// </summary>
        public static object CoerceVerticalAlignment(DependencyObject d, object value)
        {
            var verticalAlignment = VerticalAlignment.Bottom;

            if (d is MaterialSnackbar materialSnackbar)
            {
                verticalAlignment = (VerticalAlignment)value;

                if (verticalAlignment == VerticalAlignment.Stretch
                    || verticalAlignment == VerticalAlignment.Center)
                {
                    verticalAlignment = materialSnackbar.VerticalAlignment;
                }
            }

            return verticalAlignment;
        }

        #endregion Static Callbacks

        static MaterialSnackbar()
        {
            // Points the default style key at this type, so the template comes from a theme style
            // keyed by MaterialSnackbar.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialSnackbar), new FrameworkPropertyMetadata(typeof(MaterialSnackbar)));
        }

        public MaterialSnackbar()
        {
            _SnackbarQueue = new Queue<MaterialSnackbarItem>();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Looks up the template parts, wires the button and check box clicks, then applies the
        /// alignment-dependent look, which also sets the card to ScaleY 0 so it starts hidden.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _Root = GetTemplateChild(ROOT) as MaterialCard;

            _CloseButton = GetTemplateChild(CLOSE_BUTTON) as Button;
            if (_CloseButton != null)
            {
                _CloseButton.Click += CloseButton_Click;
            }

            _CheckBox = GetTemplateChild(CHECKBOX) as CheckBox;
            if (_CheckBox != null)
            {
                _CheckBox.Click += CheckBox_Click;
            }

            VerticalAlignmentChanged();
        }

        /// <summary>
        /// Each mouse handler closes only when the current item's type matches its gesture; Close
        /// ignores the call until the open animation has finished.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Enter items close as soon as the pointer enters the bar.
            if (CurrentSnackbarType == SnackbarTypes.Enter)
            {
                Close();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (CurrentSnackbarType == SnackbarTypes.Leave)
            {
                Close();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (CurrentSnackbarType == SnackbarTypes.ClickDown)
            {
                Close();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (CurrentSnackbarType == SnackbarTypes.ClickUp)
            {
                Close();
            }
        }

        /// <summary>
        /// Only CloseButton and TimerAndCloseButton items close from the button; for other types
        /// the click does nothing.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentSnackbarType == SnackbarTypes.CloseButton
                || CurrentSnackbarType == SnackbarTypes.TimerAndCloseButton)
            {
                Close();
            }
        }

        /// <summary>
        /// Copies the template check box state into IsCheckBoxChecked after each click.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            IsCheckBoxChecked = (sender as CheckBox).IsChecked.Value;
        }

        /// <summary>
        /// Takes an item pushed through the bindable property, hands it to Update and writes null
        /// back, so the same item value can be pushed again. Before the control loads, the item
        /// stays in the property and OnLoaded replays it.
        /// </summary>
        private void MaterialSnackbarItemUpdateChanged()
        {
            if (IsLoaded
                && MaterialSnackbarItemUpdate != null
                && !_IsRemovingMaterialSnackbarItemUpdate)
            {
                var materialSnackbarItem = MaterialSnackbarItemUpdate;
                Update(materialSnackbarItem.Value);

                // Guards the null write below, whose change callback re-enters this method.
                _IsRemovingMaterialSnackbarItemUpdate = true;

                MaterialSnackbarItemUpdate = null;

                _IsRemovingMaterialSnackbarItemUpdate = false;
            }
        }

        private void SnackbarOpenCloseTimeChanged()
        {
            // E.g. 300 gives a 0.3 second animation in both directions.
            _OpenCloseTimeDuration = new Duration(TimeSpan.FromMilliseconds(AnimationTimeMilliseconds));
        }

        /// <summary>
        /// Replaces the card's transform with ScaleY 0 and sets the grow origin, corners and shadow
        /// by edge. At Top it grows from its top edge with the lower corners rounded and shadow
        /// direction 270. At Bottom it grows from its bottom edge with the upper corners rounded
        /// and direction 90. Other values leave only the collapsed transform.
        /// </summary>
        private void VerticalAlignmentChanged()
        {
            if (_Root != null)
            {
                _Root.RenderTransform = new ScaleTransform(1, 0);

                if (VerticalAlignment == VerticalAlignment.Top)
                {
                    _Root.RenderTransformOrigin = new Point(0.5, 0);
                    _Root.CornerRadius = new CornerRadius(0, 0, 4, 4);
                    _Root.ShadowBlurRadius = 3;
                    _Root.ShadowColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
                    _Root.ShadowDepth = 0.7;
                    _Root.ShadowDirection = 270;
                    _Root.ShadowOpacity = 0.7;
                    _Root.ShadowHoverBlurRadius = 5;
                    _Root.ShadowHoverColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
                    _Root.ShadowHoverDirection = 270;
                    _Root.ShadowHoverDepth = 1;
                    _Root.ShadowHoverOpacity = 1;
                }
                else if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    _Root.RenderTransformOrigin = new Point(0.5, 1);
                    _Root.CornerRadius = new CornerRadius(4, 4, 0, 0);
                    _Root.ShadowBlurRadius = 3;
                    _Root.ShadowColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
                    _Root.ShadowDepth = 0.7;
                    _Root.ShadowDirection = 90;
                    _Root.ShadowOpacity = 0.7;
                    _Root.ShadowHoverBlurRadius = 5;
                    _Root.ShadowHoverColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
                    _Root.ShadowHoverDirection = 90;
                    _Root.ShadowHoverDepth = 1;
                    _Root.ShadowHoverOpacity = 1;
                    _Root.ShadowDirection = 90;
                    _Root.ShadowHoverDirection = 90;
                }
            }
        }

        /// <summary>
        /// Clears the disposed mark set on unloading and shows any item pushed before loading.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _IsDisposed = false;
            MaterialSnackbarItemUpdateChanged();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloading only marks the control disposed; the queue and the open and close flags
            // stay as they are.
            Dispose(true);
        }

        /// <summary>
        /// Runs when the open animation finishes. It detaches itself, starts the timer for timed
        /// types and allows closing. It closes at once if an urgent item arrived during the
        /// animation, or any item with content arrived while the current one is KeepOpen.
        /// </summary>
        private void Storyboard_Opened(object sender, EventArgs e)
        {
            if (_Storyboard != null)
            {
                _Storyboard.Completed -= Storyboard_Opened;
            }
            if (CurrentSnackbarType == SnackbarTypes.Timer
                || CurrentSnackbarType == SnackbarTypes.TimerAndCloseButton)
            {
                StartThread();
            }
            _CanClose = true;

            // Peek leaves the waiting item queued, so Storyboard_Closed opens it next.
            if (_SnackbarQueue.Count > 0 && ShouldClose(_SnackbarQueue.Peek()))
            {
                Close();
            }
        }

        /// <summary>
        /// Runs when the close animation finishes: stops any timer, empties the content, allows
        /// opening and opens the next queued item, chaining through the queue until it is empty.
        /// </summary>
        private void Storyboard_Closed(object sender, EventArgs e)
        {
            if (_Storyboard != null)
            {
                _Storyboard.Completed -= Storyboard_Closed;
            }

            StopThread();

            Content = null;
            _CanOpen = true;

            if (_SnackbarQueue.Count > 0)
            {
                Open();
            }
        }

        private void StartThread()
        {
            if (_CancellationTokenSource == null)
            {
                // The delay is read here on the UI thread, since the task body runs on a pool
                // thread where reading a dependency property would throw.
                var time = SnackbarTypesTimerMilliseconds;

                Task.Run(() =>
                {
                    _CancellationTokenSource = new CancellationTokenSource(time);
                    SnackbarThread(_CancellationTokenSource.Token);
                });
            }
        }

        /// <summary>
        /// Cancels and disposes the timer source, or does nothing when none exists; Close calls it
        /// first, so the later call from Storyboard_Closed usually finds null.
        /// </summary>
        private void StopThread()
        {
            if (_CancellationTokenSource != null)
            {
                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                _CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Polls the token every 100 ms on a pool thread. The loop ends when the timeout passes or
        /// StopThread cancels, and either way Close is queued on the UI thread, where it does
        /// nothing if the item is already closing.
        /// </summary>
        private void SnackbarThread(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                Thread.Sleep(100);
            }
            Dispatcher.BeginInvoke(() =>
            {
                Close();
            }
            );
        }

        /// <summary>
        /// Shows the next queued item; callers check that the queue is non-empty, since Dequeue
        /// throws on an empty queue.
        /// </summary>
        private void Open()
        {
            if (_CanOpen)
            {
                _CanOpen = false;
                var materialSnackbarItem = _SnackbarQueue.Dequeue();
                // Tag is replaced only when the item carries one, so a null Tag keeps the previous
                // item's value.
                if (materialSnackbarItem.Tag != null)
                {
                    Tag = materialSnackbarItem.Tag;
                }
                CurrentSnackbarType = materialSnackbarItem.SnackbarType;
                Content = materialSnackbarItem.SnackbarItem;
                Animate(true);
            }
        }

        /// <summary>
        /// Starts hiding the current item once per open. It stops the timer, runs the close
        /// animation, clears the check box content and runs AfterCloseCommand; the command executes
        /// right away, before the close animation completes.
        /// </summary>
        private void Close()
        {
            if (_CanClose)
            {
                _CanClose = false;
                StopThread();
                Animate(false);

                if (CheckBoxContent != null)
                {
                    CheckBoxContent = null;
                }

                var afterCloseCommand = AfterCloseCommand;

                if (afterCloseCommand != null)
                {
                    afterCloseCommand.Execute(null);
                    AfterCloseCommand = null;
                }
            }
        }

        /// <summary>
        /// Builds a fresh storyboard that animates the card's ScaleY from its current value to 1
        /// when opening or 0 when closing, and hooks the matching completion handler; with no card
        /// or no ScaleTransform nothing runs and no handler fires.
        /// </summary>
        private void Animate(bool isOpen)
        {
            if (_Root != null)
            {
                _Storyboard = new Storyboard();

                if (_Root.RenderTransform is ScaleTransform scaleTransform)
                {
                    double from;
                    double to;

                    if (isOpen)
                    {
                        from = scaleTransform.ScaleY;
                        to = 1;
                        _Storyboard.Completed += Storyboard_Opened;
                    }
                    else
                    {
                        from = scaleTransform.ScaleY;
                        to = 0;
                        _Storyboard.Completed += Storyboard_Closed;
                    }

                    // Every open and close uses an exponential ease-out over
                    // _OpenCloseTimeDuration.
                    DoubleAnimation doubleAnimation = new()
                    {
                        Duration = _OpenCloseTimeDuration,
                        EasingFunction = new ExponentialEase
                        {
                            EasingMode = EasingMode.EaseOut
                        },
                        From = from,
                        To = to
                    };

                    Storyboard.SetTarget(doubleAnimation, _Root);
                    Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("RenderTransform.ScaleY"));

                    _Storyboard.Children.Add(doubleAnimation);
                    _Storyboard.Begin();
                }
            }
        }
        
        private bool ShouldClose(MaterialSnackbarItem snackbarItem)
        {
            // An urgent item always replaces the current one. Any item that has content also ends
            // a KeepOpen item, which never closes on its own.
            return snackbarItem.IsUrgent
                   || (snackbarItem.SnackbarItem != null && CurrentSnackbarType == SnackbarTypes.KeepOpen);
        }

        /// <summary>
        /// Handles one incoming item: IsClear empties the queue first and an item with content is
        /// queued. Then the shown item closes if it is fully open and the new item demands it;
        /// otherwise the next item opens if nothing is showing. E.g. an urgent item with content
        /// arriving during a Timer item is queued, closes the current one, and Storyboard_Closed
        /// opens it. An item with IsClear and no content only empties the queue.
        /// </summary>
        public void Update(MaterialSnackbarItem snackbarItem)
        {
            if (snackbarItem.IsClear)
            {
                _SnackbarQueue.Clear();
            }

            if (snackbarItem.SnackbarItem != null)
            {
                _SnackbarQueue.Enqueue(snackbarItem);
            }

            // _CanClose together with !_CanOpen means an item has finished opening and has not
            // started closing.
            if (_CanClose && !_CanOpen && ShouldClose(snackbarItem))
            {
                _CanClose = true;
                Close();
            }
            else
            {
                if (_CanOpen && _SnackbarQueue.Count > 0)
                {
                    Open();
                }
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only sets _IsDisposed, and OnLoaded clears it again, so a reloaded control works as
            // before.
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    _IsDisposed = true;
                }
            }
        }

        #endregion IDisposable Support
    }
}
