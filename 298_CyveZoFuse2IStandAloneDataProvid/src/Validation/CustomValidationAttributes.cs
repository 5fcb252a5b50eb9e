using System;
using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.IStandAloneDataProvider.Validation.CustomValidationAttributes
{
    /// <summary>
    /// A next visit may be empty, else it lies today or later.
    /// </summary>
    public sealed class NextVisitValidatorAttribute : ValidationAttribute
    {
        public override bool IsValid(object value) => value is not DateTime date || date.Date >= DateTime.Today;
    }

    /// <summary>
    /// A birth date may be empty, else it lies today or earlier.
    /// </summary>
    public sealed class BirthDayValidatorAttribute : ValidationAttribute
    {
        public override bool IsValid(object value) => value is not DateTime date || date.Date <= DateTime.Today;
    }

    /// <summary>
    /// A phone number may be empty, else it is a phone number.
    /// </summary>
    public sealed class NullablePhoneAttribute : ValidationAttribute
    {
        public override bool IsValid(object value) => string.IsNullOrEmpty(value as string) || new PhoneAttribute().IsValid(value);
    }
}
