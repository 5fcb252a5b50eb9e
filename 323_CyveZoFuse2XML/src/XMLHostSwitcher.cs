/*
 * Moves the fitting framework between its current host and a legacy XML host, and back again.
 * SwitchToLegacyMode stores the active host in _CurrentHost and installs the switcher's own
 * LegacyXMLHost. When asked, it also saves the fitting there, and it puts the previous host back
 * if that save fails. RevertHostSwitch reloads the legacy file, restores the stored host (or the
 * container's IHost) and optionally saves to it, so it relies on SwitchToLegacyMode having run on
 * the same instance.
 */
namespace CyveZo.Fuse2.XML;

using System;
using System.Threading.Tasks;

using DRANOZA.Fitting.Preferences;

using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Prism.Ioc;

public class XMLHostSwitcher : IHostSwitcher
{
    private readonly IHost _XMLHost;
    private IHost? _CurrentHost;
    private bool _IsSwitched;
    private readonly IFittingFrameWorkAPI _FittingFramework;
    private readonly ICyveZoLogger _Logger;

    public XMLHostSwitcher(IFittingFrameWorkAPI fittingFramework, IConfigMan configManager, IHostHelper hostHelper, ICyveZoLogger logger, IPreferenceService preferenceService)
    {
        _IsSwitched = false;
        _FittingFramework = fittingFramework;
        _Logger = logger;
        // The legacy host is created here rather than resolved, so each switcher owns its own
        // instance and its own file-name lookup.
        _XMLHost = new LegacyXMLHost(configManager, hostHelper, logger, preferenceService);
    }

    public async Task<bool> SwitchToLegacyMode(bool shouldSave = true)
    {
        _Logger.Log(GetType().Name + " Switching to legacy host", Category.Debug);
        bool retVal = false;
        // Only a non-legacy host is captured, so a call made while already switched returns false
        // and leaves _CurrentHost pointing at the original.
        if (_FittingFramework.HostHandler.Host is not LegacyXMLHost)
        {
            _CurrentHost = _FittingFramework.HostHandler.Host;
            _FittingFramework.HostHandler.Host = _XMLHost;
            // With shouldSave false the legacy host stays installed, but the method still returns
            // false.
            if (shouldSave)
            {
                // PrepareNewToLegacy is called before SaveToHost, which now targets the legacy
                // host.
                _FittingFramework.HostHandler.PrepareNewToLegacy();
                CommunicationStatusMessage saveResult = await _FittingFramework?.HostHandler?.SaveToHost(false, true, true)!;
                if (saveResult == CommunicationStatusMessage.Success)
                {
                    retVal = _IsSwitched = true;
                    _Logger.Log(GetType().Name + " Saved to " + _XMLHost.GetType().Name + " successful", Category.Debug);
                }
                else
                {
                    _FittingFramework.HostHandler.Host = _CurrentHost;
                    _Logger.Log(GetType().Name + " Saved to " + _XMLHost.GetType().Name + " failed", Category.Debug);
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Switch back to the original host from Legacy. 
    /// Note: _FittingFramework.HostHandler.Host is switched to the original host.
    /// "Save" will use this new Host to save the Fitting to the original host.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> RevertHostSwitch(bool shouldSave)
    {
        bool retVal = false;
        try
        {
            _Logger.Log(GetType().Name + " Revert Host Switch Requested", Category.Debug);

            if (_FittingFramework.HostHandler.Host is LegacyXMLHost)
            {
                // LegacyXMLHost keeps no initialized flag, so this rereads its file on each call.
                await _FittingFramework.HostHandler.Host.InitializeHost(); // Should load from the LegacyFormat file in this instance of LegacyXMLHost

                var loadResult = _FittingFramework?.HostHandler?.LoadFromHost();
                if (loadResult != null)
                {
                    retVal = await loadResult == CommunicationStatusMessage.Success;
                }

                // The host is restored whether or not the load succeeded; if no host was captured,
                // a fresh IHost is resolved from the container.
                _FittingFramework.HostHandler.Host = _CurrentHost ?? ContainerLocator.Container.Resolve<IHost>();
                _FittingFramework.HostHandler.PrepareLegacyToNew();

                // A failed load is never followed by a save, and in that case the method returns
                // false.
                if (retVal && shouldSave)
                {
                    // Save using current host (should be the restored original host)
                    CommunicationStatusMessage saveResult = await _FittingFramework?.HostHandler?.SaveToHost(false, true, true)!;
                    retVal = saveResult == CommunicationStatusMessage.Success;
                }
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }
        return retVal;
    }
}
