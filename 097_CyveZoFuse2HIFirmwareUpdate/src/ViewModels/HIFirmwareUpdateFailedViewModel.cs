/*
 * Drives the screen shown when a firmware update has failed. The side named by the
 * FirmwareUpdateFailedSide context parameter gets a failure panel with two radio choices, retry or
 * skip. GetDisplayContentForOtherSide gives a side that has a product either its firmware version
 * or a not-updated status. The radio command writes the chosen key into _CurrentOption, which
 * starts at the skip key. On continue, a skip first disconnects both sides, and in both cases the
 * chosen key is raised to the workflow context as a single true parameter. Exit only logs and then
 * defers to the base class.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels;

public class HIFirmwareUpdateFailedViewModel : HIFirmwareUpdateBaseViewModel, IHIFirmwareUpdateFailedViewModel
{
    /// <summary>
    /// Option key that is preselected when the screen opens. It is the only choice that makes
    /// OnContinue disconnect both sides, and it becomes the raised parameter key when the user
    /// keeps it.
    /// </summary>
    private const string DEFAULT_OPTION = "FirmwareUpdateSkipRequested";

    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;

    private readonly IFittingAPIConnectionHandler _ConnectionHandler;

    /// <summary>
    /// Key of the selected radio option. The radio command overwrites it with the clicked item's
    /// key, and OnContinue reads it once, so the last click decides what continues.
    /// </summary>
    private string _CurrentOption = DEFAULT_OPTION;

    #region Creation

    public HIFirmwareUpdateFailedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler, IFittingAPIConnectionHandler connectionHandler, ISystemStateService systemStateService, IFittingAPIConnectionValidation connectionValidator) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, sessionHandler, connectionHandler, systemStateService, connectionValidator)
    {
        _SessionHandler = sessionHandler;
        _FirmwareUpdateHandler = firmwareUpdateHandler;
        _ConnectionHandler = connectionHandler;
    }

    protected override ObjectName GetHeaderTitle()
    {
        return GetString("9419");
    }

    protected override string GetConcernedSideParameter()
    {
        // Key of the context parameter that names the side whose update failed. The reconnection
        // screen's IsFailed reads the same key as an EarSide value.
        return "FirmwareUpdateFailedSide";
    }

    protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
    {
        // Base contents come first and the save information is appended after them, so it ends up
        // last in the collection.
        IList<IInteractionContentPerSide> contentsCollection = await base.CreateUserIteractionContentsCollection();

        AddSaveInformation(contentsCollection);

        return contentsCollection;
    }

    protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
    {
        var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
        itemsViewModel.Orientation = ItemOrientation.Horizontal;

        // The options and their radio group name are both tied to ConcernedSide.
        AddUserActionOptions(ConcernedSide, itemsViewModel);

        // Because of the null-conditional, a null collection just gets nothing added; the items
        // view model is still built and then dropped.
        interactionContentsPerSide?.Add(ConcernedSide, itemsViewModel);
    }

    protected override async Task<object?> GetDisplayContentForOtherSide(EarSide side)
    {
        object? objectDisplayContent = null;

        // A side without a product yields null, so no content is produced for it.
        if (!HasProduct(side)) return objectDisplayContent;

        objectDisplayContent = await CreateDisplayContentForGoodSide(side);

        return objectDisplayContent;
    }

    #endregion

    #region Handle User Actions

    protected override async Task OnContinue()
    {
        IsBusy = true;
        // Only the skip choice disconnects; a retry leaves both connections as they are.
        if (_CurrentOption == DEFAULT_OPTION)
        {
            await _ConnectionHandler.DisconnectAsync(EarSide.Both);
        }

        CyveZoLogger.Instance.Log($"Workflow:: Continue with option: {_CurrentOption} from HIFirmwareUpdateFailedViewModel", Category.Info);
        // The collection carries exactly one entry, keyed by the chosen option. Choosing retry
        // raises { FirmwareUpdateRetryRequested: true }; keeping the default raises {
        // FirmwareUpdateSkipRequested: true } after the disconnect.
        await Context.RaiseActionPerformed(new ParameterCollection { { _CurrentOption, true } });
    }

    protected override Task OnExit()
    {
        CyveZoLogger.Instance.Log($"Workflow:: Exit or Back from HIFirmwareUpdateFailedViewModel", Category.Info);
        return base.OnExit();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// A side that needed no update is shown as not updated with the error thumbnail; an updated
    /// side is shown with its firmware version and the good thumbnail. If the handler returns no
    /// version, the text reads "NOT available" in place of the number.
    /// </summary>
    private async Task<IBindableContentControlViewModel<ILayoutViewModel>> CreateDisplayContentForGoodSide(EarSide side)
    {
        ILayoutViewModel layoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);

        if (IsFWUpdateNotNeeded(side))
        {
            layoutViewModel.Title.Text = GetString("10213");
            layoutViewModel.Thumbnail.Content = ProgressStates.Error;
        }
        else
        {
            Version? firmwareVersion = await _FirmwareUpdateHandler.GetJALLERIXDeviceFirmwareVersion(side);
            // Version.ToString prints only the components the version holds, e.g. 2.1 or 2.1.0.15.
            // The localized prefix is then joined to it with a single space.
            string fwVersionMessage = firmwareVersion != null ? firmwareVersion.ToString() : "NOT available";
            fwVersionMessage = GetString("10206").StringValue + " " + fwVersionMessage;

            layoutViewModel.Title.Text = fwVersionMessage;
            layoutViewModel.Thumbnail.Content = ProgressStates.Good;
        }

        var contentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);

        return contentControlViewModel;
    }

    private void AddUserActionOptions(EarSide side, IObjectItemsViewModel itemsViewModel)
    {
        IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> layoutObjectItemsViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
        layoutObjectItemsViewModel.Content.Title.Text = GetString("10207");
        layoutObjectItemsViewModel.Content.Thumbnail.Content = ProgressStates.Error;

        // One command serves both radio items. Its argument is the item's option key, so selecting
        // an item just records that key.
        ICommand? command = new DelegateCommand<string>((p) => _CurrentOption = p);
        var groupName = GetGroupName(ConcernedSide);
        // Each item is given the current option so it can tell whether it is the selected one;
        // with the initial value, the skip item starts checked.
        layoutObjectItemsViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(command, "FirmwareUpdateRetryRequested", _CurrentOption, GetString("10209"), groupName, side));
        layoutObjectItemsViewModel.Content.AddItem(PresentationFactory.CreateRadioActionItem(command, DEFAULT_OPTION, _CurrentOption, GetString("10210"), groupName, side));

        itemsViewModel.AddContent(layoutObjectItemsViewModel);
    }


    private bool IsFWUpdateNotNeeded(EarSide side)
    {
        // True when the side is not contained in the FirmwareUpdateAvailableSide value, meaning no
        // update was offered for that side.
        bool fwUpdateFailed = Context.Parameters["FirmwareUpdateAvailableSide"].GetValueAs<EarSide>().ContainsSide(side) == false;
        return fwUpdateFailed;
    }

    #endregion

    #region Runtime String Constants

    /// <summary>
    /// Contains all runtimestringId constants used in this class 
    /// </summary>
    /// <remarks>
    /// Add new recordings here and use these constants instead of the runtimestring ids in all other functions of this class
    /// </remarks>
    private static class RuntimeStrings
    {
        ///Full Screen Title/Header
        public const string FullScreenTitle = "9419";

        ///Firmware Not Updated
        public const string FirmwareNotUpdated = "10213";

        ///Firmware cannot be updated
        public const string FirmwareCanNotUpdate = "10300";

        ///Simulate
        public const string Simulate = "230";

        ///Replace
        public const string Replace = "7715";

        ///No firmware update needed
        public const string NoFirmwareUpdateNeeded = "10301";

        ///Remove From Fitting
        public const string RemoveFromFitting = "7717";

        ///FIRMWARE SUCCESSFULLY UPDATED
        public const string FirmwareSuccesfullyUpdated = "10206";

        ///SUCCESFULLY UPDATED
        public const string SuccesfullyUpdatedShort = "10413";

        ///FIRMWARE UPDATE FAILED
        public const string FirmwareUpdateFailed = "10207";

        ///Firmware update failed. please restart or replace.
        public const string FirmwareUpdateFailedMessage = "10319";

        ///FIRMWARE UPDATE SUCCESFULLY BUT RECONNECT FAILED
        public const string FirmwareUpdateSuccesfullyReconnectFailed = "10423";

        ///Try again
        public const string TryAgain = "10209";

        ///Skip update
        public const string SkipUpdate = "10210";

        ///Skip update and simulate
        public const string SkipUpdateAndSimulate = "10339";

        ///Reconnection Failed Instructions
        public const string ReconnectFailedInstructions = "10424";
    }
    #endregion
}
