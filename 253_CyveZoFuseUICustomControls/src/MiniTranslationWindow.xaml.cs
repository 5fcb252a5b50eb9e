/*
 * Lets the user edit the text of a list of ObjectName strings in place and write the edits to the
 * string service. The constructor snapshots each item's StringValue and State by StringID, and
 * Cancel writes those snapshots back into the same objects the item list shows. Saving sends every
 * item to TranslateString and then calls Save on the service. A failure at either step shows an
 * error and restores the snapshots, and the window closes after any save attempt.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using System.Globalization;
using System.Collections.Generic;
using CyveZo.Fuse.Library.StringService;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for MiniTranslationWindow.xaml
    /// </summary>
    public partial class MiniTranslationWindow
    {
        private List<ObjectName> _objectNames;
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Keyed by StringID, so the list must not hold two items with the same ID, because
        /// SortedList.Add throws on a duplicate key.
        /// </summary>
        private SortedList<long, string> _originalValues = new SortedList<long, string>();
        private SortedList<long, string> _originalStates = new SortedList<long, string>();

        public MiniTranslationWindow(List<ObjectName> objectNames)
        {
            _objectNames = objectNames;
            InitializeComponent();
            
            foreach (ObjectName objectName in objectNames)
            {
                _originalValues.Add(objectName.StringID, objectName.StringValue);
				_originalStates.Add(objectName.StringID, objectName.State);
            }

            // The items control edits these same ObjectName instances, which is why Cancel has to
            // write the saved values back into them.
            items.ItemsSource = objectNames;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // This only restores the values; the handler does not close the window.
            Cancel();
        }

        private void Cancel()
        {
            foreach (ObjectName objectName in _objectNames)
            {
                objectName.StringValue = _originalValues[objectName.StringID];
                objectName.State = _originalStates[objectName.StringID];
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            bool isSuccess = true;

            foreach (ObjectName objectName in _objectNames)
            {
                // IDs are sent as invariant-culture text, so StringID 1200 becomes "1200" whatever
                // the UI culture is.
                if (!_StringServiceManager.TranslateString(objectName.StringID.ToString(CultureInfo.InvariantCulture), objectName.StringValue))
                {
                    MessageBox.Show("Unable to update string", "Translation", MessageBoxButton.OK, MessageBoxImage.Error);
                    isSuccess = false;
                    Cancel();
                    // The first failed item stops the loop, and isSuccess being false skips the
                    // service Save below.
                    break;
                }
            }

            if (isSuccess && !_StringServiceManager.Save())
            {
                MessageBox.Show("Unable to save file", "Translation", MessageBoxButton.OK, MessageBoxImage.Error);
                Cancel();
            }

            Close();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            ObjectName objname = (textbox.DataContext as ObjectName);

            // Any difference from OriginalString marks the item for review; typing the original
            // text back does not clear that state here.
            if (objname.StringValue != objname.OriginalString)
            {
                objname.State = "needs-review";
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is no longer pressed; that exception is swallowed
            // so a press on the window body cannot end the program.
            try
            {
                base.OnMouseLeftButtonDown(e);                
                this.DragMove();
            }
            catch
            {
            }
        }
    }
}
