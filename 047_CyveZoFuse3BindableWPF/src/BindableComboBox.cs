/*
 * Extends ComboBox with bindable commands for selection changes and for the drop-down opening and
 * closing, plus two optional predicates that can veto a newly selected item. The static
 * constructor overrides SelectedItem metadata so every SelectedItem change reaches
 * OnCoerceSelectedItemFunctionChanged. Once the control is loaded, that callback queues a check on
 * the application dispatcher. A predicate returning false restores the previous item through
 * RevertSelectedItem, whose _IsSelectionCoerced flag stops the restore from being checked again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableComboBox : ComboBox
    {
        /// <summary>
        /// True only while RevertSelectedItem assigns SelectedItem, so the change callback it
        /// triggers synchronously is ignored.
        /// </summary>
        private bool _IsSelectionCoerced = false;

        static BindableComboBox()
        {
            SelectionChangedCommandProperty = DependencyProperty.Register("SelectionChangedCommand", typeof(ICommand), typeof(BindableComboBox), new PropertyMetadata(null));
            SelectionChangedCommandParameterProperty = DependencyProperty.Register("SelectionChangedCommandParameter", typeof(object), typeof(BindableComboBox), new PropertyMetadata(null));

            // The field is named DropDownOpenedProperty, but the registered name
            // DropDownOpenedCommand matches the CLR wrapper, which is what XAML bindings use.
            DropDownOpenedProperty = DependencyProperty.Register("DropDownOpenedCommand", typeof(ICommand), typeof(BindableComboBox), new PropertyMetadata(null));
            DropDownOpenedCommandParameterProperty = DependencyProperty.Register("DropDownOpenedCommandParameter", typeof(object), typeof(BindableComboBox), new PropertyMetadata(null));

            DropDownClosedProperty = DependencyProperty.Register("DropDownClosedCommand", typeof(ICommand), typeof(BindableComboBox), new PropertyMetadata(null));
            DropDownClosedCommandParameterProperty = DependencyProperty.Register("DropDownClosedCommandParameter", typeof(object), typeof(BindableComboBox), new PropertyMetadata(null));

            CoerceSelectedItemFunctionProperty = DependencyProperty.Register("CoerceSelectedItemFunction", typeof(Func<object, bool>), typeof(BindableComboBox), new PropertyMetadata(null));
            CoerceSelectedItemFunctionAsyncProperty = DependencyProperty.Register("CoerceSelectedItemFunctionAsync", typeof(Func<object, Task<bool>>), typeof(BindableComboBox), new PropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableComboBox), new FrameworkPropertyMetadata(typeof(BindableComboBox)));

            // Keeps SelectedItem two-way by default for this type while attaching the change
            // callback that drives the veto; the default value stays null.
            Selector.SelectedItemProperty.OverrideMetadata(typeof(BindableComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCoerceSelectedItemFunctionChanged));
        }

        public static readonly DependencyProperty SelectionChangedCommandProperty;
        public ICommand SelectionChangedCommand
        {
            get { return (ICommand)GetValue(SelectionChangedCommandProperty); }
            set { SetValue(SelectionChangedCommandProperty, value); }
        }

        public static readonly DependencyProperty SelectionChangedCommandParameterProperty;
        public object SelectionChangedCommandParameter
        {
            get { return (object)GetValue(SelectionChangedCommandParameterProperty); }
            set { SetValue(SelectionChangedCommandParameterProperty, value); }
        }

        public static readonly DependencyProperty DropDownOpenedProperty;
        public ICommand DropDownOpenedCommand
        {
            get { return (ICommand)GetValue(DropDownOpenedProperty); }
            set { SetValue(DropDownOpenedProperty, value); }
        }

        public static readonly DependencyProperty DropDownOpenedCommandParameterProperty;
        public object DropDownOpenedCommandParameter
        {
            get { return (object)GetValue(DropDownOpenedCommandParameterProperty); }
            set { SetValue(DropDownOpenedCommandParameterProperty, value); }
        }

        public static readonly DependencyProperty DropDownClosedProperty;
        public ICommand DropDownClosedCommand
        {
            get { return (ICommand)GetValue(DropDownClosedProperty); }
            set { SetValue(DropDownClosedProperty, value); }
        }

        public static readonly DependencyProperty DropDownClosedCommandParameterProperty;
        public object DropDownClosedCommandParameter
        {
            get { return (object)GetValue(DropDownClosedCommandParameterProperty); }
            set { SetValue(DropDownClosedCommandParameterProperty, value); }
        }

        /// <summary>
        /// Synchronous veto: it receives the newly selected item and returns false to restore the
        /// previous one. Null means no check.
        /// </summary>
        public static readonly DependencyProperty CoerceSelectedItemFunctionProperty;
        public Func<object, bool> CoerceSelectedItemFunction
        {
            get { return (Func<object, bool>)GetValue(CoerceSelectedItemFunctionProperty); }
            set { SetValue(CoerceSelectedItemFunctionProperty, value); }
        }

        /// <summary>
        /// Asynchronous veto. Its result arrives through the Await continuation, so a revert can
        /// land some time after the selection changed.
        /// </summary>
        public static readonly DependencyProperty CoerceSelectedItemFunctionAsyncProperty;
        public Func<object, Task<bool>> CoerceSelectedItemFunctionAsync
        {
            get { return (Func<object, Task<bool>>)GetValue(CoerceSelectedItemFunctionAsyncProperty); }
            set { SetValue(CoerceSelectedItemFunctionAsyncProperty, value); }
        }

        private static void OnCoerceSelectedItemFunctionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (BindableComboBox)d;

            // Changes made before the control is loaded, such as the first binding value, are
            // accepted unchecked. Changes made by RevertSelectedItem are skipped.
            if (comboBox.IsLoaded && !comboBox._IsSelectionCoerced)
            {
                // BeginInvoke defers the check until the current SelectedItem change and its
                // SelectionChanged handling have completed.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Comparing with false means a null function, which yields null, leaves the
                    // selection alone. Example: A is selected, the user picks B, the predicate
                    // returns false for B, and SelectedItem is set back to A.
                    if (comboBox.CoerceSelectedItemFunction?.Invoke(e.NewValue) == false)
                    {
                        comboBox.RevertSelectedItem(e.OldValue);
                    }

                    // Runs independently of the synchronous check and still receives the new item,
                    // so either predicate returning false restores e.OldValue.
                    comboBox.CoerceSelectedItemFunctionAsync?.Invoke(e.NewValue).Await(p =>
                    {
                        if (!p)
                        {
                            comboBox.RevertSelectedItem(e.OldValue);
                        }
                    });
                });
            }
        }

        private void RevertSelectedItem(object oldValue)
        {
            // Setting SelectedItem re-enters OnCoerceSelectedItemFunctionChanged synchronously,
            // with the old value as the new one. The flag makes that call return without queueing
            // another check.
            _IsSelectionCoerced = true;
            SelectedItem = oldValue;
            _IsSelectionCoerced = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Runs for every selection change, including the one RevertSelectedItem makes after a
            // veto.
            SelectionChangedCommand?.ExecuteIfCanExecute(SelectionChangedCommandParameter);
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);

            DropDownOpenedCommand?.ExecuteIfCanExecute(DropDownOpenedCommandParameter);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);

            DropDownClosedCommand?.ExecuteIfCanExecute(DropDownClosedCommandParameter);
        }
    }
}
