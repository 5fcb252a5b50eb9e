/*
 * Code-behind for the main window: loads the XAML layout and closes the window when its close
 * handler fires.
 */
using System.Windows;

namespace Noah4RegistrationTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
