/*
 * Raises SmpErrorReceived, carrying a SmpErrorResponseException as its event data.
 */
using System;
using CyveZo.Nibelung.SMP.Exceptions.Response;

namespace CyveZo.Nibelung.SMP
{
    internal interface ISmpErrorMessageHandler
    {
        event EventHandler<SmpErrorResponseException> SmpErrorReceived;
    }
}
