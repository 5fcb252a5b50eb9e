/*
 * Invokes the blackboard command registered as
 * OsEventHandlerShared.SharedExecuteEventWithParameter on a channel, passing the event as Int16,
 * the parameter and the timeout.
 */
using System;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    internal static class OsEventHandlerExt
    {
        internal static void SharedExecuteEventWithParameter(this ReadOnlyDictionary<string, BlackboardCommand> blackboardCommand, Channel channel, OsEventHandlerShared.SharedEvents events, Int16 value, Int16 timeOut)
        {
            blackboardCommand["OsEventHandlerShared.SharedExecuteEventWithParameter"].Invoke(channel, new object[] { (Int16)events, value, timeOut });
        }
    }
}
