/*
 * Holds one frequency's measured value as text and normalizes every assignment to an empty string,
 * a lone minus sign, or a whole number clamped to -40..60. GetMeasuredValue turns that text into a
 * double, with NaN meaning there is no value, and HasNoValue builds on it.
 */
using System;
using Prism.Mvvm;
using CyveZo.Fuse2.Pediatrics.Support;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class MeasurementFieldItemViewModel : BindableBase
    {
        /// <summary>
        /// An optional minus and up to two digits, which also lets an empty or minus-only string
        /// pass while the user is typing.
        /// </summary>
        private const string VALIDATION_PATTERN = "^-?\\d{0,2}$";
        private const short MIN_VALUE = -40;
        private const short MAX_VALUE = 60;
        private const string MINUS_SIGN = "-";

        private string _Header;
        private string _MeasuredValue;

        public string Header
        {
            get => _Header;
            private set => SetProperty(ref _Header, value);
        }
        public string MeasuredValue
        {
            get => _MeasuredValue;
            // Every set, including the one in the constructor, goes through ValidateValue, so the
            // stored text is always already normalized.
            set => SetProperty(ref _MeasuredValue, ValidateValue(value));
        }
        public short Frequency { get; private set; }
        public string ValidationPattern { get; private set; }

        public MeasurementFieldItemViewModel(short frequency)
        {
            Frequency = frequency;
            MeasuredValue = string.Empty;
            ValidationPattern = VALIDATION_PATTERN;

            Header = Frequency.GetHeaderTitleFromFrequency();
        }

        public double GetMeasuredValue()
        {
            double result = double.NaN;

            // Both the empty string and a lone minus sign, which ValidateValue keeps, count as no
            // value.
            if (string.IsNullOrEmpty(MeasuredValue) || MeasuredValue.Equals(MINUS_SIGN, StringComparison.Ordinal)) result = double.NaN;
            else result = Convert.ToDouble(MeasuredValue);

            return result;
        }

        public bool HasNoValue()
        {
            double value = GetMeasuredValue();
            return double.IsNaN(value);
        }

        private string ValidateValue(string newValue)
        {
            string validatedValue = string.Empty;

            if (!string.IsNullOrEmpty(newValue))
            {
                var trimmedValue = newValue.Trim();

                if (trimmedValue.Equals(MINUS_SIGN, StringComparison.Ordinal))
                {
                    //If its just a minus sign then leave it
                    validatedValue = "-";                    
                }
                else if (!string.IsNullOrEmpty(trimmedValue))
                {
                    var numericValue = 0.0;
                    // Text that does not parse becomes MIN_VALUE; for example, "abc" is stored as
                    // "-40".
                    if (!double.TryParse(trimmedValue, out numericValue))
                    {
                        numericValue = MIN_VALUE;
                    }

                    //Make is so int is between -40 and 60 - if not use either.
                    numericValue = Math.Max(Math.Min(numericValue, MAX_VALUE), MIN_VALUE);
                    // Convert.ToInt16 rounds to the nearest whole number with ties to even: "12.6"
                    // gives "13" and "2.5" gives "2", while "75" is first clamped to "60".
                    validatedValue = Convert.ToInt16(numericValue).ToString();
                }
            }

            return validatedValue;
        }

        #region Overrides for Equallity (Equals and GetHashCode)

        /// <summary>
        /// Two items are equal when both their frequency and their stored text match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as MeasurementFieldItemViewModel;

            return item != null
                && item.Frequency == Frequency
                && item.MeasuredValue == MeasuredValue;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
