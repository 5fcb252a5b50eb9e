/*
 * Switches the process-wide culture by name. The public SetCulture compares the requested name
 * with the current culture and builds the new CultureInfo. The private overload then forces a
 * Gregorian calendar and assigns the result to the current and default-thread culture and UI
 * culture.
 */
using System.Globalization;

namespace DRANOZA.Web.Localization;

internal class CultureService : ICultureService
{
    public bool SetCulture(string culture)
    {
        var changed = false;

        var currentCulture = GetCulture();

        try
        {
            // Names are compared case-insensitively, so "EN-us" while in en-US returns false
            // without touching any culture.
            if (!currentCulture.Name.Equals(culture, StringComparison.OrdinalIgnoreCase))
            {
                var newCulture = new CultureInfo(culture);
                SetCulture(newCulture);
                changed = true;
            }
        }
        catch (Exception) //catch culture exception
        {
            // Invalid names reach here from the CultureInfo constructor, and the current culture
            // is reapplied.
            SetCulture(currentCulture);
        }

        return changed;
    }

    public CultureInfo GetCulture()
    {
        return CultureInfo.CurrentCulture;
    }

    private void SetCulture(CultureInfo culture)
    {
        culture = UpdateToGregorianCalendar(culture);

        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        // The default-thread values make threads created later start with this culture too.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    private CultureInfo UpdateToGregorianCalendar(CultureInfo culture)
    {
        //Force Gregorian calendar
        if (!(culture.DateTimeFormat.Calendar is GregorianCalendar))
        {
            // Read-only cultures are cloned before their date format is changed.
            if (culture.IsReadOnly)
            {
                culture = (CultureInfo)culture.Clone();
            }

            if (culture.DateTimeFormat.IsReadOnly)
            {
                var dtfi = (DateTimeFormatInfo)culture.DateTimeFormat.Clone();
                dtfi.Calendar = new GregorianCalendar();
                culture.DateTimeFormat = dtfi;
            }
            else
            {
                culture.DateTimeFormat.Calendar = new GregorianCalendar();
            }
        }

        return culture;
    }
}
