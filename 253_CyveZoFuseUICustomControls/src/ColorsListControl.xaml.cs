using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for ColorsListControl.xaml
    /// </summary>
    public partial class ColorsListControl
    {
        public static RoutedUICommand SelectColorCommand = new RoutedUICommand("SelectColorCommand", "SelectColorCommand", typeof(ColorsListControl));
        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event; it does
        /// not bubble to parents.
        /// </summary>
        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent("ClosePopupEvent", 
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ColorsListControl));

        /// <summary>
        /// Dependency propery for the CurrentColor.
        /// </summary>
        public static DependencyProperty CurrentColorProperty =
            DependencyProperty.Register(
            "CurrentColor", 
            typeof(SolidColorBrush), 
            typeof(ColorsListControl), 
            new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Occurs when ever the CurrentColor is changed.
        /// </summary>
        public event RoutedEventHandler ColorChanged
        {
            add { this.AddHandler(ColorChangedEvent, value); }
            remove { this.RemoveHandler(ColorChangedEvent, value); }
        }

        /// <summary>
        /// Constructs the ColorControl
        /// </summary>
        public ColorsListControl()
        {
            // Set before InitializeComponent so the XAML bindings, such as the border's
            // CurrentColor, resolve against this control.
            this.DataContext = this;
            InitializeComponent();
            this.CommandBindings.Add(new CommandBinding(SelectColorCommand, SelectColorCommandExecute, null) );
        }

        /// <summary>
        /// Gets the current selected color of this control.
        /// </summary>
        public SolidColorBrush CurrentColor
        {
            get { return (SolidColorBrush)GetValue(CurrentColorProperty); }
            set
            {
                SetValue(CurrentColorProperty, value);
                // The event is raised only by this setter, even when the new brush matches the old
                // one; SetValue called elsewhere does not raise it.
                RaiseColorChangedEvent();
            }
        }

        /// <summary>
        /// Raises the colro changed event,
        /// </summary>
        protected void RaiseColorChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ColorChangedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Hides the pop up when one of the buttons is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing the popup also unchecks ColorButton through the two-way IsOpen binding.
            popup.IsOpen = false;
            e.Handled = false;
        }

        /// <summary>
        /// Change the current color
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectColorCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is the swatch's Background brush, whose text form, such as
            // "#FF1F497D", converts back to a Color.
            CurrentColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(e.Parameter.ToString()));
        }

        private static class PropertyNames
        {
            public const string CurrentColor = "CurrentColor";
        }
    }
}
