/*
 * Hosts a HiPro gRPC service in a 32-bit process on the port given as the first argument, with an
 * optional numeric log level as the second. The server starts, then waits up to the configured
 * connect timeout for the service to report Running. After that it polls every 100 ms until the
 * service reports Stopped. If no Running state arrives in time, it skips that polling and shuts
 * down at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication.ServiceContracts;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.HiPro.Service;

internal static class Program
{
    public static async Task Main(string[] args)
    {
        Console.WriteLine(@"Starting HiPro service");
        // The process refuses to run as 64-bit and throws before any server or service is created.
        if (Environment.Is64BitProcess)
        {
            Console.WriteLine("Ratatosk.Communication.HiPro.Service must be run as a 32-bit process");
            throw new InvalidOperationException("Ratatosk.Communication.HiPro.Service must be run as a 32-bit process");
        }

        var connectTimeout = TimeSpan.FromSeconds(RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication.ServiceContracts", "ConnectTimeout", 5));
        var address = RatatoskConfiguration.TryGetSetting<string>("CyveZo.Ratatosk.Communication.ServiceContracts", "ServiceAddress", "127.0.0.1");
        // The port argument is required; a missing or non-numeric first argument throws here,
        // before anything starts.
        int port = int.Parse(args[0]);
        var logLevel = ParseLogLevel(args);
        Console.WriteLine($@"Starting HiPro service on port {port} with log level {logLevel}");
        using var service = new HiProService(logLevel);
        ServiceStateChangedEventArgs? exitArgs = null;

        using var connectedEvent = new ManualResetEvent(false);
        // The handler runs on the service's thread and keeps only the latest state, so the loop
        // below sees whichever state was reported last.
        service.ServiceStateChanged += (_, serviceClosedEventArgs) =>
                                       {
                                           Console.WriteLine($@"[{port}] HiPro service state changed: {serviceClosedEventArgs.State}");
                                           if (serviceClosedEventArgs.State == ServiceState.Running)
                                           {
                                               connectedEvent.SafeSet();
                                           }

                                           exitArgs = serviceClosedEventArgs;
                                       };

        // Create server
        Console.WriteLine($@"[{port}] Creating HiPro service on: {address}:{port}, log level: {logLevel}");

        var server = new Server
                     {
                         Services = { HiProServiceProtocol.BindService(service) },
                         Ports = { new ServerPort(address, port, ServerCredentials.Insecure) }
                     };

        Console.WriteLine($@"[{port}] Starting HiPro service on port {port}");
        server.Start();
        // This is false when Running was not reported within connectTimeout, for example within 5
        // seconds by default.
        var seenConnection = connectedEvent.WaitOne(connectTimeout);

        try
        {
            // Keep alive until kill event is fired
            while (exitArgs is not {State: ServiceState.Stopped} && seenConnection)
            {
                await Task.Delay(100).ConfigureAwait(false);
            }

            if (!seenConnection)
            {
                Console.WriteLine($"No connection to Hipro service before timeout ({(int)connectTimeout.TotalSeconds}s)");
            }
            Console.WriteLine($@"[{port}] HiPro service closing");
            await server.KillAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Exception during closing of HiPro service {e}");
        }
        Console.WriteLine($@"[{port}] HiPro service closed");
    }

    private static LogLevel ParseLogLevel(IReadOnlyList<string> args)
    {
        // With only a port argument, the level defaults to Info; otherwise the number is cast to
        // LogLevel without a range check.
        if (args.Count <= 1)
            return LogLevel.Info;
        return (LogLevel)int.Parse(args[1]);
    }
}
