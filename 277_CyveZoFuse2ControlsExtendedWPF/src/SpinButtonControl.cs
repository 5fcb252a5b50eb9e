namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CyveZo.XPlatform.Common;

    /// <summary>
    /// A spin button control with a progress bar.
    /// </summary>
    [TemplatePart(Name = "PART_Progress", Type = typeof(ProgressBar))]
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public class SpinButtonControl : Control
    {
        /// <summary>
        /// The command dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(SpinButtonControl), new PropertyMetadata(null));

        /// <summary>
        /// The command parameter dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(SpinButtonControl), new PropertyMetadata(null));

        /// <summary>
        /// The button style dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(SpinButtonControl));

        /// <summary>
        /// The idle button content dependency property.
        /// </summary>
        public static readonly DependencyProperty IdleButtonContentProperty = DependencyProperty.Register("IdleButtonContent", typeof(ObjectName), typeof(SpinButtonControl));

        /// <summary>
        /// The spinning button content dependency property.
        /// </summary>
        public static readonly DependencyProperty SpinningButtonContentProperty = DependencyProperty.Register("SpinningButtonContent", typeof(ObjectName), typeof(SpinButtonControl));

        /// <summary>
        /// The spinning button automation Id dependency property.
        /// </summary>
        public static readonly DependencyProperty SpinningButtonAutomationIdProperty = DependencyProperty.Register("SpinningButtonAutomationId", typeof(ObjectName), typeof(SpinButtonControl));

        /// <summary>
        /// Whether the button is in a spinning state.
        /// </summary>
        public static readonly DependencyProperty IsSpinningProperty = DependencyProperty.Register("IsSpinning", typeof(bool), typeof(SpinButtonControl));

        /// <summary>
        /// Initializes static members of the <see cref="SpinButtonControl"/> class.
        /// </summary>
        static SpinButtonControl()
        {
            // Without this override the control would keep the base Control style key, so the
            // theme template declaring PART_Progress and PART_Button would never be picked up.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SpinButtonControl), new FrameworkPropertyMetadata(typeof(SpinButtonControl)));
        }

        /// <summary>
        /// Gets or sets command.
        /// </summary>
        public ICommand Command
        {
            get
            {
                // The cast is safe because the property was registered with type ICommand and a
                // null default.
                return (ICommand)this.GetValue(CommandProperty);
            }

            set
            {
                this.SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets command parameter.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                // Any object is accepted here; the value is passed through unchanged.
                return this.GetValue(CommandParameterProperty);
            }

            set
            {
                this.SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets button style.
        /// </summary>
        public Style ButtonStyle
        {
            get
            {
                return (Style)this.GetValue(ButtonStyleProperty);
            }

            set
            {
                this.SetValue(ButtonStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets idle button content.
        /// </summary>
        public ObjectName IdleButtonContent
        {
            get
            {
                // The cast relies on the property being registered with type ObjectName; an unset
                // value reads as null.
                return (ObjectName)this.GetValue(IdleButtonContentProperty);
            }

            set
            {
                this.SetValue(IdleButtonContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets spinning button content.
        /// </summary>
        public ObjectName SpinningButtonContent
        {
            get
            {
                return (ObjectName)this.GetValue(SpinningButtonContentProperty);
            }

            set
            {
                this.SetValue(SpinningButtonContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets spinning button automation Id.
        /// </summary>
        public ObjectName SpinningButtonAutomationId
        {
            get
            {
                // This value is an ObjectName rather than a string, matching the two content
                // properties above.
                return (ObjectName)this.GetValue(SpinningButtonAutomationIdProperty);
            }

            set
            {
                this.SetValue(SpinningButtonAutomationIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the button is in a spinning state.
        /// </summary>
        public bool IsSpinning
        {
            get
            {
                // An unset value reads as false, the default for a bool registration, so the
                // control starts idle.
                return (bool)this.GetValue(IsSpinningProperty);
            }

            set
            {
                this.SetValue(IsSpinningProperty, value);
            }
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            // No template parts are looked up here, so PART_Progress and PART_Button are only
            // wired inside the template itself.
            base.OnApplyTemplate();
        }
    }
}
