/*
 * Subclasses ToggleButton so each state change it reports can run a bindable ICommand with its own
 * bindable parameter, with four command/parameter pairs: toggle, checked, unchecked and
 * indeterminate. Each override lets the base class do its work first, then reads its command
 * property, skips a null command, and hands the matching parameter to ExecuteIfCanExecute. Because
 * base.OnToggle is what changes IsChecked, a click runs the state command (checked, unchecked or
 * indeterminate) before ToggleCommand. The pairs share no state beyond their dependency
 * properties.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.WPF
{
    /// <summary>
    /// BindableToggleButton includes 4 commands which are not mutually exclusive, i.e. the ToggleCommand will be executed along with the
    /// CheckedCommand (IsChecked == true).
    /// If the IsThreeState attribute is set to true, the IndeterminateCommand is executed if IsChecked == null, otherwise the
    /// UncheckedCommand will be executed.
    /// </summary>
    public class BindableToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// Every command and parameter property defaults to null, so nothing runs until a command
        /// is bound or assigned. Registering them as dependency properties is what lets XAML bind
        /// them to view-model commands.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ToggleCommandProperty = System.Windows.DependencyProperty.Register("ToggleCommand", typeof(System.Windows.Input.ICommand), typeof(BindableToggleButton), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty ToggleCommandParameterProperty = System.Windows.DependencyProperty.Register("ToggleCommandParameter", typeof(object), typeof(BindableToggleButton), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty CheckedCommandProperty = System.Windows.DependencyProperty.Register("CheckedCommand", typeof(System.Windows.Input.ICommand), typeof(BindableToggleButton), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty CheckedCommandParameterProperty = System.Windows.DependencyProperty.Register("CheckedCommandParameter", typeof(object), typeof(BindableToggleButton), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty UncheckedCommandProperty = System.Windows.DependencyProperty.Register("UncheckedCommand", typeof(System.Windows.Input.ICommand), typeof(BindableToggleButton), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty UncheckedCommandParameterProperty = System.Windows.DependencyProperty.Register("UncheckedCommandParameter", typeof(object), typeof(BindableToggleButton), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty IndeterminateCommandProperty = System.Windows.DependencyProperty.Register("IndeterminateCommand", typeof(System.Windows.Input.ICommand), typeof(BindableToggleButton), new System.Windows.PropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty IndeterminateCommandParameterProperty = System.Windows.DependencyProperty.Register("IndeterminateCommandParameter", typeof(object), typeof(BindableToggleButton), new System.Windows.PropertyMetadata(null));

        /// <summary>
        /// The getter and setter go through GetValue and SetValue only, so bindings and styles that
        /// set the dependency property are seen here too.
        /// </summary>
        public System.Windows.Input.ICommand ToggleCommand
        {
            get
            {
                return base.GetValue(BindableToggleButton.ToggleCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableToggleButton.ToggleCommandProperty, value);
            }
        }

        public object ToggleCommandParameter
        {
            get
            {
                return base.GetValue(BindableToggleButton.ToggleCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableToggleButton.ToggleCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand CheckedCommand
        {
            get
            {
                return base.GetValue(BindableToggleButton.CheckedCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableToggleButton.CheckedCommandProperty, value);
            }
        }

        public object CheckedCommandParameter
        {
            get
            {
                return base.GetValue(BindableToggleButton.CheckedCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableToggleButton.CheckedCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand UncheckedCommand
        {
            get
            {
                return base.GetValue(BindableToggleButton.UncheckedCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableToggleButton.UncheckedCommandProperty, value);
            }
        }

        public object UncheckedCommandParameter
        {
            get
            {
                return base.GetValue(BindableToggleButton.UncheckedCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableToggleButton.UncheckedCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand IndeterminateCommand
        {
            get
            {
                return base.GetValue(BindableToggleButton.IndeterminateCommandProperty) as System.Windows.Input.ICommand;
            }
            set
            {
                base.SetValue(BindableToggleButton.IndeterminateCommandProperty, value);
            }
        }

        public object IndeterminateCommandParameter
        {
            get
            {
                return base.GetValue(BindableToggleButton.IndeterminateCommandParameterProperty);
            }
            set
            {
                base.SetValue(BindableToggleButton.IndeterminateCommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Overrides the default style key so WPF looks up a style keyed by BindableToggleButton
        /// instead of the ToggleButton one.
        /// </summary>
        static BindableToggleButton()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableToggleButton), new System.Windows.FrameworkPropertyMetadata(typeof(BindableToggleButton)));
        }

        /// <summary>
        /// WPF calls OnToggle from a click, not when IsChecked is set by code or a binding, so
        /// ToggleCommand follows user clicks while the other three commands also follow
        /// programmatic state changes.
        /// </summary>
        protected override void OnToggle()
        {
            // base.OnToggle sets IsChecked, which synchronously raises the OnChecked, OnUnchecked
            // or OnIndeterminate hook below, so the state command has already run when the code
            // after this line executes.
            base.OnToggle();
            System.Windows.Input.ICommand command = ToggleCommand;
            if (command == null)
            {
                return;
            }
            command.ExecuteIfCanExecute(ToggleCommandParameter);
        }

        /// <summary>
        /// Runs whenever IsChecked becomes true, whether from a click or from a binding, after the
        /// base class has raised the Checked event.
        /// </summary>
        protected override void OnChecked(System.Windows.RoutedEventArgs e)
        {
            base.OnChecked(e);
            System.Windows.Input.ICommand command = CheckedCommand;
            if (command == null)
            {
                return;
            }
            command.ExecuteIfCanExecute(CheckedCommandParameter);
        }

        /// <summary>
        /// Runs when IsChecked becomes false; with IsThreeState a click cycles true, null, false,
        /// so this hook follows the indeterminate one.
        /// </summary>
        protected override void OnUnchecked(System.Windows.RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            System.Windows.Input.ICommand command = UncheckedCommand;
            if (command == null)
            {
                return;
            }
            command.ExecuteIfCanExecute(UncheckedCommandParameter);
        }

        /// <summary>
        /// Reached only when IsChecked becomes null, which a click produces only when IsThreeState
        /// is true.
        /// </summary>
        protected override void OnIndeterminate(System.Windows.RoutedEventArgs e)
        {
            base.OnIndeterminate(e);
            System.Windows.Input.ICommand command = IndeterminateCommand;
            if (command == null)
            {
                return;
            }
            command.ExecuteIfCanExecute(IndeterminateCommandParameter);
        }
    }


}
