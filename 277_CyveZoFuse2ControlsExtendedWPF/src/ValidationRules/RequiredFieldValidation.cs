using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyveZo.Fuse2.Controls.Extended.WPF.ValidationRules
{
    /// <summary>
    /// Refuses an empty or blank value of a required field. Run after the source is updated, the
    /// value is the binding expression, whose source value is read.
    /// </summary>
    public class RequiredFieldValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is BindingExpression expression)
            {
                value = expression.ResolvedSource?.GetType().GetProperty(expression.ResolvedSourcePropertyName)?.GetValue(expression.ResolvedSource);
            }

            return string.IsNullOrWhiteSpace(value?.ToString())
                ? new ValidationResult(false, "Required")
                : ValidationResult.ValidResult;
        }
    }
}
