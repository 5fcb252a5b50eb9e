/*
 * Entry point that sets up logging, then either runs a one-shot certificate action or runs as a
 * Windows service whose hosted loop keeps the certificate current. The --renew argument forces a
 * new certificate and --test adds a six-hour one; when both are given, --renew wins. Any exception
 * raised during startup or the run is logged as fatal and not rethrown.
 */
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ModuleApiService
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            // Declared outside the try block so the catch can log. It stays null if
            // ConfigureLogging throws, hence the null-conditional calls.
            ILog log = null;
            try
            {
                Log4NetConfig.ConfigureLogging();
                log = LogManager.GetLogger(typeof(Program));

                // Add an event handler to respond to the process exit event.
                AppDomain.CurrentDomain.ProcessExit += (s, e) =>
                {
                    log?.Info("Process is exiting. Flushing logs...");
                    LogManager.Shutdown(); // Ensure all logs are flushed
                };


                LogProcessStart();
                // Both paths share this container. The one-shot path resolves CertificateService
                // from it without starting the hosted service, because that host is built but
                // never run.
                var builder = Host.CreateDefaultBuilder(args)
                    .ConfigureServices((context, services) =>
                    {
                        // IMPORTANT: Register the pre-configured ILog instance as a singleton
                        services.AddSingleton(log);

                        // Add services
                        services.AddSingleton<CertificateService>();
                        services.AddHostedService<WindowsBackgroundService>();
                    });

                if (args.Contains("--renew") || args.Contains("--test"))
                {
                    log?.Info("Renewal process started...");
                    log?.InfoFormat("Args: {0}", string.Join(", ", args));
                    var host = builder.Build();
                    var certificateService = host.Services.GetRequiredService<CertificateService>();
                    // Perform the renewal action
                    if (args.Contains("--renew"))
                    {
                        certificateService.PerformRenewal();
                        log?.Info("Renewal process completed.");
                    }
                    else if (args.Contains("--test"))
                    {
                        certificateService.AddCertWithExpirationInHours(6);
                        log?.Info("Test step has completed.");
                    }
                }
                else
                {
                    // UseWindowsService applies the service name and service lifetime when running
                    // under the service control manager. RunAsync returns once the host stops.
                    await builder.UseWindowsService(options =>
                    {
                        options.ServiceName = "ModuleApi Service";
                    })
                    .Build()
                    .RunAsync();
                }
            }
            catch (Exception ex)
            {
                log?.Fatal("Application startup failed", ex);
                LogManager.Shutdown(); // Flush any pending log entries
            }
        }

        private static void LogProcessStart()
        {
            ILog _log = LogManager.GetLogger(typeof(Program));
            _log?.Info("--------------------------------------------------------------------------------");
            // Get the current process
            var currentProcess = Process.GetCurrentProcess();
            // Get the file path of the executable
            var exePath = currentProcess.MainModule?.FileName;

            // MainModule can be null, and then no version line is written.
            if (exePath == null)
            {
                return;
            }
            // Get the FileVersionInfo of the executable
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);

            // Display the version number from the FileVersionInfo
            string exeVersion = fileVersionInfo.FileVersion;
            _log?.InfoFormat("ModuleApiService version {0} starting", exeVersion);
        }


    }
}
