/*
 * A TextBox that can cap its text at a byte count and can refuse leading spaces. When
 * AreLeadingSpacesAllowed is false, typed spaces are screened in PreviewKeyDown and pastes in a
 * pasting handler. Every TextChanged passes the text through ByteString.LimitStringByBytes
 * whenever TotalBytes holds anything other than int.MinValue or int.MaxValue. The handler rewrites
 * Text with itself detached, so the rewrite does not re-enter it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse.Library.StringService;

namespace Cyvezo.Fuse.UI.Popups.Controls
{
    public class DisplayNameTextBox : TextBox
    {
        private readonly ByteString _ByteString;
        private const string SPACE = " ";

        public static readonly DependencyProperty AreLeadingSpacesAllowedProperty =
            DependencyProperty.Register("AreLeadingSpacesAllowed", typeof(bool),
            typeof(DisplayNameTextBox), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to int.MaxValue, which the change handler treats as no limit, as it does
        /// int.MinValue. Any other value, including 0 or a negative, turns truncation on.
        /// </summary>
        public static readonly DependencyProperty TotalBytesProperty =
            DependencyProperty.Register("TotalBytes", typeof(int),
            typeof(DisplayNameTextBox), new PropertyMetadata(int.MaxValue));

        public bool AreLeadingSpacesAllowed
        {
            get { return (bool) GetValue(AreLeadingSpacesAllowedProperty); }
            set { SetValue(AreLeadingSpacesAllowedProperty, value); }
        }
        public int TotalBytes
        {
            get { return (int) GetValue(TotalBytesProperty); }
            set { SetValue(TotalBytesProperty, value); }
        }

        /// <summary>
        /// Handlers are attached here. Unloaded detaches them, and Loaded attaches them again.
        /// </summary>
        public DisplayNameTextBox()
        {
            _ByteString = new ByteString();
            Unloaded += TextBox_Unloaded;
            Loaded += TextBox_Loaded;
            
            AddLeadingSpaceEvents();
            AddTotalByteEvents();
        }
        ~DisplayNameTextBox()
        {
            RemoveTotalByteEvents();
            RemoveLeadingSpaceEvents();
        }
        private void RemoveTotalByteEvents()
        {
            TextChanged -= TextBox_TextChanged;
        }

        private void AddTotalByteEvents()
        {
            TextChanged += TextBox_TextChanged;
        }

        private void RemoveLeadingSpaceEvents()
        {
            PreviewKeyDown -= TextBox_PreviewKeyDown;
            DataObject.RemovePastingHandler(this, TextBox_Pasting);
        }

        private void AddLeadingSpaceEvents()
        {
            PreviewKeyDown += TextBox_PreviewKeyDown;
            DataObject.AddPastingHandler(this, TextBox_Pasting);
        }

        /// <summary>
        /// Removing before adding keeps a single subscription per handler. Removing a handler that
        /// is not attached does nothing, while adding alone would attach a second copy when Loaded
        /// follows the constructor's attachment with no Unloaded in between, running each check
        /// twice.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            RemoveTotalByteEvents();
            RemoveLeadingSpaceEvents();
            AddLeadingSpaceEvents();
            AddTotalByteEvents();
        }

        private void TextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            RemoveTotalByteEvents();
            RemoveLeadingSpaceEvents();
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only do byte check when a byte limit has been set
            if (TotalBytes != int.MinValue && TotalBytes != int.MaxValue)
            {
                // Detaching first stops the Text assignment below from raising TextChanged into
                // this handler again. The caret index is saved because replacing Text would
                // otherwise reset the caret.
                TextChanged -= TextBox_TextChanged;
                int index = CaretIndex;

                Text = _ByteString.LimitStringByBytes(Text, TotalBytes);

                CaretIndex = index;
                TextChanged += TextBox_TextChanged;

            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e != null)
            {
                if (e.Key.Equals(Key.Space))
                {
                    //Temp text box text with space and check whether it would start with a space
                    string DummyTempText = this.Text.Insert(CaretIndex, SPACE);
                    // The check tests the resulting string, not the caret position. Text ab with
                    // the caret at 0 becomes " ab" and the space is swallowed; text " ab" with the
                    // caret at 3 becomes " ab " and the space is swallowed too.
                    if (!AreLeadingSpacesAllowed && DummyTempText.StartsWith(SPACE))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!AreLeadingSpacesAllowed)
            {
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    string text = e.DataObject.GetData(typeof(string)) as string;
                    // A string paste is refused only when it is null, or when it starts with a
                    // space and is pasted at caret 0. Pasting " x" at caret 2 goes through, and
                    // data with no string form is refused outright below.
                    if (text == null || (text.StartsWith(SPACE) && CaretIndex == 0))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand();
                }
            }
        }
    }
}
