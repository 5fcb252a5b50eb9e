using System.Collections.Generic;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.XPlatform.Logging.Analytics.Interfaces
{
    /// <summary>
    /// Logs usage events for analytics.
    /// </summary>
    public interface IAnalyticsLogger
    {
        void Log(string message, Category category = Category.Trace, IDictionary<object, object> parameters = null);
    }
}
