/*
 * Passes the IRfuClientService to RfuClientService type pair to a caller's registration callback;
 * without a callback nothing is registered.
 */
using DRANOZA.Rfu.Service.Client.Interfaces;
using System;

namespace DRANOZA.Rfu.Service.Client;

public static class RfuClientRegistration
{
    public static void PerfromRegistration(Action<Type, Type> registration = null)
    {
        registration?.Invoke(typeof(IRfuClientService), typeof(RfuClientService));
    }
}
