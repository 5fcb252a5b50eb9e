/*
 * A lookless WPF control that, like the connection help control, exposes only Style dependency
 * properties for its template to read. It covers a contents border, save and cancel buttons, and a
 * group box style and a single-display style for each of four categories: program, phone,
 * accessory and Bluetooth. The static constructor points the default style key at this type so the
 * theme supplies its template. There is no behaviour or state beyond the property values.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyvezo.Fuse.UI.Popups.Controls
{
    public class DisplayNameControl : Control
    {
        #region Style DependencyProperties

        /// <summary>
        /// These names repeat ones on ConnectionHelpControl, which is allowed because each
        /// registration has its own owner type. They are separate properties, so setting one never
        /// affects the other.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty =
            DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(DisplayNameControl));

        public static readonly DependencyProperty SaveButtonStyleProperty =
            DependencyProperty.Register("SaveButtonStyle", typeof(Style), typeof(DisplayNameControl));

        public static readonly DependencyProperty CancelButtonStyleProperty =
            DependencyProperty.Register("CancelButtonStyle", typeof(Style), typeof(DisplayNameControl));

        public static readonly DependencyProperty ProgramGroupBoxStyleProperty =
            DependencyProperty.Register("ProgramGroupBoxStyle", typeof(Style), typeof(DisplayNameControl));

        public static readonly DependencyProperty PhoneGroupBoxStyleProperty =
            DependencyProperty.Register("PhoneGroupBoxStyle", typeof(Style), typeof(DisplayNameControl));

        public static readonly DependencyProperty AccessoryGroupBoxStyleProperty =
            DependencyProperty.Register("AccessoryGroupBoxStyle", typeof(Style), typeof(DisplayNameControl));

        public static readonly DependencyProperty BluetoothGroupBoxStyleProperty =
            DependencyProperty.Register("BluetoothGroupBoxStyle", typeof(Style), typeof(DisplayNameControl));

        /// <summary>
        /// The registered name is spelled Disply, and XAML setters and bindings must use that exact
        /// spelling. Renaming the field or accessor alone does not change the name WPF matches,
        /// which is the string passed to Register.
        /// </summary>
        public static readonly DependencyProperty ProgramSingleDisplyStyleProperty =
            DependencyProperty.Register("ProgramSingleDisplyStyle", typeof (Style), typeof (DisplayNameControl));

        public static readonly DependencyProperty PhoneSingleDisplyStyleProperty =
            DependencyProperty.Register("PhoneSingleDisplyStyle", typeof (Style), typeof (DisplayNameControl));

        public static readonly DependencyProperty AccessorySingleDisplyStyleProperty =
            DependencyProperty.Register("AccessorySingleDisplyStyle", typeof (Style), typeof (DisplayNameControl));

        public static readonly DependencyProperty BluetoothSingleDisplyStyleProperty =
            DependencyProperty.Register("BluetoothSingleDisplyStyle", typeof (Style), typeof (DisplayNameControl));

        #endregion

        #region CLR Accessors

        /// <summary>
        /// None of these properties is registered with metadata, so all default to null and the
        /// template must cope with unset styles.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public Style SaveButtonStyle
        {
            get { return (Style)GetValue(SaveButtonStyleProperty); }
            set { SetValue(SaveButtonStyleProperty, value); }
        }

        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }

        public Style ProgramGroupBoxStyle
        {
            get { return (Style)GetValue(ProgramGroupBoxStyleProperty); }
            set { SetValue(ProgramGroupBoxStyleProperty, value); }
        }

        public Style PhoneGroupBoxStyle
        {
            get { return (Style)GetValue(PhoneGroupBoxStyleProperty); }
            set { SetValue(PhoneGroupBoxStyleProperty, value); }
        }

        public Style AccessoryGroupBoxStyle
        {
            get { return (Style)GetValue(AccessoryGroupBoxStyleProperty); }
            set { SetValue(AccessoryGroupBoxStyleProperty, value); }
        }

        public Style BluetoothGroupBoxStyle
        {
            get { return (Style)GetValue(BluetoothGroupBoxStyleProperty); }
            set { SetValue(BluetoothGroupBoxStyleProperty, value); }
        }

        public Style ProgramSingleDisplyStyle
        {
            get { return (Style) GetValue(ProgramSingleDisplyStyleProperty); }
            set { SetValue(ProgramSingleDisplyStyleProperty, value); }
        }

        public Style PhoneSingleDisplyStyle
        {
            get { return (Style)GetValue(PhoneSingleDisplyStyleProperty); }
            set { SetValue(PhoneSingleDisplyStyleProperty, value); }
        }

        public Style AccessorySingleDisplyStyle
        {
            get { return (Style) GetValue(AccessorySingleDisplyStyleProperty); }
            set { SetValue(AccessorySingleDisplyStyleProperty, value); }
        }

        public Style BluetoothSingleDisplyStyle
        {
            get { return (Style) GetValue(BluetoothSingleDisplyStyleProperty); }
            set { SetValue(BluetoothSingleDisplyStyleProperty, value); }
        }

        #endregion

        /// <summary>
        /// Overriding DefaultStyleKey once for the type makes WPF resolve a style keyed by
        /// typeof(DisplayNameControl). Without it, the control would get no template of its own and
        /// show nothing.
        /// </summary>
        static DisplayNameControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DisplayNameControl),
                                                     new FrameworkPropertyMetadata(typeof(DisplayNameControl)));
        }
    }
}
