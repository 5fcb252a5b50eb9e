/*
 * Names ten date and time renderings, from single parts such as Day or Year to combined short
 * forms.
 */
namespace CyveZo.Fuse2.Controls.Extended.WPF.Converters
{
    public enum DateTimeFormats
    {
        Day,
        ShortDayName,
        FullDayName,
        Month,
        ShortMonthName,
        FullMonthName,
        Year,
        ShortDate,
        ShortTime,
        ShortDateTimeZone,
    }
}
