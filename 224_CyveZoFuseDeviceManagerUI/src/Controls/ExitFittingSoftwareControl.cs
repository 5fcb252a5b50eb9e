/*
 * Defines a WPF control with no behaviour of its own, with eight dependency properties: six
 * Styles, one ControlTemplate and one DataTemplate. A static constructor keys its default theme
 * style to its own type, and that style's template binds to these properties to build the visuals.
 * All the properties default to null, and nothing here validates them or reacts when they change.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    public class ExitFittingSoftwareControl : Control
    {
        /// <summary>
        /// This property is registered for this type as owner, so it is separate from the property
        /// of the same name on DisconnectControl, and setting one does not affect the other.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ExitFittingSoftwareControl));
        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(ExitFittingSoftwareControl));
        /// <summary>
        /// This is the only ControlTemplate property. If it stays null, a Control bound to it
        /// builds no visuals.
        /// </summary>
        public static readonly DependencyProperty QuestionTemplateProperty = DependencyProperty.Register("QuestionTemplate", typeof(ControlTemplate), typeof(ExitFittingSoftwareControl));
        public static readonly DependencyProperty QuestionOuterEllipseStyleProperty = DependencyProperty.Register("QuestionOuterEllipseStyle", typeof(Style), typeof(ExitFittingSoftwareControl));
        public static readonly DependencyProperty QuestionInnerEllipseStyleProperty = DependencyProperty.Register("QuestionInnerEllipseStyle", typeof(Style), typeof(ExitFittingSoftwareControl));
        public static readonly DependencyProperty QuestionPathStyleProperty = DependencyProperty.Register("QuestionPathStyle", typeof(Style), typeof(ExitFittingSoftwareControl));
        public static readonly DependencyProperty QuestionStyleProperty = DependencyProperty.Register("QuestionStyle", typeof(Style), typeof(ExitFittingSoftwareControl));
        /// <summary>
        /// If this DataTemplate stays null, content shown through it falls back to WPF's default
        /// presentation.
        /// </summary>
        public static readonly DependencyProperty ExitMessageTemplateProperty = DependencyProperty.Register("ExitMessageTemplate", typeof(DataTemplate), typeof(ExitFittingSoftwareControl));

        /// <summary>
        /// These accessors only forward to GetValue and SetValue. Bindings and XAML skip them, so
        /// logic added here would not always run.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        public ControlTemplate QuestionTemplate
        {
            get { return (ControlTemplate)GetValue(QuestionTemplateProperty); }
            set { SetValue(QuestionTemplateProperty, value); }
        }

        public Style QuestionOuterEllipseStyle
        {
            get { return (Style)GetValue(QuestionOuterEllipseStyleProperty); }
            set { SetValue(QuestionOuterEllipseStyleProperty, value); }
        }

        public Style QuestionInnerEllipseStyle
        {
            get { return (Style)GetValue(QuestionInnerEllipseStyleProperty); }
            set { SetValue(QuestionInnerEllipseStyleProperty, value); }
        }

        public Style QuestionPathStyle
        {
            get { return (Style)GetValue(QuestionPathStyleProperty); }
            set { SetValue(QuestionPathStyleProperty, value); }
        }

        public Style QuestionStyle
        {
            get { return (Style)GetValue(QuestionStyleProperty); }
            set { SetValue(QuestionStyleProperty, value); }
        }

        public DataTemplate ExitMessageTemplate
        {
            get { return (DataTemplate)GetValue(ExitMessageTemplateProperty); }
            set { SetValue(ExitMessageTemplateProperty, value); }
        }

        /// <summary>
        /// The static constructor runs after the static field initializers have registered the
        /// properties. It keys the theme style lookup to this type, and without it the key
        /// inherited from Control would be used instead.
        /// </summary>
        static ExitFittingSoftwareControl()
        {
            // set this control's visual template from generic
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExitFittingSoftwareControl), new FrameworkPropertyMetadata(typeof(ExitFittingSoftwareControl)));
        }
    }
}
