/*
 * Hosted service that asks CertificateService to create or refresh the localhost certificate,
 * without forcing, at start and then once an hour until the host stops. Cancellation ends the
 * delay with OperationCanceledException, which counts as a normal stop. Any other exception is
 * logged and ends the process with exit code 1.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading.Tasks;
using log4net;
using System.Threading;

namespace ModuleApiService
{
    internal class WindowsBackgroundService : BackgroundService
    {
        private readonly CertificateService _certificateService;
        private readonly ILog _log;

        public WindowsBackgroundService(CertificateService certificateService, ILog log)
        {
            _certificateService = certificateService ?? throw new ArgumentNullException(nameof(certificateService));
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                _log.Info("<ExecuteAsync>");
                // Register a callback that is executed when cancellation is requested.
                stoppingToken.Register(() => {
                    _log.Info("Cancellation requested. Service is stopping.");
                });

                while (!stoppingToken.IsCancellationRequested)
                {
                    _certificateService.CreateOrUpdateCertificate("localhost", "ModuleApiProxy", false);
                    // Passing stoppingToken lets a stop request end the one-hour wait at once
                    // instead of after the full hour.
                    await Task.Delay(TimeSpan.FromHours(1), stoppingToken);
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Normal shutdown of the service.
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                Environment.Exit(1);
            }
        }


        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            _log.Info("Service is stopping...");
            // Ensure the logs are flushed.
            _log.Info("Flushing logs before stopping.");
            LogManager.Shutdown(); // This will flush and close all log appenders

            // The base implementation signals stoppingToken and then waits for ExecuteAsync to
            // finish or for cancellationToken to fire.
            await base.StopAsync(cancellationToken);
        }
    }
}
