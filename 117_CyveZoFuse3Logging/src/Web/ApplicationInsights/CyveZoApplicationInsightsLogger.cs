/*
 * Lets application code change the Application Insights target in the current NLog configuration
 * at runtime. Each setter looks the target up by name and type, then replaces one credential
 * property with a layout built from the given text. FlushAsync drains that same target. When no
 * configuration is loaded or no matching target exists, the setters store nothing, so values given
 * before configuration loads are lost.
 */
using NLog;
using CyveZo.Fuse3.Logging.ApplicationInsights.Targets;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Logging.Web.ApplicationInsights
{
    /// <summary>
    /// Initializes the application insights logger
    /// </summary>
    public static class CyveZoApplicationInsightsLogger
    {
        /// <summary>
        /// Sets the connection string for CyveZoApplicationInsightsTarget
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="targetName"></param>
        public static void SetConnectionString(string connectionString, string targetName = "AzureApplicationInsightsTarget")
        {
            // The property pattern fails when either Configuration or the lookup result is null,
            // so a missing target is skipped silently.
            if (LogManager.Configuration?.FindTargetByName<CyveZoApplicationInsightsTarget>(targetName) is { } target)
            {
                // SimpleLayout parses its text, so NLog layout markup inside the value is rendered
                // rather than kept literally.
                target.ConnectionString = new NLog.Layouts.SimpleLayout(connectionString);
            }
        }

        public static void SetTenantId(string tenantId, string targetName = "AzureApplicationInsightsTarget")
        {
            if (LogManager.Configuration?.FindTargetByName<CyveZoApplicationInsightsTarget>(targetName) is { } target)
            {
                target.TenantId = new NLog.Layouts.SimpleLayout(tenantId);
            }
        }

        public static void SetClientId(string clientId, string targetName = "AzureApplicationInsightsTarget")
        {
            if (LogManager.Configuration?.FindTargetByName<CyveZoApplicationInsightsTarget>(targetName) is { } target)
            {
                target.ClientId = new NLog.Layouts.SimpleLayout(clientId);
            }
        }

        public static void SetClientSecret(string clientSecret, string targetName = "AzureApplicationInsightsTarget")
        {
            if (LogManager.Configuration?.FindTargetByName<CyveZoApplicationInsightsTarget>(targetName) is { } target)
            {
                target.ClientSecret = new NLog.Layouts.SimpleLayout(clientSecret);
            }
        }

        public static Task FlushAsync(string targetName = "AzureApplicationInsightsTarget")
        {
            var target = LogManager.Configuration?.FindTargetByName<CyveZoApplicationInsightsTarget>(targetName);
            // If the target is missing, this returns an already completed task, so callers can
            // always await the result.
            return target?.FlushAsync() ?? Task.CompletedTask;
        }
    }
}
