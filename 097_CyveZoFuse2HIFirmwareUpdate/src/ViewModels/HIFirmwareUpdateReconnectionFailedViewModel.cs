/*
 * Drives the screen shown when a connection is lost in the firmware update workflow; the concerned
 * side comes from the LostConnectionSide context parameter. Connection-loss monitoring is stopped
 * once the screen is initialized and resumed when it is disposed, so this pair brackets the
 * screen's lifetime. The contents are built from scratch: a status panel for each side that has a
 * product, one error panel spanning both sides, then the save information. Each status panel uses
 * the FirmwareUpdateAvailableSide and FirmwareUpdateFailedSide parameters to choose between
 * not-updated, failed, or the current firmware version. Continue disconnects both sides,
 * re-selects each side's device from the active product, sets a Reconnect flag and hands on to the
 * base continue.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Regions;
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

public class HIFirmwareUpdateReconnectionFailedViewModel : HIFirmwareUpdateBaseViewModel,
                                                           IHIFirmwareUpdateReconnectionFailedViewModel
{
    private const string DEFAULT_OPTION = "Simulate";

    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;

    private readonly IFittingAPIConnectionHandler _ConnectionHandler;

    private readonly ISystemStateService _SystemStateService;

    private readonly IEventAggregator _EventAggregator;
    private readonly IConnectionMonitor _ConnectionMonitor;

    #region Creation

    public HIFirmwareUpdateReconnectionFailedViewModel(IStringServiceManager stringService,
                                                       ICyveZoDialogService cyvezoDialogService,
                                                       IStateMachineScreenLayout screenLayout,
                                                       IInstrumentSideContentProvider sideContentProvider,
                                                       IStatemachinePresentationFactory presentationFactory,
                                                       IFittingAPISessionPropertiesHandler sessionHandler,
                                                       IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
                                                       IFittingAPIConnectionHandler connectionHandler,
                                                       ISystemStateService systemStateService,
                                                       IEventAggregator eventAggregator,
                                                       IConnectionMonitor connectionMonitor,
                                                       IFittingAPIConnectionValidation connectionValidator) : base(
        stringService,
        cyvezoDialogService,
        screenLayout,
        sideContentProvider,
        presentationFactory,
        sessionHandler,
        connectionHandler,
        systemStateService,
        connectionValidator)
    {
        _SessionHandler = sessionHandler;
        _FirmwareUpdateHandler = firmwareUpdateHandler;
        _ConnectionHandler = connectionHandler;
        _EventAggregator = eventAggregator;
        _ConnectionMonitor = connectionMonitor;
        _SystemStateService = systemStateService;
    }

    /// <summary>
    /// The base initialization runs first. Monitoring is then stopped and stays off until Dispose
    /// turns it back on.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        _ConnectionMonitor.StopMonitoringConnectionLoss();
    }

    protected override ObjectName GetHeaderTitle()
    {
        return GetString("9419");
    }

    protected override string GetConcernedSideParameter()
    {
        return "LostConnectionSide";
    }

    /// <summary>
    /// To create the contents collection for the connection lost for the concerned
    /// (the one that lost the connection) side
    /// </summary>
    /// <remarks>
    /// - Add status information for the device that has not lost the connection
    /// </remarks>
    protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
    {
        // A fresh list is built rather than calling the base method, so no base contents appear.
        // The order is status, then the error panel, then save information.
        IList<IInteractionContentPerSide> interactionContentCollection = new List<IInteractionContentPerSide>();

        await AddStatusInformation(interactionContentCollection);
        AddErrorInformation(interactionContentCollection);
        AddSaveInformation(interactionContentCollection);

        return interactionContentCollection;
    }

    #endregion

    #region Interface Implementations
    protected override Task OnExit()
    {
        CyveZoLogger.Instance.Log($"Workflow:: Exit or Back from HIFirmwareUpdateReconnectionFailedViewModel",
                                   Category.Info);
        return base.OnExit();
    }

    protected override async Task OnContinue()
    {
        // IsBusy is raised for the whole sequence and cleared only after the base continue has
        // finished.
        IsBusy = true;
        // ConfigureAwait(false) lets the rest of the method, including the IsBusy reset, resume
        // off the captured context.
        await _ConnectionHandler.DisconnectAsync(EarSide.Both).ConfigureAwait(false);
        // After the disconnect, each side's device from the active product is set again as its
        // connection target.
        SetDeviceInformationFromActiveProduct(EarSide.Both);
        // Added before base.OnContinue so the flag is already in the context when the base
        // continue runs.
        Context.Parameters.Add("Reconnect", true);
        await base.OnContinue();
        CyveZoLogger.Instance.Log($"Workflow:: Continue from HIFirmwareUpdateReconnectionFailedViewModel",
                                   Category.Info);
        IsBusy = false;
    }

    protected override void Dispose(bool disposing)
    {
        // Base disposal comes first and then monitoring resumes; the restart runs whatever the
        // disposing flag is.
        base.Dispose(disposing);
        _ConnectionMonitor.MonitorConnectionLoss();
    }
    #endregion

    #region Private Methods

    private async Task AddStatusInformation(IList<IInteractionContentPerSide> interactionContentCollection)
    {
        // A null collection is ignored and nothing is built.
        if (interactionContentCollection == null)
        {
            return;
        }

        // One per-side container holds both status panels. It is added even when neither side has
        // a product, in which case it is empty.
        var interactionContentsPerSide = PresentationFactory.CreateInteractionContentsPerSide();

        IObjectItemsViewModel itemsViewModel;
        // Each side is checked on its own and gets its own horizontal items view model, so a
        // single-product session shows one panel.
        if (HasProduct(EarSide.Left))
        {
            itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            await AddStatusContents(EarSide.Left, itemsViewModel);

            interactionContentsPerSide.Add(EarSide.Left, itemsViewModel);
        }

        if (HasProduct(EarSide.Right))
        {
            itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            await AddStatusContents(EarSide.Right, itemsViewModel);

            interactionContentsPerSide.Add(EarSide.Right, itemsViewModel);
        }

        interactionContentCollection.Add(interactionContentsPerSide);
    }

    private void AddErrorInformation(IList<IInteractionContentPerSide> interactionContentCollection)
    {
        if (interactionContentCollection != null)
        {
            var interactionContentsPerSide = PresentationFactory.CreateInteractionContentsPerSide();

            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            // The error panel is one entry for Both rather than one per side.
            AddErrorInformationContents(EarSide.Both, itemsViewModel);

            interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);

            interactionContentCollection.Add(interactionContentsPerSide);
        }
    }

    private void AddErrorInformationContents(EarSide side, IObjectItemsViewModel itemsViewModel)
    {
        if (itemsViewModel != null)
        {
            // Builds a title with the error thumbnail and puts an information text under it as
            // content. The whole is wrapped in a bindable control before being added.
            var layoutContentViewModel =
                PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
            layoutContentViewModel.Title.Text = GetString("10423");
            layoutContentViewModel.Thumbnail.Content = ProgressStates.Error;

            var textViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
            ObjectName text = GetString("10424");
            textViewModel.Text = text;
            layoutContentViewModel.Content = textViewModel;

            var bindableContentControlViewModel =
                PresentationFactory.CreateBindableContentControlViewModel(layoutContentViewModel);

            itemsViewModel.AddContent(bindableContentControlViewModel);
        }
    }

    private async Task AddStatusContents(EarSide side, IObjectItemsViewModel itemsViewModel)
    {
        // The layout is created before the null check, so a null items view model simply discards
        // it.
        ILayoutViewModel layoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Title);

        if (itemsViewModel != null)
        {
            // Checks run in this order: a side with no update available shows not-updated;
            // otherwise a side in FirmwareUpdateFailedSide shows failed; otherwise its version is
            // read. For example, Left both available and failed shows failed, while Right
            // available but not failed shows its version.
            if (IsFWUpdateNotNeeded(side))
            {
                layoutViewModel.Title.Text = GetString("10213");
                layoutViewModel.Thumbnail.Content = ProgressStates.Error;
            }
            else if (IsFailed(side))
            {
                layoutViewModel.Title.Text = GetString("10207");
                layoutViewModel.Thumbnail.Content = ProgressStates.Error;
            }
            else
            {
                Version? firmwareVersion = await _FirmwareUpdateHandler.GetJALLERIXDeviceFirmwareVersion(side);
                // A null version becomes the literal NOT available, so the title is the localized
                // prefix, a space, and then either the version or that text.
                string fwVersionMessage = firmwareVersion != null ? firmwareVersion.ToString() : "NOT available";
                fwVersionMessage = GetString("10206").StringValue + " " + fwVersionMessage;

                layoutViewModel.Title.Text = fwVersionMessage;
                layoutViewModel.Thumbnail.Content = ProgressStates.Good;
            }

            itemsViewModel.AddContent(layoutViewModel);
        }
    }

    private void SetDeviceInformationFromActiveProduct(EarSide side)
    {
        // None does nothing.
        if (side == EarSide.None)
        {
            return;
        }

        // Both is split into one Left call and one Right call, each handled by the single-side
        // path below.
        if (side == EarSide.Both)
        {
            SetDeviceInformationFromActiveProduct(EarSide.Left);
            SetDeviceInformationFromActiveProduct(EarSide.Right);
            return;
        }

        // Reads the active product's device through the base SessionHandler property and makes it
        // the selected device for that side's connection.
        IDeviceInformation? selectedDeviceInfo = SessionHandler.GetDeviceInfoFromActiveProduct(side);
        _ConnectionHandler.SetSelectedDeviceForConnection(selectedDeviceInfo, side);
    }

    private bool IsFailed(EarSide side)
    {
        // True when the side is part of the FirmwareUpdateFailedSide value.
        var failed = Context.Parameters["FirmwareUpdateFailedSide"].GetValueAs<EarSide>().ContainsSide(side);
        return failed;
    }

    private bool IsFWUpdateNotNeeded(EarSide side)
    {
        // True when the side is absent from FirmwareUpdateAvailableSide, meaning no update was
        // offered for it.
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
