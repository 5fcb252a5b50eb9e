/*
 * A range validation attribute for DateTime values whose bounds can default to the current date.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace DRANOZA.Web.PatientManager.Models;

public sealed class DateRangeAttribute : RangeAttribute
{
    public DateRangeAttribute(string minimum, string maximum)
        : base(typeof(DateTime), minimum, maximum)
    {
    }

    public DateRangeAttribute(
        string minimum) : 
        base(typeof(DateTime), minimum, minimum)
    {
        // Uses reflection to overwrite the private backing field of RangeAttribute's Maximum with
        // today's date as a short date string. If the field is not found, the maximum stays equal
        // to the minimum.
        var maximumField = typeof(RangeAttribute).GetField("<Maximum>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
        maximumField?.SetValue(this, DateTime.Now.ToShortDateString());
    }

    public DateRangeAttribute() : base(typeof(DateTime), string.Empty, string.Empty)
    {
        // The minimum becomes today and the maximum becomes the largest DateTime, so only dates
        // from today onward pass.
        var minimumField = typeof(RangeAttribute).GetField("<Minimum>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
        minimumField?.SetValue(this, DateTime.Now.ToShortDateString());

        var maximumField = typeof(RangeAttribute).GetField("<Maximum>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
        maximumField?.SetValue(this, DateTime.MaxValue.ToShortDateString());
    }
}
