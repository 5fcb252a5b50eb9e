/*
 * Hosts a NoahlinkService on a gRPC server. The port comes from the first argument and an optional
 * numeric log level from the second. After starting, it waits up to the configured connect timeout
 * for a client to open the event stream, which raises Running. It then polls every 100 ms until
 * the service reports Stopped, and kills the server.
 */
using Grpc.Core;
using CyveZo.Ratatosk.Communication.Noahlink.Service;
using CyveZo.Ratatosk.Communication.ServiceContracts;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.Noahlink.Service;

internal static class Program
{
    public static async Task Main(string[] args)
    {
        // Timeout is read in seconds from configuration and defaults to 10.
        var connectTimeout = TimeSpan.FromSeconds(RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication.ServiceContracts",
            "ConnectTimeout", 10));
        var hostName = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication.ServiceContracts", "ServiceAddress",
            "127.0.0.1");
        // args[0] is required; a missing or non-numeric value throws before the server starts.
        var port = int.Parse(args[0]);

        var logLevel = ParseLogLevel(args);

        using var noahlinkService = new NoahlinkService(logLevel);

        ServiceStateChangedEventArgs? exitArgs = null;
        using var connectedEvent = new ManualResetEvent(false);

        noahlinkService.ServiceStateChanged += (_, serviceClosedEventArgs) =>
        {
            Console.WriteLine($"[{port}] Noahlink service state changed {serviceClosedEventArgs.State}");
            if (serviceClosedEventArgs.State == ServiceState.Running)
            {
                connectedEvent.SafeSet();
            }
            // Holds the latest state for the polling loop below.
            exitArgs = serviceClosedEventArgs;
        };
        var server = new Grpc.Core.Server
        {
            Services = { NoahlinkServiceProtocol.BindService(noahlinkService) },
            Ports = { new ServerPort(hostName, port, ServerCredentials.Insecure) }
        };

        Console.WriteLine($"[{port}] Starting Noahlink service on {hostName}:{port}");
        server.Start();
        var isConnected = connectedEvent.WaitOne(connectTimeout);

        try
        {
            // Leaves the loop once Stopped has been seen, or at once if no stream opened within
            // the timeout. Example: Running, then a Dispose call raises Stopped and the loop ends
            // within 100 ms.
            while (exitArgs is null or { State: not ServiceState.Stopped } && isConnected)
            {
                await Task.Delay(100).ConfigureAwait(false);
            }

            if (!isConnected)
            {
                Console.WriteLine($"No connection to Noahlink service before timeout ({(int)connectTimeout.TotalSeconds}s)");
            }

            Console.WriteLine($"[{port}] Noahlink service closing");
            await server.KillAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Console.WriteLine($"[{port}] Exception during closing of Noahlink service {e}");
        }

        Console.WriteLine($"[{port}] Noahlink service closed");
    }

    private static LogLevel ParseLogLevel(IReadOnlyList<string> args)
    {
        // The second argument is parsed as an int and cast to LogLevel unchecked. Without it, the
        // level is Info.
        return args.Count > 1
            ? (LogLevel)int.Parse(args[1])
            : LogLevel.Info;
    }
}
