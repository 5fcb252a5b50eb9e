using System.Globalization;

namespace DRANOZA.Web.Localization;

/// <summary>
/// Sets and reads the culture the web pages are shown in.
/// </summary>
public interface ICultureService
{
    bool SetCulture(string culture);
    CultureInfo GetCulture();
}
