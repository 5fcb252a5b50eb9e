/*
 * Declares two operations keyed by an id object: an execution wait time and a reset.
 */
using System;
namespace CyveZo.Nibelung.SMP
{
    internal interface IThrottleMonitor
    {
        TimeSpan ExecutionWaitTime(object id);
        void Reset(object id);
    }
}
