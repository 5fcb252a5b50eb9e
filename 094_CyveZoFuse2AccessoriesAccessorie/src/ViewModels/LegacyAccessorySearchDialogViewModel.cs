/*
 * Dialog view model that takes a shared popup view model from the dialog parameters and toggles
 * its exiting flag, clearing it on open and setting it on close, before handing off to the base
 * dialog handling.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Services.Dialogs;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels;

public class LegacyAccessorySearchDialogViewModel : BaseViewModel
{
    private LegacyAccessoryPopupViewModel _SearchDialogContext;
    public LegacyAccessoryPopupViewModel SearchDialogContext
    {
        get { return _SearchDialogContext; }
        set { SetProperty(ref _SearchDialogContext, value); }
    }

    public LegacyAccessorySearchDialogViewModel(IStringServiceManager stringServiceManager = null, ICyveZoDialogService cyvezoDialogService = null)
        : base(stringServiceManager, cyvezoDialogService)
    {
    }

    public override Task OnDialogOpened(IDialogParameters parameters)
    {
        // A null parameters object leaves the context null, and then both handlers skip the flag.
        SearchDialogContext = parameters?.SafeTryGetValue<LegacyAccessoryPopupViewModel>("DialogContext");
        if (SearchDialogContext != null)
        {
            SearchDialogContext.IsSearchDialogExiting = false;
        }
        return base.OnDialogOpened(parameters);
    }

    public override Task OnDialogClosed()
    {
        if (SearchDialogContext != null)
        {
            // Sets the flag on the same shared instance received at open.
            SearchDialogContext.IsSearchDialogExiting = true;
        }

        return base.OnDialogClosed();
    }
}
