/*
 * Holds an id that is just the field's own name, with no class prefix.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation;

public static class AutomationIds
{
    public static readonly string ConnectionWirelessLinkAction = nameof(ConnectionWirelessLinkAction);
}
