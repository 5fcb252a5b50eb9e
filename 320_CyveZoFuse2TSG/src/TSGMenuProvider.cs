/*
 * Provides the TSG menu entry and the logic behind starting it. SetupMenus queues BuildMenus on
 * the WPF dispatcher and awaits that queued work. The start path first checks whether the session
 * and a stored preference allow TSG, then navigates two Prism regions to show the TSG views.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.TSG.Views;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse2.TSG;

public sealed class TSGMenuProvider : ITSGMenuProvider, IMenuProvider, IDisposable
{
    public const string TINNITUS_SOUND_GENERATOR = "1991";

    private readonly IStringServiceManager _StringService;
    private readonly IRegionManager _RegionManager;
    private readonly IMenuService _MenuService;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly ICyveZoLogger _Logger;
    private readonly IPreferenceService _PreferenceService;

    public TSGMenuProvider(IRegionManager regionManager, IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoDialogService cyvezoDialogService, IMenuService menuService, ICyveZoLogger logger, IPreferenceService preferenceService)
    {
        _RegionManager = regionManager;
        _SessionHandler = sessionHandler;
        _MenuService = menuService;
        _StringService = stringService;
        _Logger = logger;
        _PreferenceService = preferenceService;
    }

    public async Task SetupMenus()
    {
        // The awaited dispatcher operation completes only after BuildMenus has run on the UI
        // thread, and ContextIdle queues it behind higher-priority pending work.
        await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(BuildMenus), DispatcherPriority.ContextIdle);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    private void BuildMenus()
    {
    }

    private bool IsTSGSupportedByEitherProduct()
    {
        if (_SessionHandler != null && _SessionHandler.IsTsgRestricted() == false)
        {
            // A side with no active product counts as lacking TSG, so the result is true when
            // either the left or the right product reports HasTsg.
            return (_SessionHandler.LeftActiveProduct?.HasTsg == true || _SessionHandler.RightActiveProduct?.HasTsg == true);
        }

        return false;
    }

    private void OnStartTSG()
    {
        OpenTSG();
    }

    private bool CanStartTSG()
    {
        // A dummy program blocks starting TSG before the preference or product checks run.
        if (_SessionHandler.IsDummyProgramActive)
            return false;

        var preference = _PreferenceService.GetPreference("ShowTSGMenuItem");
        var preferenceValue = _PreferenceService.GetValue<bool>("ShowTSGMenuItem");
        // A null preference means it was never set, so the item is allowed by default; if it
        // exists, its stored bool decides. For example, a stored false returns false even when
        // both products support TSG.
        return (preference == null || preferenceValue) && IsTSGSupportedByEitherProduct();
    }

    private void OpenTSG()
    {
        // The main view goes into MainSystemContent first; TSGAdjustmentsRegion is one of the
        // regions TSGMainView declares, so it is filled second.
        _RegionManager.RequestNavigate(
            "MainSystemContent",
            new Uri(nameof(TSGMainView), UriKind.Relative));

        _RegionManager.RequestNavigate(
            "TSGAdjustmentsRegion",
            new Uri(nameof(TSGView), UriKind.Relative));
    }
}
