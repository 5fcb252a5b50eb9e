/*
 * Declares a WPF control with no behavior of its own whose appearance comes entirely from a
 * template. It registers twelve dependency properties, ten of type Style and two of type
 * ControlTemplate, as slots that a template can bind to for its parts. The static constructor sets
 * the default style key to this type so WPF looks up the theme style keyed by
 * ConnectionTypeControl. All values arrive through styles, XAML or bindings, and nothing in the
 * class reacts when they change.
 */
using CyveZo.Fuse.UI.Support;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Design;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    public class ConnectionTypeControl : Control
    {
        /// <summary>
        /// Registered without metadata, so each property defaults to null and has no change
        /// callback, coercion or validation. The registered name must equal the wrapper property's
        /// name, because XAML resolves it to this field by name and calls SetValue directly.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ConnectionTypeControl)); 
        public static readonly DependencyProperty ConnectionTypeTextStyleProperty = DependencyProperty.Register("ConnectionTypeTextStyle", typeof(Style), typeof(ConnectionTypeControl));
        public static readonly DependencyProperty ConnectionTypesComboBoxStyleProperty = DependencyProperty.Register("ConnectionTypesComboBoxStyle", typeof(Style), typeof(ConnectionTypeControl));
        public static readonly DependencyProperty ConnectionInstructionsStyleProperty = DependencyProperty.Register("ConnectionInstructionsStyle", typeof(Style), typeof(ConnectionTypeControl));
        public static readonly DependencyProperty LineCanvasStyleProperty = DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(ConnectionTypeControl));
        public static readonly DependencyProperty CancelButtonStyleProperty = DependencyProperty.Register("CancelButtonStyle", typeof(Style), typeof(ConnectionTypeControl)); 
        public static readonly DependencyProperty ConnectButtonStyleProperty = DependencyProperty.Register("ConnectButtonStyle", typeof(Style), typeof(ConnectionTypeControl)); 
        public static readonly DependencyProperty AnimationThumbnailBorderStyleProperty = DependencyProperty.Register("AnimationThumbnailBorderStyle", typeof(Style), typeof(ConnectionTypeControl)); 
        public static readonly DependencyProperty ListViewStyleProperty = DependencyProperty.Register("ListViewStyle", typeof(Style), typeof(ConnectionTypeControl));
        public static readonly DependencyProperty ListViewItemStyleProperty = DependencyProperty.Register("ListViewItemStyle", typeof(Style), typeof(ConnectionTypeControl));
        /// <summary>
        /// The two ControlTemplate slots are also null until set. A template that applies them gets
        /// no template when they are absent.
        /// </summary>
        public static readonly DependencyProperty AnimationTemplateProperty = DependencyProperty.Register("AnimationTemplate", typeof(ControlTemplate), typeof(ConnectionTypeControl));
        public static readonly DependencyProperty LineTemplateProperty = DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(ConnectionTypeControl));

        /// <summary>
        /// Each wrapper only forwards to GetValue and SetValue. The cast cannot fail because
        /// SetValue rejects values that are not of the registered type.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public Style ConnectionTypeTextStyle
        {
            get { return (Style)GetValue(ConnectionTypeTextStyleProperty); }
            set { SetValue(ConnectionTypeTextStyleProperty, value); }
        }

        public Style ConnectionTypesComboBoxStyle
        {
            get { return (Style)GetValue(ConnectionTypesComboBoxStyleProperty); }
            set { SetValue(ConnectionTypesComboBoxStyleProperty, value); }
        }

        public Style ConnectionInstructionsStyle
        {
            get { return (Style)GetValue(ConnectionInstructionsStyleProperty); }
            set { SetValue(ConnectionInstructionsStyleProperty, value); }
        }

        public Style LineCanvasStyle
        {
            get { return (Style)GetValue(LineCanvasStyleProperty); }
            set { SetValue(LineCanvasStyleProperty, value); }
        }

        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }

        public Style ConnectButtonStyle
        {
            get { return (Style)GetValue(ConnectButtonStyleProperty); }
            set { SetValue(ConnectButtonStyleProperty, value); }
        }

        public Style AnimationThumbnailBorderStyle
        {
            get { return (Style)GetValue(AnimationThumbnailBorderStyleProperty); }
            set { SetValue(AnimationThumbnailBorderStyleProperty, value); }
        }

        public Style ListViewStyle
        {
            get { return (Style)GetValue(ListViewStyleProperty); }
            // The braced setter is still a plain forward. Any logic added here would run only for
            // code assignments, since XAML, styles and bindings call SetValue and skip the
            // wrapper.
            set
            {
                SetValue(ListViewStyleProperty, value);
            }
        }

        public Style ListViewItemStyle
        {
            get { return (Style)GetValue(ListViewItemStyleProperty); }
            // Same rule as ListViewStyle: a value set through a style or binding does not pass
            // through this setter.
            set
            {
                SetValue(ListViewItemStyleProperty, value);
            }
        }

        /// <summary>
        /// Read through GetValue like the Style slots. A consumer applying it must handle the null
        /// default.
        /// </summary>
        public ControlTemplate AnimationTemplate
        {
            get { return (ControlTemplate)GetValue(AnimationTemplateProperty); }
            set { SetValue(AnimationTemplateProperty, value); }
        }

        public ControlTemplate LineTemplate
        {
            get { return (ControlTemplate)GetValue(LineTemplateProperty); }
            set { SetValue(LineTemplateProperty, value); }
        }

        // construction
        static ConnectionTypeControl()
        {
            // Without this override the control keeps the default style key of its base class. WPF
            // would then not apply the theme style defined for ConnectionTypeControl, and the
            // control would have no template and render nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionTypeControl), new FrameworkPropertyMetadata(typeof(ConnectionTypeControl)));
        }
    } // eo class
} // eo namespace
