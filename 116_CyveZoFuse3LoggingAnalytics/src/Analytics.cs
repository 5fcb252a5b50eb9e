/*
 * Exposes one entry point that hands the analytics logger singleton to a caller-supplied
 * registration callback under the IAnalyticsLogger interface.
 */
using System;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse3.Logging.Analytics
{
    public static class Analytics
    {
        public static void PerformRegistration(Action<Type, object> registration)
        {
            registration?.Invoke(typeof(IAnalyticsLogger), CyveZoAnalytics.Instance);
        }
    }
}
