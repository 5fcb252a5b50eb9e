/*
 * Supplies host-dependent preferences through the PreferenceServiceExtensions hook. The static
 * constructor registers a new instance there. LoadHostPreferences returns either an empty list or
 * the single RemDriverType preference. The handlers and the configuration manager are resolved
 * from the Prism ContainerLocator on each load, so the container must be ready before the first
 * call.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Ioc;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Web.RCLImplementations;

public class ConditionalPreferenceProvider : IConditionalPreferenceProvider
{
    /// <summary>
    /// Runs once, on the first use of the type. The registered instance is its own object, separate
    /// from any instance the container creates.
    /// </summary>
    static ConditionalPreferenceProvider()
    {
        PreferenceServiceExtensions.SetConditionalPreferenceProvider(new ConditionalPreferenceProvider());
    }
    public Task<IEnumerable<Preference>> LoadHostPreferences()
    {
        return LoadAutoRemPreferences();
    }
    private async Task<IEnumerable<Preference>> LoadAutoRemPreferences()
    {
        var hostPreferences = new List<Preference>();

        var fittingApiRemHandler = ContainerLocator.Container.Resolve<IFittingAPIREMHandler>();
        var fittingApiHostHandler = ContainerLocator.Container.Resolve<IFittingAPIHostHandler>();
        var configMan = ContainerLocator.Container.Resolve<IConfigMan>();
        var preferenceService = configMan.PreferenceServiceNew;

        // Any host other than a Noah host gets the empty list. So does a null preference service,
        // or AutoremJallerix being false.
        if (fittingApiHostHandler.Host is INoahHost)
        {
            if (preferenceService?.GetValue<bool>("AutoremJallerix") ?? false)
            {
                // Awaited before RemDriverType is read, so the read only happens after this
                // initialization completes.
                await fittingApiRemHandler.InitializeRemPreference();

                var remPreference = preferenceService.GetPreference("RemDriverType");
                hostPreferences.Add(remPreference);
            }
        }
        return hostPreferences;
    }
}
