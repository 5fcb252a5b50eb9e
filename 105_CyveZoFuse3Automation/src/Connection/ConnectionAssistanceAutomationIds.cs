/*
 * Provides the close and smart-launcher action ids for connection assistance. Each id is its field
 * name, with this class name as parent under ConnectionAutomationIds.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Connection;
public static class ConnectionAssistanceAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return ConnectionAutomationIds.ConstructAutomationId(id, "ConnectionAssistanceAutomationIds");
    }

    public static readonly string CloseAction = ConstructAutomationId();

    public static readonly string SmartLauncherAction = ConstructAutomationId();
}
