/*
 * Wires the update and retrieval services, resolved from the web service provider, to callbacks
 * that reach the host side through the event aggregator and the fitting connection handler.
 * InitializeUpdatesServices stores the update service in a static field that OnWebUpdateCount
 * reads later, so it must run before any WebUpdateCount event is published.
 */
using DRANOZA.Updates.Services.Interfaces;
using DRANOZA.Web.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using System;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DRANOZA.Web.RCLImplementations;

public static class UpdatesServicesInitialization
{
    static IUpdateServices _UpdateServices;

    public static IServiceProvider InitializeUpdatesServices(
       this IServiceProvider serviceProvider,
        IFittingAPIConnectionHandler fittingAPIConnectionHandler,
        IEventAggregator eventAggregator,
        IPreferenceConfiguration preferenceConfiguration)

    {
        _UpdateServices = serviceProvider.GetRequiredService<IUpdateServices>();

        if (_UpdateServices != null)
        {
            // The handler runs on the publisher's thread, so the count is stored before the
            // publisher goes on.
            eventAggregator?.GetEvent<WebUpdateCount>()?.Subscribe(OnWebUpdateCount, ThreadOption.PublisherThread);
            _UpdateServices.WebUpdateAction = () => StartWebUpdater(eventAggregator);
        }

        IRetrievalServices retrievalServices = serviceProvider.GetRequiredService<IRetrievalServices>();

        if (retrievalServices != null)
        {
            retrievalServices.PeerIdAction = () => GetPeerId(fittingAPIConnectionHandler);
        }

        return serviceProvider;
    }

    static Task<string> GetPeerId(IFittingAPIConnectionHandler fittingAPIConnectionHandler)
    {
        string result = null;

        if (fittingAPIConnectionHandler?.PeerId != null)
        {
            // Outside an ECC launch, the id gets a dash after each group of three characters and
            // the trailing dash is trimmed: "123456789" becomes "123-456-789", and "12345678"
            // becomes "123-456-78".
            result = fittingAPIConnectionHandler.IsLaunchedFromEcc ? fittingAPIConnectionHandler.PeerId :
                Regex.Replace(fittingAPIConnectionHandler.PeerId, ".{3}", "$0-").Trim('-');
        }

        return Task.FromResult(result);
    }

    static void OnWebUpdateCount(int updatesAvailable)
    {
        _UpdateServices.WebUpdatesCount = updatesAvailable;

        // The notification runs on the thread pool and is not awaited, so the event publisher is
        // not held up by listeners.
        _ = Task.Run(() =>
        {
            _UpdateServices?.NotifyWebUpdatesAvailable(updatesAvailable);
        });
    }

    static Task StartWebUpdater(IEventAggregator eventAggregator)
    {
        // This only publishes the check request; the returned task completes without waiting for
        // the check.
        eventAggregator?.GetEvent<WebUpdateCheck>()?.Publish();
        return Task.CompletedTask;
    }
}
