/*
 * Provides an attached property that, once set to any non-null value on a TextBox, hooks its
 * PreviewKeyDown so Backspace and Space are swallowed while the whole text is selected. The
 * property's value is only tested for null.
 */
namespace CyveZo.Fuse.UI.CustomControls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    public static class TextBoxKeyEsc
    {
        public static readonly DependencyProperty TextSelectKeyPressProperty =
            DependencyProperty.RegisterAttached("TextSelectKeyPress", typeof(DependencyProperty), typeof(TextBoxKeyEsc), new PropertyMetadata(null, OnEnterPressed));

        public static void SetTextSelectKeyPress(DependencyObject dp, DependencyProperty value)
        {
            dp.SetValue(TextSelectKeyPressProperty, value);
        }

        public static DependencyProperty GetTextSelectKeyPress(DependencyObject dp)
        {
            return (DependencyProperty)dp.GetValue(TextSelectKeyPressProperty);
        }

        /// <summary>
        /// Runs on each change of the property. Elements that are not TextBoxes are ignored, and
        /// the old handler is removed before the new one is added, so replacing one non-null value
        /// with another leaves a single subscription.
        /// </summary>
        private static void OnEnterPressed(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var txt = dp as TextBox;
            if (txt == null)
            {
                return;
            }

            if (e.OldValue != null)
            {
                txt.PreviewKeyDown -= HandlePreviewKeyDown;
            }

            if (e.NewValue != null)
            {
                txt.PreviewKeyDown += HandlePreviewKeyDown;
            }
        }

        /// <summary>
        /// If Backspace or Space is pressed while the whole text of the textbox is selected,
        /// the key press is marked as handled so the text is not replaced
        /// </summary>
        private static void HandlePreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The handler is only attached to TextBoxes, so the cast is expected to succeed.
            TextBox txt = sender as TextBox;
            if(e.Key == Key.Back || e.Key == Key.Space)
            {
                // The counts also match when the box is empty (0 and 0), so both keys are
                // swallowed in an empty box too.
                if(txt.SelectedText.Count() == txt.Text.Length)
                {
                    e.Handled = true;
                }
            }
        }

       
    }
}
