using CyveZo.Fuse2.UICommon.Interfaces;

namespace CyveZo.Fuse3.WebHost
{
    /// <summary>
    /// The address of each web page a webpage action request navigates to, as the pages' routes
    /// name them.
    /// </summary>
    internal static class WebNavigationExtensions
    {
        extension(WebNavigation page)
        {
            public string Path => page switch
            {
                WebNavigation.SessionHome => "/home",
                WebNavigation.PatientList => "/patients",
                WebNavigation.PatientListDisabled => "/patients/true",
                WebNavigation.DeviceDetection => "/home/connection/offline/detection",
                WebNavigation.AutofitDetection => "/home/connection/autofit/detection",
                WebNavigation.Preferences => "/preferences",
                _ => "/"
            };
        }
    }
}
