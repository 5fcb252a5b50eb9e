/*
 * Restricts what a WPF TextBox accepts by building the text an input would produce and matching it
 * against EditInputPattern. Typed input that fails is blocked before it reaches the box. A failed
 * paste is let through and then undone: OnPaste saves the previous text and sets a flag, and the
 * TextChanged event that the paste raises puts the saved text back. Gaining focus selects all the
 * text, and a lone minus sign is cleared when focus leaves. OnAttached adds every handler and
 * OnDetaching removes the same set.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace CyveZo.Fuse2.Pediatrics.Behaviors
{
    public class MeasurementFieldEditBehavior : Behavior<TextBox>
    {
        #region Constants

        /// <summary>
        /// A field holding only this text counts as an unfinished entry, so OnLostFocus empties it.
        /// </summary>
        private const string MINUS_SIGN = "-";

        #endregion

        #region Fields

        /// <summary>
        /// The pair is written by OnPaste and read by the next OnTextChanged; between those two
        /// events they describe the pending paste.
        /// </summary>
        private string _OldText;
        private bool _ShouldRevertToOldText;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// No default value is registered, so the pattern starts as null, and IsValidText rejects
        /// every input until a pattern is set.
        /// </summary>
        public static readonly DependencyProperty EditInputPatternProperty =
            DependencyProperty.Register("EditInputPattern", typeof(string), typeof(MeasurementFieldEditBehavior));

        public string EditInputPattern
        {
            get
            {
                return (string)GetValue(EditInputPatternProperty);
            }
            set
            {
                SetValue(EditInputPatternProperty, value);
            }
        }

        #endregion

        #region Behavior Overrides

        protected override void OnAttached()
        {
            base.OnAttached();

            // Selecting all on focus makes the first keystroke replace the whole value.
            AssociatedObject.GotKeyboardFocus += OnGotKeyboardFocus;
            AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            AssociatedObject.PreviewTextInput += OnPreviewTextInput;
            AssociatedObject.TextChanged += OnTextChanged;
            AssociatedObject.LostFocus += OnLostFocus;
            DataObject.AddPastingHandler(AssociatedObject, OnPaste);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.GotKeyboardFocus -= OnGotKeyboardFocus;
            AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            AssociatedObject.PreviewTextInput -= OnPreviewTextInput;
            AssociatedObject.TextChanged -= OnTextChanged;
            AssociatedObject.LostFocus -= OnLostFocus;
            DataObject.RemovePastingHandler(AssociatedObject, OnPaste);
        }

        #endregion

        #region Event Handlers

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AssociatedObject.SelectAll();
        }

        /// <summary>
        /// A first click on an unfocused box only focuses it; marking the event handled keeps the
        /// TextBox from moving the caret and losing the select-all made on focus.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!AssociatedObject.IsKeyboardFocusWithin)
            {
                AssociatedObject.Focus();
                e.Handled = true;
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed characters, so the text never holds a value
            // that fails the pattern.
            e.Handled = !IsValidText(e.Text);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_ShouldRevertToOldText)
            {
                // The flag is cleared before Text is set because that assignment raises
                // TextChanged again; without this, the handler would keep re-entering.
                _ShouldRevertToOldText = false;
                AssociatedObject.Text = _OldText;
                AssociatedObject.SelectAll();
                _OldText = null;
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // The comparison is ordinal and exact, so "-" is cleared but "-5" is kept.
            if (AssociatedObject.Text.Equals(MINUS_SIGN, StringComparison.Ordinal))
            {
                AssociatedObject.Text = string.Empty;
            }
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // The text is saved for every paste; for a valid paste the flag ends up false and the
            // saved text is not used.
            _OldText = AssociatedObject.Text;

            // Data with no Unicode text form, even after conversion, is always undone.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                _ShouldRevertToOldText = true;
                return;
            }

            // If the data is not a string, the cast yields null, IsValidText returns false and the
            // paste is undone.
            _ShouldRevertToOldText = !IsValidText(e.SourceDataObject.GetData(DataFormats.UnicodeText) as string);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the candidate text and tests it. With a selection, the selection is replaced;
        /// otherwise the input goes in at the caret. For example, "12" with the caret at 1 and
        /// input "5" gives "152"; with "2" selected, the input "7" gives "17". Regex.IsMatch passes
        /// if any part of the text matches, so the whole text is only checked when the pattern
        /// itself is anchored.
        /// </summary>
        private bool IsValidText(string text)
        {
            bool isValid = false;

            if (text != null && !string.IsNullOrEmpty(EditInputPattern))
            {
                string newText = AssociatedObject.SelectionLength > 0
                    ? AssociatedObject.Text.Remove(AssociatedObject.SelectionStart, AssociatedObject.SelectionLength).Insert(AssociatedObject.SelectionStart, text)
                    : AssociatedObject.Text.Insert(AssociatedObject.CaretIndex, text);

                // Empty or whitespace-only results are rejected even when the pattern would match
                // them.
                if (!string.IsNullOrWhiteSpace(newText) && Regex.IsMatch(newText, EditInputPattern))
                {
                    isValid = true;
                }
            }

            return isValid;
        }

        #endregion
    }
}
