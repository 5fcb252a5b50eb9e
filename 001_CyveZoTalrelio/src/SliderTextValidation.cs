using System.Globalization;
using System.Windows.Controls;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// A slider's text entry: a whole number from Min to Max.
    /// </summary>
    public class SliderTextValidation : ValidationRule
    {
        public int Min { get; set; }

        public int Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int number;
            if (!int.TryParse(value as string, NumberStyles.Integer, cultureInfo, out number))
            {
                return new ValidationResult(false, null);
            }
            return new ValidationResult(number >= Min && number <= Max, null);
        }
    }
}
