namespace CyveZo.Fuse.UI.CustomViews.DomainViewer
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using CyveZo.Fuse.Library.UndoRedo;

    /// <summary>
    /// A window for examining the undo and redo queues in an interactive fashion. The undo and redo queues can be double clicked
    /// to populate the redo and undo queues, respectively. A check box is provided to show the details of each undo and redo
    /// history not just the change descriptions.
    /// </summary>
    public partial class UndoRedoHistory : Window
    {
        /// <summary>
        /// The stack name that is bound to this window when first opened.
        /// </summary>
        private string _SavedStackName = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public UndoRedoHistory()
        {
            this.InitializeComponent();

            // The stack name is captured in Loaded rather than here so that it reflects the stack
            // active when the window is shown, and Closing puts it back after any switching done
            // in the combo box.
            this.Loaded += UndoRedoHistory_Loaded;
            this.Closing += UndoRedoHistory_Closing;
        }

        private void UndoRedoHistory_Loaded(object sender, RoutedEventArgs e)
        {
            this._SavedStackName = UndoRedo.StackName;
            this.StackNames.SelectedItem = this._SavedStackName;
        }

        private void UndoRedoHistory_Closing(object sender, CancelEventArgs e)
        {
            // Restores the stack that was active on open, so choosing another stack in this window
            // only lasts while the window is open.
            UndoRedo.StackName = this._SavedStackName;
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox listbox = (ListBox)sender;

            // thes items are added to the end of the list box and no list sort is enabled so we number from the end
            int number = listbox.Items.Count - listbox.SelectedIndex;

            if (listbox.SelectedItem != null)
            {
                // The Tag values "Undo" and "Redo" set in the XAML choose which queue is acted on;
                // any other tag does nothing.
                switch (listbox.Tag.ToString())
                {
                    case ("Undo"):
                        if (UndoRedo.Instance.CanUndo)
                        {
                            UndoRedo.UndoChange(number);
                        }

                        break;

                    case ("Redo"):
                        if (UndoRedo.Instance.CanRedo)
                        {
                            UndoRedo.RedoChange(number);
                        }

                        break;
                }
            }

            // IsChecked is a nullable bool, so only an explicit false closes the window; a checked
            // box keeps it open for further double-clicks.
            if (KeepAlive.IsChecked == false)
            {
                this.Close();
            }
        }

        private void ExecuteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Dispatch goes by the command's Name, so it relies on the names passed to
            // CreateCommand ("Undo", "Redo", "Cancel") staying the same.
            string commandName = ((RoutedCommand)e.Command).Name;

            switch (commandName)
            {
                case ("Undo"):
                    UndoRedo.UndoChange();
                    break;

                case ("Redo"):
                    UndoRedo.RedoChange();
                    break;

                case ("Cancel"):
                    this.Close();
                    break;

                default:
                    break;
            }
        }

        private void CheckExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string commandName = ((RoutedCommand)e.Command).Name;

            // Cancel has no CanExecute handler in the XAML, so the default of false never reaches
            // it; any other command falls through and stays disabled.
            switch (commandName)
            {
                case ("Undo"):
                    e.CanExecute = UndoRedo.Instance.CanUndo;
                    break;

                case ("Redo"):
                    e.CanExecute = UndoRedo.Instance.CanRedo;
                    break;
            }
        }

        private void ClearStack(object sender, RoutedEventArgs e)
        {
            UndoRedo.ClearStack();
        }

        private void OnShowDetails(object sender, RoutedEventArgs e)
        {
            // The check box has no third state set, so IsChecked is never null here and Value does
            // not throw.
            UndoRedo.Instance.ShowRecords = this.ShowDetails.IsChecked.Value;
        }

        private void StackNameChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // The as-cast yields null for a non-string item, and the null-or-empty check then
                // skips it, so the current stack is left as it is.
                string stackName = e.AddedItems[0] as string;
                if (!string.IsNullOrEmpty(stackName))
                {
                    UndoRedo.StackName = stackName;
                }
            }
        }
    }
}
