/*
 * Adapts the web layer's dialog close requests to the CyveZo dialog service. It converts the
 * navigation DialogResult into a Prism dialog result.
 */
using DRANOZA.Fitting.MainNavigation;
using Prism.Ioc;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Threading.Tasks;

namespace DRANOZA.Web.RCLImplementations;

public class DialogHandler : IDialogHandler
{
    private ICyveZoDialogService _DialogService;
    
    public DialogHandler(ICyveZoDialogService dialogService)
    {
        _DialogService = dialogService;
    }

    public Task RaiseRequestCloseAllDialogsAsync(params string[] excludedDialogIds)
    {
        return _DialogService.RaiseRequestCloseAllDialogsAsync(excludedDialogIds: excludedDialogIds);
    }

    public Task RaiseRequestCloseDialogAsync(DRANOZA.Fitting.MainNavigation.DialogResult dialogResult, string dialogId = null)
    {
        // The cast maps the two enums by numeric value, so they must keep matching values. No
        // dialog parameters are passed.
        var result = new Prism.Services.Dialogs.DialogResult((ButtonResult)dialogResult, null);
        
        // Without an id, the close request targets the partial web component dialog.
        return _DialogService.RaiseRequestCloseDialogAsync(dialogId: dialogId ?? CyveZo.Fuse2.UICommon.DialogNames.PartialWebComponent, dialogResult: result);
    }
}
