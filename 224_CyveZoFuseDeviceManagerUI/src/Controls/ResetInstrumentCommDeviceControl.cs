/*
 * Declares a lookless WPF control with seven Style dependency properties and a default style key
 * set to its own type, so WPF looks for a style keyed by ResetInstrumentCommDeviceControl to
 * supply its template. The static constructor registers the properties and overrides the key
 * before any instance exists, and the wrappers only forward to GetValue and SetValue.
 */
namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    
    public class ResetInstrumentCommDeviceControl : Control
    {
        #region Fields
        /// <summary>
        /// These seven names repeat the first seven of FirmwareResetControl. Each registration here
        /// is made for this owner type, so the identifiers are distinct, and values set on one
        /// control never reach the other.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty;
        public static readonly DependencyProperty WarningTextStyleProperty;
        public static readonly DependencyProperty TitleStyleProperty;
        public static readonly DependencyProperty ConnectionTypeTextStyleProperty;
        public static readonly DependencyProperty ConnectionTypesComboBoxStyleProperty;
        public static readonly DependencyProperty ResetButtonStyleProperty;
        public static readonly DependencyProperty CancelButtonStyleProperty;
        #endregion

        #region Constructors
        /// <summary>
        /// Runs once before first use. No metadata is given, so each property defaults to null and
        /// accepts only a Style or null.
        /// </summary>
        static ResetInstrumentCommDeviceControl()
        {
            WindowContentsBorderStyleProperty = DependencyProperty.Register(
                nameof(WindowContentsBorderStyle),
                typeof(Style),
                typeof(ResetInstrumentCommDeviceControl));
            WarningTextStyleProperty = DependencyProperty.Register(
                nameof(WarningTextStyle),
                typeof(Style),
                typeof(ResetInstrumentCommDeviceControl));
            TitleStyleProperty = DependencyProperty.Register(
                nameof(TitleStyle),
                typeof(Style),
                typeof(ResetInstrumentCommDeviceControl));
            ConnectionTypeTextStyleProperty = DependencyProperty.Register(
                nameof(ConnectionTypeTextStyle),
                typeof(Style),
                typeof(ResetInstrumentCommDeviceControl));
            ConnectionTypesComboBoxStyleProperty = DependencyProperty.Register(
                nameof(ConnectionTypesComboBoxStyle),
                typeof(Style),
                typeof(ResetInstrumentCommDeviceControl));
            ResetButtonStyleProperty = DependencyProperty.Register(
                nameof(ResetButtonStyle),
                typeof(Style),
                typeof(ResetInstrumentCommDeviceControl));
            CancelButtonStyleProperty = DependencyProperty.Register(
                nameof(CancelButtonStyle),
                typeof(Style),
                typeof(ResetInstrumentCommDeviceControl));

            // Without this override the control would keep the default style key inherited from
            // its base and look up the base type's style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ResetInstrumentCommDeviceControl),
                new FrameworkPropertyMetadata(typeof(ResetInstrumentCommDeviceControl)));
        }
        #endregion

        #region Properties
        /// <summary>
        /// The wrappers call this.GetValue and this.SetValue, the same instance calls as the
        /// unqualified form used in FirmwareResetControl. XAML and bindings use the identifiers
        /// directly, so extra setter logic here would be skipped.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)this.GetValue(WindowContentsBorderStyleProperty); }
            set { this.SetValue(WindowContentsBorderStyleProperty, value); }
        }
        public Style WarningTextStyle
        {
            get { return (Style)this.GetValue(WarningTextStyleProperty); }
            set { this.SetValue(WarningTextStyleProperty, value); }
        }
        public Style TitleStyle
        {
            get { return (Style)this.GetValue(TitleStyleProperty); }
            set { this.SetValue(TitleStyleProperty, value); }
        }
        public Style ConnectionTypeTextStyle
        {
            get { return (Style)this.GetValue(ConnectionTypeTextStyleProperty); }
            set { this.SetValue(ConnectionTypeTextStyleProperty, value); }
        }
        public Style ConnectionTypesComboBoxStyle
        {
            get { return (Style)this.GetValue(ConnectionTypesComboBoxStyleProperty); }
            set { this.SetValue(ConnectionTypesComboBoxStyleProperty, value); }
        }
        public Style ResetButtonStyle
        {
            get { return (Style)this.GetValue(ResetButtonStyleProperty); }
            set { this.SetValue(ResetButtonStyleProperty, value); }
        }
        /// <summary>
        /// The last wrapper, also a plain forward with a null default.
        /// </summary>
        public Style CancelButtonStyle
        {
            get { return (Style)this.GetValue(CancelButtonStyleProperty); }
            set { this.SetValue(CancelButtonStyleProperty, value); }
        }
        #endregion
    }
}
