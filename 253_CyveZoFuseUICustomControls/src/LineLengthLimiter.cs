/*
 * Limits every line of a WPF TextBox to a set number of characters through an attached
 * MaxLineLength property. Setting the property above zero subscribes a shared TextChanged handler
 * and records the current text as the last valid value. An edit that makes any line too long
 * beeps, restores the recorded text and moves the caret to the edit's offset. A valid edit becomes
 * the new recorded text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class LineLengthLimiter
    {
        /// <summary>
        /// Zero, the default, disables the limit; any positive value turns it on.
        /// </summary>
        public static readonly DependencyProperty MaxLineLengthProperty =
            DependencyProperty.RegisterAttached("MaxLineLength", typeof(Int32),
            typeof(LineLengthLimiter), new UIPropertyMetadata(0, OnMaxLineLengthChanged));

        /// <summary>
        /// Kept per text box, so a rejected edit restores that box's own last valid text.
        /// </summary>
        private static readonly DependencyProperty PreviousValidTextProperty =
            DependencyProperty.RegisterAttached("PreviousValidText", typeof(string),
            typeof(LineLengthLimiter), new UIPropertyMetadata(null));

        public static int GetMaxLineLength(DependencyObject target)
        {
            return (int)target.GetValue(MaxLineLengthProperty);
        }
        public static void SetMaxLineLength(DependencyObject target, int value)
        {
            target.SetValue(MaxLineLengthProperty, value);
        }

        private static void OnMaxLineLengthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            OnMaxLineLengthChanged(o, (int)e.OldValue, (int)e.NewValue);
        }
        private static void OnMaxLineLengthChanged(DependencyObject o, int oldValue, int newValue)
        {
            TextBoxBase textBoxBase = o as TextBoxBase;
            if (textBoxBase == null)
                return;

            // Removing before adding keeps exactly one handler attached when the limit changes,
            // for example from 5 to 10.
            if (oldValue > 0)
                textBoxBase.TextChanged -= OnTextChanged;
            if (newValue > 0)
            {
                textBoxBase.TextChanged += OnTextChanged;
                // Only a TextBox is seeded; other TextBoxBase types such as RichTextBox are
                // subscribed, but the handler ignores them.
                TextBox box = o as TextBox;
                if (box != null)
                    box.SetValue(PreviousValidTextProperty, box.Text);
            }
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            bool exceedsMax = false;

            // Lines are split only on Environment.NewLine, so any other separator does not start a
            // new line for this check. Example: with a limit of 5, the text "abc", NewLine,
            // "abcdef" gives lines of 3 and 6; 6 > 5, so the edit is rejected.
            string[] lineCollection = tb.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (string line in lineCollection)
            {
                if (line.Length > GetMaxLineLength(tb))
                {
                    exceedsMax = true;
                    break;
                }
            }

            if (exceedsMax)
            {
                System.Media.SystemSounds.Beep.Play();
                // Assigning Text raises TextChanged again; the restored text then passes the check
                // and re-records itself.
                tb.Text = (string)tb.GetValue(PreviousValidTextProperty);
                // The caret goes to where the first rejected change began, or to 0 when no change
                // is reported.
                tb.CaretIndex = ReturnTextChangeOffset(e.Changes);
            }
            else
            {
                tb.SetValue(PreviousValidTextProperty, tb.Text);
            }
        }

        private static int ReturnTextChangeOffset(ICollection<TextChange> changes)
        {
            TextChange change = changes == null ? null : changes.FirstOrDefault();

            if (change == null)
                return 0;

            return change.Offset;
        }
    }
}
