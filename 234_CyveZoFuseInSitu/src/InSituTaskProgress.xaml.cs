/*
 * Shows the wizard's tasks as a list that follows the wizard's current task. Whenever the
 * DataContext changes, the list is rebuilt from the wizard's Tasks, and SelectedItem is bound one
 * way to CurrentTask. Mouse presses on items are swallowed so the user cannot change the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Interaction logic for InSituTaskProgress.xaml
    /// </summary>
    public partial class InSituTaskProgress : UserControl
    {
        #region CONSTRUCTORS
        public InSituTaskProgress()
        {
            InitializeComponent();
            // The list is built when the DataContext is set, since the constructor has no wizard
            // yet.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(InSituTaskProgress_DataContextChanged);
        }

        #endregion // CONSTRUCTORS

        #region PRIVATE_EVENT_HANDLER
        private void InSituTaskProgress_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.InitializeTaskList();
        }
        #endregion
        #region PRIVATE_METHODS
        /// <summary>
        /// Initialize progress indicator
        /// </summary>
        private void InitializeTaskList()
        {
            // Non-null tasks alternate with null entries that serve as separators between them.
            // Example: tasks A and B give [A, null, B].
            var tasks = new List<IPreparationWizardTask>();
            var wizard = (DataContext as PreparationWizard);
            if (wizard != null)
            {
                foreach (var task in wizard.Tasks)
                {
                    if (task != null)
                    {
                        tasks.Add(task);
                        tasks.Add(null);
                    }
                }
            }
            // The trailing separator is removed, so separators appear only between tasks.
            if (tasks.Count() > 0 && tasks.Last() == null)
            {
                tasks.RemoveAt(tasks.Count() - 1);
            }
            PreparationTaskList.ItemsSource = tasks;
            // If the DataContext is not a PreparationWizard, the list is empty and the binding
            // source is null.
            PreparationTaskList.SetBinding(Selector.SelectedItemProperty, new Binding("CurrentTask") { Source = wizard, Mode = BindingMode.OneWay });
        }
        #endregion PRIVATE_METHODS

        #region UI_EVENT_HANDLERS

        /// <summary>
        /// Do not allow to change manually the selected item
        /// </summary>
        private void ListBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

    }
}
