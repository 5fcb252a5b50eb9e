/*
 * Turns any value into a DateTime by parsing its text with the invariant culture, treating text
 * that has no offset as UTC; text that cannot be parsed gives DateTime.MinValue.
 */
using System.Globalization;

namespace DRANOZA.Patients.StandAlone
{
    internal static class Extensions
    {
        public static DateTime ToUniversalDateTime(this object value)
        {
            var dateString = value?.ToString() ?? DateTime.MinValue.ToString();
            _ = DateTimeOffset.TryParse(dateString,  CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dateTime);
            return dateTime.DateTime;
        }
    }
}
