/*
 * Attached properties that hold a TextBox's text to a whole number within optional bounds. On a
 * TextBox, a change to MinValue, MaxValue or Value runs ValidateTextBox, which reads both bounds
 * from that box, replaces Text with ValidateValue's result and puts the caret back. The Value
 * string is not written into Text; it only triggers a new check of the current Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    /// <summary>
    /// Implementing Attached property
    /// </summary>
    public class NumericTextBoxProperties
    {
        #region MinValue

        /// <summary>
        /// NaN by default, which leaves the lower bound unchecked and, because NaN is not below
        /// zero, refuses a leading minus sign.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.RegisterAttached("MinValue",
                typeof(double), typeof(NumericTextBoxProperties),
                new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(NumericTextBoxProperties.MinValueChangedCallback)));
        public static double GetMinValue(DependencyObject obj)
        {
            return (double)(double)obj.GetValue(NumericTextBoxProperties.MinValueProperty);
        }
        public static void SetMinValue(DependencyObject obj, double value)
        {
            obj.SetValue(NumericTextBoxProperties.MinValueProperty, value);
        }

        static void MinValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = d as TextBox;
            if (textBox != null)
            {
                ValidateTextBox(textBox);
            }
        }

        #endregion

        #region MaxValue

        /// <summary>
        /// NaN here means no upper bound, since every comparison against NaN is false.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.RegisterAttached("MaxValue",
                typeof(double), typeof(NumericTextBoxProperties),
                new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(NumericTextBoxProperties.MaxValueChangedCallback)));
        public static double GetMaxValue(DependencyObject obj)
        {
            return (double)(double)obj.GetValue(NumericTextBoxProperties.MaxValueProperty);
        }
        public static void SetMaxValue(DependencyObject obj, double value)
        {
            obj.SetValue(NumericTextBoxProperties.MaxValueProperty, value);
        }

        static void MaxValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = d as TextBox;
            if (textBox != null)
            {
                ValidateTextBox(textBox);
            }
        }
        #endregion

        #region Value
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value",
                typeof(string), typeof(NumericTextBoxProperties),
                new FrameworkPropertyMetadata(String.Empty, new PropertyChangedCallback(NumericTextBoxProperties.ValueChangedCallback)));

        public static string GetValue(DependencyObject obj)
        {
            return (string)(string)obj.GetValue(NumericTextBoxProperties.ValueProperty);
        }

        public static void SetValue(DependencyObject obj, string value)
        {
            obj.SetValue(NumericTextBoxProperties.ValueProperty, value);
        }

        static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = d as TextBox;
            if (textBox != null)
            {
                ValidateTextBox(textBox);
            }
        }
        #endregion

        /// <summary>
        /// The caret index is saved before Text is replaced and restored in finally, so reassigning
        /// Text does not leave the caret wherever the text change put it, and the caret is restored
        /// even when validation throws.
        /// </summary>
        private static void ValidateTextBox(TextBox _this)
        {
            int caretIndex = _this.CaretIndex;
            try
            {
                _this.Text = NumericTextBoxProperties.ValidateValue(_this.Text,
                    GetMinValue(_this), GetMaxValue(_this));
            }
            finally
            {
                _this.CaretIndex = caretIndex;
            }
        }

        /// <summary>
        /// Returns the leading digit run unchanged when it is in range, with a minus allowed first
        /// only when min is negative, so leading zeros survive: with min 0 and max 100, '007x'
        /// gives '007'. Any other character, including a decimal point, ends the number.
        /// </summary>
        private static String ValidateValue(String value, double min, double max)
        {
            if (String.IsNullOrEmpty(value))
            {
                return String.Empty;
            }

            String trimmedValue = value.Trim();
            if (trimmedValue == String.Empty)
            {
                return String.Empty;
            }

            String unknownNumber = String.Empty;

            foreach (char c in trimmedValue.ToCharArray())
            {
                bool isAcceptedChar = false;
                if (unknownNumber.Length == 0 && c.ToString() == "-" && min < 0)
                {
                    isAcceptedChar = true;
                }
                else if (c >= '0' && c <= '9')
                {
                    isAcceptedChar = true;
                }

                if (!isAcceptedChar)
                    break;

                unknownNumber += c.ToString();
            }

            // A lone minus is handed back as is, so a negative entry can be typed one character at
            // a time.
            if (unknownNumber == String.Empty || unknownNumber == "-")
            {
                return unknownNumber;
            }

            // Parse the unknown number for range checking
            double value1 = Double.Parse(unknownNumber);
            // Out-of-range input is replaced by the bound itself as text: with min 0 and max 100,
            // '250' becomes '100'. No step rounding happens here, unlike the stepped variant.
            if (value1 < min)
                return min.ToString();

            if (value1 > max)
                return max.ToString();

            return unknownNumber;
        }
    }
}
