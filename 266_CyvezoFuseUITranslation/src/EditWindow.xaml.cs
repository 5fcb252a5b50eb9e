using System.Windows;

namespace Cyvezo.Fuse.UI.Translation
{
    /// <summary>
    /// Interaction logic for EditWindow.xaml
    /// </summary>
    public partial class EditWindow : Window
    {
        public string OriginalString { get; set; }
        /// <summary>
        /// The two-way binding updates this on every keystroke, so it holds the edited text even
        /// after Cancel. Read it only when ShowDialog returned true.
        /// </summary>
        public string TranslatedString { get; set; }

        /// <summary>
        /// Constructor for EditWindow
        /// </summary>
        public EditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes window indicating user accepted edit.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // This makes ShowDialog return true, which the caller requires before copying
            // TranslatedString back.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closes window indicating user canceled the edit.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
