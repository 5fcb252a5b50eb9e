/*
 * Drives the hearing-device detection step before a fitting connection, with behaviour chosen by
 * the session-type route segment. On initialization it marks the home context busy, seeds a
 * detection context with the currently connected devices and with the devices expected from the
 * session's valid fittings, and narrows the allowed communication interfaces. Selection and
 * binaural-error events from that context trigger re-renders, and each selected device's error
 * changes are followed until connecting starts. Continue and AutoFit detach those handlers,
 * prepare the context and pass the left and right devices to the web connection handler. Disposal
 * restores the busy and path-sync flags and disposes the context.
 */
using DRANOZA.Fitting.Core.Interfaces;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Discovery.Components;
using DRANOZA.Web.Discovery.Models;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Layouts;
using DRANOZA.Web.Layouts.Models;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.Connection.Views.Pages;

[Route("/home/connection/{sessionType}/detection")]
[Layout(typeof(HomeLayout))]
public partial class DeviceDiscoveryPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Values compared against the route's session type; any other value falls into the default
    /// branch of the initialization switch.
    /// </summary>
    private static class DiscoverySessionType
    {
        public const string LiveAssist = "online";
        public const string Normal = "offline";
        public const string AutoFit = "autofit";
        public const string OneProgrammer = "oneprogrammer";
    }

    private DetectionContext _DetectionContext = new();
    private ConnectionConfirmationDialog _ConnectionConfirmationDialog = new();

    [CascadingParameter]
    public HomeContext HomeContext { get; set; }

    [Inject]
    public IStringLocalizer<FittingLanguage> Lang { get; set; }

    [Inject]
    public IConnectionManager ConnectionManager { get; set; }

    [Inject]
    public IWebConnectionHandler WebConnectionHandler { get; set; }

    [Inject]
    public IPreferenceService PreferenceService { get; set; }

    [Inject]
    public IRemoteConnectionService RemoteConnectionService { get; set; }

    [Inject]
    public NavigationManager NavigationManager { get; set; }

    [Parameter]
    public string SessionType { get; set; }

    /// <summary>
    /// All setup depends on the cascading HomeContext; when it is null the detection context keeps
    /// its defaults and no event handlers are attached.
    /// </summary>
    protected override void OnInitialized()
    {
        if (HomeContext != null)
        {
            HomeContext.NavigationItemPathSyncEnabled = false;
            HomeContext.NotifyBusyChanged(true);

            // Connected devices must be loaded first, because LoadExpectedDevices skips any
            // session whose serial number already belongs to a connected device.
            LoadConnectedDevices();
            LoadExpectedDevices();

            // Defaults to the session's device, then live assist, and one programmer with an
            // established peer, override it with Web Link.
            _DetectionContext.InitialCommunicationDeviceId = HomeContext.Session?.CommunicationDeviceId;

            switch (SessionType)
            {
                case DiscoverySessionType.LiveAssist:
                    _DetectionContext.AllowedCommunicationInterfaces.RemoveAll(c => c != CommunicationInterface.WebLink);
                    _DetectionContext.InitialCommunicationDeviceId = CommunicationInterface.WebLink.DeviceId;
                    break;

                case DiscoverySessionType.OneProgrammer:
                    // Preselect Web Link only if the remote connection has been established already (i.e. not a self remote connection)
                    if (RemoteConnectionService?.GetPeerInfo()?.IsGenerated == false)
                    {
                        _DetectionContext.InitialCommunicationDeviceId = CommunicationInterface.WebLink.DeviceId;
                    }

                    break;

                // Normal, autofit and any unrecognised session type exclude Web Link.
                default:
                    _DetectionContext.AllowedCommunicationInterfaces.RemoveAll(c => c == CommunicationInterface.WebLink);
                    break;
            }

            _DetectionContext.DeviceSelected += DeviceSelected;
            _DetectionContext.DeviceUnSelected += DeviceUnSelected;
            _DetectionContext.BinauralErrorsChanged += BinauralErrorsChanged;
        }
    }

    /// <summary>
    /// Auto fit is offered only outside live assist and autofit sessions, off Web Link, with
    /// nothing connected and no flex device on either side.
    /// </summary>
    private bool ShowAutoFit() =>
        SessionType != DiscoverySessionType.LiveAssist
        && _DetectionContext.CommunicationInterface != CommunicationInterface.WebLink
        && SessionType != DiscoverySessionType.AutoFit
        && !_DetectionContext.IsAnyDeviceConnected()
        && !AnyFlexDevices();

    private bool AnyFlexDevices()
    {
        // Null-safe on both sides; true when either side reports a flex device.
        return _DetectionContext?.GetDevice(EarSide.Left)?.IsFlexDevice() == true
            || _DetectionContext?.GetDevice(EarSide.Right)?.IsFlexDevice() == true;
    }

    private void DeviceUnSelected(IDeviceEntity entity)
    {
        if (entity is DeviceEntity device)
        {
            device.ErrorStateChanged -= this.ErrorStateChanged;
        }

        StateHasChanged();
    }

    private void DeviceSelected(IDeviceEntity entity)
    {
        if (entity is DeviceEntity device)
        {
            // Removing before adding keeps one subscription when the same device is selected
            // again, so one error change causes one re-render.
            device.ErrorStateChanged -= this.ErrorStateChanged;
            device.ErrorStateChanged += this.ErrorStateChanged;
        }

        StateHasChanged();
    }

    private void LoadConnectedDevices()
    {
        var connectedHearingDevices = ConnectionManager.GetConnectedHearingDevices();
        if (connectedHearingDevices != null)
        {
            foreach (var connectedHearingDevice in connectedHearingDevices)
            {
                // The session is indexed by ear side, and the session's product replaces the
                // device's product only when the serial numbers match.
                var sessionInfo = HomeContext?.Session?[connectedHearingDevice.Side];
                if (sessionInfo?.SerialNumber == connectedHearingDevice.SerialNumber)
                {
                    if (sessionInfo?.Product != null)
                    {
                        connectedHearingDevice.Product = sessionInfo.Product;
                    }
                }

                var entity = new DeviceEntity(connectedHearingDevice, false);
                _DetectionContext.SelectDevice(entity.Side, entity);
            }
        }
    }

    private void LoadExpectedDevices()
    {
        // A missing session yields an empty sequence, so no expected devices are added.
        IEnumerable<ISessionInfo> sessions = HomeContext?.Session?.ToList() ?? [];

        foreach (var session in sessions)
        {
            if (session?.HasValidFitting() == true)
            {
                var productId = new StringVersion(session.Product.ProductId).ToString();

                // A device with the same serial that is present but not connected still gets an
                // expected entry.
                var alreadyConnected = _DetectionContext.Devices().FirstOrDefault(d => d.SerialNumber == session.SerialNumber) is { } device
                    && device.IsConnected();

                if (!alreadyConnected)
                {
                    _DetectionContext.ExpectedDevices.Add(
                        new ExpectedDevice(session.SerialNumber, productId, session.Side,
                            session.Product.CustomerCode, null, session.ReceiverData));
                }
            }
        }
    }

    private void ErrorStateChanged()
    {
        // InvokeAsync runs the re-render on the component's dispatcher whatever thread raises the
        // event.
        this.InvokeAsync(this.StateHasChanged);
    }

    private void BinauralErrorsChanged()
    {
        this.InvokeAsync(this.StateHasChanged);
    }

    /// <summary>
    /// Continue stays disabled unless a device is present, no device or binaural error is fatal,
    /// and the selection is not already connected; even then flex devices in an autofit session
    /// disable it.
    /// </summary>
    private bool ContinueDisabled()
    {
        if (_DetectionContext.HasAnyDevice())
        {
            if (!_DetectionContext.DeviceEntities().Any(e => e.Error?.IsFatal ?? false))
            {
                if (!_DetectionContext.GetBinauralErrors().Any(e => e.IsFatal))
                {
                    if (!IsSelectedDeviceConnected())
                    {
                        return FlexDevicesInAutoFit();
                    }
                }
            }
        }

        return true;
    }

    private bool FlexDevicesInAutoFit()
    {
        return AnyFlexDevices() && SessionType == DiscoverySessionType.AutoFit;
    }

    /// <summary>
    /// Only a monaural selection can count as connected; a binaural selection returns false even
    /// when both devices are connected.
    /// </summary>
    private bool IsSelectedDeviceConnected()
    {
        if (_DetectionContext.IsMonaural())
        {
            return _DetectionContext.Devices().Any(e => e.IsConnected());
        }

        return false;
    }

    private async Task Continue()
    {
        bool showConnectionMessage = true;
        var result = GetShowConnectionMessageValue();

        // The confirmation dialog appears only for one programmer sessions over Web Link, and only
        // when the user has not suppressed the connection message.
        if (result && SessionType == DiscoverySessionType.OneProgrammer && _DetectionContext.CommunicationInterface == CommunicationInterface.WebLink)
        {
            var continueResult = await _ConnectionConfirmationDialog.Show();
            // Any answer other than Ok (the positive button), including dismissing the dialog, skips connecting
            // and leaves the user on this page.
            if (continueResult != DialogResult.Ok)
            {
                showConnectionMessage = false;
            }
        }

        if (showConnectionMessage)
        {
            // Error handlers are detached first so error changes raised while preparing and
            // connecting no longer re-render this page.
            _DetectionContext.DeviceEntities().ForEach(device =>
            {
                device.ErrorStateChanged -= this.ErrorStateChanged;
            });

            await _DetectionContext.PrepForConnection();

            ConnectionManager.StopCommunicationDeviceMonitoring();

            await WebConnectionHandler.ContinueConnection(_DetectionContext.GetDevice(EarSide.Left),
                _DetectionContext.GetDevice(EarSide.Right));
        }
    }

    private Task Back()
    {
        // Navigation is issued first, and the returned terminate task is what the caller awaits.
        NavigationManager.NavigateTo("/home", false, false);

        return WebConnectionHandler.Terminate();
    }

    private bool GetShowConnectionMessageValue()
    {
        bool showMessageAgain = true;

        // The preference holds a JSON array of message ids; a missing or empty value means the
        // message is shown.
        var messageToBeAvoided = PreferenceService?.GetValue<string>(nameof(PreferenceIds.DoNotShowAgainMessages)) ?? String.Empty;

        if (!string.IsNullOrEmpty(messageToBeAvoided))
        {
            // A JSON null deserializes to null and is treated as an empty list, so the message is
            // shown; for example the value ["DoNotShowAgainConnectionMessage"] returns false.
            var deserialize = JsonConvert.DeserializeObject<List<string>>(messageToBeAvoided) ?? new List<string>();
            showMessageAgain = !deserialize.Contains(nameof(PreferenceIds.DoNotShowAgainConnectionMessage));
        }

        return showMessageAgain;
    }

    /// <summary>
    /// Follows the same preparation as Continue, without the confirmation dialog and without
    /// stopping communication-device monitoring.
    /// </summary>
    private async Task AutoFit()
    {
        _DetectionContext.DeviceEntities().ForEach(device =>
        {
            device.ErrorStateChanged -= this.ErrorStateChanged;
        });

        await _DetectionContext.PrepForConnection();

        await WebConnectionHandler.AutoFit(_DetectionContext.GetDevice(EarSide.Left), _DetectionContext.GetDevice(EarSide.Right));
    }

    /// <summary>
    /// Reverses the busy and path-sync changes made in OnInitialized before disposing the detection
    /// context.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        HomeContext.NotifyBusyChanged(false);
        HomeContext.NavigationItemPathSyncEnabled = true;

        return _DetectionContext.DisposeAsync();
    }
}
