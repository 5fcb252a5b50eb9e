/*
 * Acts as the parent for the connection-area id classes. Their ConstructAutomationId methods pass
 * their own class name here as parentIds, and this class forwards everything to
 * Automation.ConstructAutomationId under the fixed root "ConnectionAutomationIds". Its own fields
 * pass no parent, so they sit directly under that root.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Connection;

public static class ConnectionAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId("ConnectionAutomationIds", id, parentIds);
    }

    /// <summary>
    /// Builds the result by plain concatenation: the stored
    /// CommunicationInterfaceItemsAutomationIds value, then a dot, then item exactly as given. For
    /// example, with item "X" the result is that stored value followed by ".X".
    /// </summary>
    public static string GetCommunicationInterfaceItemsAutomationIds(string item)
    {
        return CommunicationInterfaceItemsAutomationIds + "." + item;
    }

    public static readonly string PINCodeInputBox = ConstructAutomationId();
    public static readonly string ConnectAction = ConstructAutomationId();
    public static readonly string AccessoriesAction = ConstructAutomationId();
    public static readonly string ConnectionAssistance = ConstructAutomationId();
    public static readonly string CommunicationInterfaceItems = ConstructAutomationId();
    public static readonly string CommunicationInterfaceItemsAutomationIds = ConstructAutomationId();
    public static readonly string InitialFitWarningMsg = ConstructAutomationId();
    public static readonly string ConnectHIErrorTitle = ConstructAutomationId();
    public static readonly string ConnectHIErrorMessage = ConstructAutomationId();
    public static readonly string ConfirmConnectDialog = ConstructAutomationId();
}
