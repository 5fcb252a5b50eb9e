using System;
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.IStandAloneDataProvider.Validation.CustomValidationAttributes
{
    /// <summary>
    /// A phone number that may be left empty.
    /// </summary>
    public class NullablePhoneAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return string.IsNullOrEmpty(value as string) || new PhoneAttribute().IsValid(value);
        }
    }

    /// <summary>
    /// A next visit, when given, is not before today.
    /// </summary>
    public class NextVisitValidatorAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value is not DateTime date || date.Date >= DateTime.Today;
        }
    }

    /// <summary>
    /// A birth date, when given, is not after today.
    /// </summary>
    public class BirthDayValidatorAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value is not DateTime date || date.Date <= DateTime.Today;
        }
    }
}
