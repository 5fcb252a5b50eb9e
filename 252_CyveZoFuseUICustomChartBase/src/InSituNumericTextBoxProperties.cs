/*
 * Attached properties that turn a TextBox into a stepped numeric field. On a TextBox, a change to
 * MinValue, MaxValue, StepValue or Value runs ValidateTextBox, which reads all three limits from
 * that same box and replaces its Text with ValidateValue's result: the leading digits, clamped to
 * the range and rounded to the nearest step. The Value string itself is never copied into Text;
 * its change only triggers a new check of the current Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    /// <summary>
    /// Implementing Attached property
    /// </summary>
    public class InSituNumericTextBoxProperties
    {
        #region MinValue

        /// <summary>
        /// The NaN default turns off the lower clamp, because any comparison with NaN is false, and
        /// it also refuses a leading minus sign, which is accepted only when min is below zero.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.RegisterAttached("MinValue",
                typeof(double), typeof(InSituNumericTextBoxProperties),
                new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(InSituNumericTextBoxProperties.MinValueChangedCallback)));
        public static double GetMinValue(DependencyObject obj)
        {
            return (double)(double)obj.GetValue(InSituNumericTextBoxProperties.MinValueProperty);
        }
        public static void SetMinValue(DependencyObject obj, double value)
        {
            obj.SetValue(InSituNumericTextBoxProperties.MinValueProperty, value);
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
        /// Left at NaN, the upper clamp never fires, so digits pass through unbounded until a
        /// maximum is set.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.RegisterAttached("MaxValue",
                typeof(double), typeof(InSituNumericTextBoxProperties),
                new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(InSituNumericTextBoxProperties.MaxValueChangedCallback)));
        public static double GetMaxValue(DependencyObject obj)
        {
            return (double)(double)obj.GetValue(InSituNumericTextBoxProperties.MaxValueProperty);
        }
        public static void SetMaxValue(DependencyObject obj, double value)
        {
            obj.SetValue(InSituNumericTextBoxProperties.MaxValueProperty, value);
        }

        static void MaxValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValidateTextBox(d as TextBox);
        }
        #endregion

        #region StepValue

        /// <summary>
        /// Defaults to a step of 5 and reuses MinValue's callback, so changing the step re-rounds
        /// the current text.
        /// </summary>
        public static readonly DependencyProperty StepValueProperty =
                DependencyProperty.RegisterAttached("StepValue",
                    typeof(int), typeof(InSituNumericTextBoxProperties),
                    new FrameworkPropertyMetadata(5, new PropertyChangedCallback(InSituNumericTextBoxProperties.MinValueChangedCallback)));

        public static int GetStepValue(DependencyObject obj)
        {
            return (int)obj.GetValue(InSituNumericTextBoxProperties.StepValueProperty);
        }

        public static void SetStepValue(DependencyObject obj, int value)
        {
            obj.SetValue(InSituNumericTextBoxProperties.StepValueProperty, value);
        }
        #endregion

        #region Value
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value",
                typeof(string), typeof(InSituNumericTextBoxProperties),
                new FrameworkPropertyMetadata(String.Empty, new PropertyChangedCallback(InSituNumericTextBoxProperties.ValueChangedCallback)));

        public static string GetValue(DependencyObject obj)
        {
            return (string)(string)obj.GetValue(InSituNumericTextBoxProperties.ValueProperty);
        }

        public static void SetValue(DependencyObject obj, string value)
        {
            obj.SetValue(InSituNumericTextBoxProperties.ValueProperty, value);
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
        /// Each box carries its own limits, and the rewritten Text is the only output.
        /// </summary>
        private static void ValidateTextBox(TextBox _this)
        {
            _this.Text = InSituNumericTextBoxProperties.ValidateValue(_this.Text,
                GetMinValue(_this), GetMaxValue(_this), GetStepValue(_this));
        }

        /// <summary>
        /// Keeps only the leading run of accepted characters and stops at the first other one, so a
        /// decimal point ends the number. Example with min 0, max 100, step 5: ' 47abc' is trimmed,
        /// '47' is kept, and 47/5 = 9.4 rounds to 9, giving '45'.
        /// </summary>
        private static String ValidateValue(String value, double min, double max, int STEPSIZE)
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
                {
                    break;
                }

                unknownNumber += c.ToString();
            }

            // An empty prefix or a lone minus is returned unchanged, so a user can start typing a
            // negative number without it being wiped.
            if (unknownNumber == String.Empty || unknownNumber == "-")
            {
                return unknownNumber;
            }

            // Parse the unknown number for range checking
            double value1 = Double.Parse(unknownNumber);

            // Clamping runs before rounding, so the result can land past a bound that is not a
            // multiple of the step: min 3, step 5, text '1' clamps to 3, then 3/5 = 0.6 rounds to
            // 1, giving '5'.
            if (value1 < min)
            {
                value1 = min;
            }

            if (value1 > max)
            {
                value1 = max;
            }

            // Math.Round defaults to rounding half to even: with step 10, '25' gives 2.5, which
            // rounds to 2, so '20'; '15' gives 1.5, which also rounds to 2, so '20' as well.
            value1 = (int)Math.Round(value1 / STEPSIZE) * STEPSIZE;
            return value1.ToString();
        }
    }
}
