/*
 * Extends CheckBox with four bindable command and parameter pairs: toggle, checked, unchecked and
 * indeterminate. The static constructor registers them as dependency properties. Each On...
 * override first lets the base class do its work and raise its event, then passes the paired
 * parameter to ExecuteIfCanExecute on the bound command. When no command is bound, the
 * null-conditional call skips it. A click goes through OnToggle, whose base call changes
 * IsChecked, so the state-specific command runs before ToggleCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableCheckBox : CheckBox
    {
        /// <summary>
        /// Assigns every readonly DependencyProperty field. They have no initializers, so
        /// registration has to happen here, before any instance reads them; each defaults to null.
        /// </summary>
        static BindableCheckBox()
        {
            ToggleCommandProperty = DependencyProperty.Register("ToggleCommand", typeof(ICommand), typeof(BindableCheckBox), new PropertyMetadata(null));
            ToggleCommandParameterProperty = DependencyProperty.Register("ToggleCommandParameter", typeof(object), typeof(BindableCheckBox), new PropertyMetadata(null));

            CheckedCommandProperty = DependencyProperty.Register("CheckedCommand", typeof(ICommand), typeof(BindableCheckBox), new PropertyMetadata(null));
            CheckedCommandParameterProperty = DependencyProperty.Register("CheckedCommandParameter", typeof(object), typeof(BindableCheckBox), new PropertyMetadata(null));

            UncheckedCommandProperty = DependencyProperty.Register("UncheckedCommand", typeof(ICommand), typeof(BindableCheckBox), new PropertyMetadata(null));
            UncheckedCommandParameterProperty = DependencyProperty.Register("UncheckedCommandParameter", typeof(object), typeof(BindableCheckBox), new PropertyMetadata(null));

            IndeterminateCommandProperty = DependencyProperty.Register("IndeterminateCommand", typeof(ICommand), typeof(BindableCheckBox), new PropertyMetadata(null));
            IndeterminateCommandParameterProperty = DependencyProperty.Register("IndeterminateCommandParameter", typeof(object), typeof(BindableCheckBox), new PropertyMetadata(null));

            // Theme style lookup uses BindableCheckBox as the key rather than CheckBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableCheckBox), new FrameworkPropertyMetadata(typeof(BindableCheckBox)));
        }

        /// <summary>
        /// The CLR wrapper below only forwards to GetValue and SetValue, so bindings, styles and
        /// code all see the same stored value.
        /// </summary>
        public static readonly DependencyProperty ToggleCommandProperty;
        public ICommand ToggleCommand
        {
            get { return (ICommand)GetValue(ToggleCommandProperty); }
            set { SetValue(ToggleCommandProperty, value); }
        }

        public static readonly DependencyProperty ToggleCommandParameterProperty;
        public object ToggleCommandParameter
        {
            get { return (object)GetValue(ToggleCommandParameterProperty); }
            set { SetValue(ToggleCommandParameterProperty, value); }
        }

        /// <summary>
        /// Unlike ToggleCommand, this also fires when IsChecked is set to true in code or by a
        /// binding, because OnChecked follows any change to true.
        /// </summary>
        public static readonly DependencyProperty CheckedCommandProperty;
        public ICommand CheckedCommand
        {
            get { return (ICommand)GetValue(CheckedCommandProperty); }
            set { SetValue(CheckedCommandProperty, value); }
        }

        public static readonly DependencyProperty CheckedCommandParameterProperty;
        public object CheckedCommandParameter
        {
            get { return (object)GetValue(CheckedCommandParameterProperty); }
            set { SetValue(CheckedCommandParameterProperty, value); }
        }

        public static readonly DependencyProperty UncheckedCommandProperty;
        public ICommand UncheckedCommand
        {
            get { return (ICommand)GetValue(UncheckedCommandProperty); }
            set { SetValue(UncheckedCommandProperty, value); }
        }

        public static readonly DependencyProperty UncheckedCommandParameterProperty;
        public object UncheckedCommandParameter
        {
            get { return (object)GetValue(UncheckedCommandParameterProperty); }
            set { SetValue(UncheckedCommandParameterProperty, value); }
        }

        public static readonly DependencyProperty IndeterminateCommandProperty;
        public ICommand IndeterminateCommand
        {
            get { return (ICommand)GetValue(IndeterminateCommandProperty); }
            set { SetValue(IndeterminateCommandProperty, value); }
        }

        public static readonly DependencyProperty IndeterminateCommandParameterProperty;
        public object IndeterminateCommandParameter
        {
            get { return (object)GetValue(IndeterminateCommandParameterProperty); }
            set { SetValue(IndeterminateCommandParameterProperty, value); }
        }

        /// <summary>
        /// base.OnToggle advances IsChecked, which calls OnChecked, OnUnchecked or OnIndeterminate
        /// below. ToggleCommand runs only after that returns, so it sees the new state.
        /// </summary>
        protected override void OnToggle()
        {
            base.OnToggle();

            ToggleCommand?.ExecuteIfCanExecute(ToggleCommandParameter);
        }

        /// <summary>
        /// The base call raises the Checked routed event first, so event handlers run before
        /// CheckedCommand.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            CheckedCommand?.ExecuteIfCanExecute(CheckedCommandParameter);
        }

        /// <summary>
        /// Runs when IsChecked becomes false, which includes a click from the indeterminate state
        /// when IsThreeState is set.
        /// </summary>
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);

            UncheckedCommand?.ExecuteIfCanExecute(UncheckedCommandParameter);
        }

        /// <summary>
        /// Runs only when IsChecked becomes null; a click reaches that state only from checked,
        /// with IsThreeState true.
        /// </summary>
        protected override void OnIndeterminate(RoutedEventArgs e)
        {
            base.OnIndeterminate(e);

            IndeterminateCommand?.ExecuteIfCanExecute(IndeterminateCommandParameter);
        }
    }
}
