/*
 * Title bar control that drives its host window: dragging moves it, a double-click or the maximize
 * button toggles maximized, and there are minimize and close buttons plus a level-one menu opened
 * below a button. It finds the host Window by walking up the visual tree, first in the constructor
 * and again when Loaded. When the window closes, the handler detaches itself and gives focus back
 * to the owner window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for TitleControl.xaml
    /// </summary>
    public partial class TitleControl : UserControl, INotifyPropertyChanged
    {
        private Window _ParentWindow;
        public Window ParentWindow
        {
            get
            {
                return _ParentWindow;
            }
            set
            {
                if (_ParentWindow != value)
                {
                    _ParentWindow = value;
                    // Raises the change only when the reference actually changes.
                    NotifyChange("ParentWindow");
                }
            }
        }
        private TopLevelNavigation _TopLevelNavigation = new TopLevelNavigation();
        public TopLevelNavigation TopLevelNavigation
        {
            get { return _TopLevelNavigation; }
            set
            {
                _TopLevelNavigation = value;
                // Unlike ParentWindow, this raises the change on every set, even for the same
                // value.
                NotifyChange(PropertyNames.TopLevelNavigation);
            }
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public TitleControl()
        {
            InitializeComponent();
            // At construction the control is normally not yet in a window's visual tree, so this
            // often gives null; UserControl_Loaded repeats the search.
            this._ParentWindow = FindParentWindow(this);

            // Attach Closing event to handle cleanning of memory
            if (this._ParentWindow != null)
            {
                this._ParentWindow.Closing += _ParentWindow_Closing;
            }
        }

        #region Eventhandlers
        private Window FindParentWindow(DependencyObject child)
        {
            // Recurses upward and returns the nearest Window ancestor, or null when the root is
            // reached without finding one.
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            // Check if we have reached the top of the visual tree (Main Window)
            if (parent == null)
                return null;

            // Process the result
            Window parentWindow = parent as Window;
            if (parentWindow != null)
                return parentWindow;

            // If not found, continue searching up the tree
            return FindParentWindow(parent);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded adds one more Closing subscription, and each call of the handler removes
            // only one.
            this.ParentWindow = FindParentWindow(this);

            // Attach Closing event to handle cleanning of memory
            if (this.ParentWindow != null)
            {
                this.ParentWindow.Closing += _ParentWindow_Closing;
            }
        }

        void _ParentWindow_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribing releases the window's reference to this control's handler.
            _ParentWindow.Closing -= _ParentWindow_Closing;
            if (_ParentWindow.Owner != null)
            {
                // Hands focus to the owner so it becomes active as this window goes away.
                _ParentWindow.Owner.Focus();
            }
        }
        // WINDOW Standard Buttons event handling
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (this._ParentWindow != null)
            {
                this._ParentWindow.Close();
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses that start on a Button are left to that button, so a drag does not swallow
            // its click.
            if (this._ParentWindow == null || e.OriginalSource is Button) return;

            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove needs the left button held down, hence the check above.
                this._ParentWindow.DragMove();
            }
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            if (this._ParentWindow != null)
            {
                this._ParentWindow.WindowState = WindowState.Minimized;
            }
        }

        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (this._ParentWindow != null)
            {
                if (this._ParentWindow.WindowState == WindowState.Maximized)
                {
                    this._ParentWindow.WindowState = WindowState.Normal;
                }
                else
                {
                    this._ParentWindow.WindowState = WindowState.Maximized;
                }
            }
        }

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the maximize toggle; its sender and args are unused, so passing nulls is
            // fine.
            if (e.ChangedButton != MouseButton.Left || e.OriginalSource is Button) return;

            this.Maximize_Click(null, null);
        }
        #endregion

        /// <summary>
        /// Method for INotifyPropertyChanged implementation
        /// </summary>
        /// <param name="propertyName"></param>
        protected void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Measurement Module button
        private void MeasurementModule_Click(object sender, RoutedEventArgs e)
        {
            // Anchors the menu below LevelOneButton before it opens, so it appears under that
            // button.
            LevelOneMenu.PlacementTarget = LevelOneButton;
            LevelOneMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            LevelOneMenu.IsOpen = true;
        }
        #endregion

        #region Propertynames
        /// <summary>
        /// Constant property names passed to NotifyChange, so bindings and the raised event use the
        /// same spelling.
        /// </summary>
        public static class PropertyNames
        {
            public const string TopLevelNavigation = "TopLevelNavigation";
        }
        #endregion
    }
}
