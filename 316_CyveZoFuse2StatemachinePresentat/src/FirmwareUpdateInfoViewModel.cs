/*
 * Loads the firmware details shown for one ear. The caller sets Side and calls
 * SetProductInformation, then InitializeAsync fills the display properties: form factor and serial
 * number come from the product information, the installed firmware version from the session
 * handler, and the newer version and the update-available flag from the firmware update handler.
 * Initialize registers the runtime string IDs once. When a version lookup returns null, it is
 * replaced with an empty Version and the null is logged. HasValidContent only checks whether a
 * product has been supplied.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class FirmwareUpdateInfoViewModel : BaseViewModel, IFirmwareUpdateInfoViewModel
{
    private ProductInformation _ProductInformation;
    private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly ICyveZoLogger _Logger;

    /// <summary>
    /// The whole type is passed to AddStrings during Initialize.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        public const string SerialNo = "8285";
        public const string FirmwareVersion = "8229";
        public const string NewFirmwareVersionAvailable = "10205";
    }

    public EarSide Side { get; set; }

    public bool HasValidContent => CalculateHasValidContent();

    public ObjectName FormFactorName { get; private set; }

    public string SerialNumber { get; private set; }

    public string FirmwareVersion { get; private set; }

    public string NewFirmwareVersion { get; private set; }

    public bool IsUpdateAvailableForSide { get; private set; }


    public FirmwareUpdateInfoViewModel(IStringServiceManager stringServiceManager,
        IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
        IFittingAPISessionPropertiesHandler sessionHandler,
        ICyveZoLogger logger)
        : base(stringServiceManager)
    {
        ArgumentValidator.VerifyParamsNonNull(firmwareUpdateHandler, logger);
        _FirmwareUpdateHandler = firmwareUpdateHandler;
        _SessionHandler = sessionHandler;
        _Logger = logger;
    }

    /// <summary>
    /// The IsInitialized guard makes repeated calls add the strings only once.
    /// </summary>
    public override void Initialize()
    {
        if (!IsInitialized)
        {
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));
            IsInitialized = true;
        }
    }

    /// <summary>
    /// Without product information, only the base call runs and every display property keeps its
    /// previous value; every lookup uses the current Side.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        if (_ProductInformation != null)
        {
            FormFactorName = _ProductInformation.Product?.FormFactorName;
            SerialNumber = _ProductInformation.DeviceInformation?.SerialNumber;
            // A missing version comes back from the helper as new Version(), which prints as
            // "0.0", so the text is never null.
            FirmwareVersion = GetDeviceFirmwareVersion(Side)
                .ToString();
            NewFirmwareVersion = (await GetJALLERIXDeviceFirmwareVersion(Side))
                ?.ToString()
              ?? string.Empty;
            IsUpdateAvailableForSide = await _FirmwareUpdateHandler.IsDeviceUpdateAvailable(Side);
        }
    }

    /// <summary>
    /// Replacing the information is allowed, but the derived properties refresh only on the next
    /// InitializeAsync.
    /// </summary>
    public void SetProductInformation(ProductInformation productInformation)
    {
        ArgumentValidator.VerifyNonNull(productInformation);
        _ProductInformation = productInformation;
    }

    /// <summary>
    /// This is false until product information with a non-null Product is set; device information
    /// is not checked.
    /// </summary>
    private bool CalculateHasValidContent()
    {
        var hasValidContent = false;
        if (_ProductInformation != null)
        {
            hasValidContent = _ProductInformation.Product != null;
        }
        return hasValidContent;
    }
    
    /// <summary>
    /// Falls back to an empty Version (0.0) and logs a line, so callers can call ToString without a
    /// null check.
    /// </summary>
    private Version GetDeviceFirmwareVersion(EarSide side)
    {
        var version = _SessionHandler.GetDeviceFirmwareVersion(side);
        if (version == null)
        {
            version = new Version();
            _Logger.Log($"Version for connected/simulated {Side} device is null");
        }

        return version;
    }

    /// <summary>
    /// Same fallback as GetDeviceFirmwareVersion, applied to the version offered by the firmware
    /// update handler.
    /// </summary>
    private async Task<Version> GetJALLERIXDeviceFirmwareVersion(EarSide side)
    {
        var version = await _FirmwareUpdateHandler.GetJALLERIXDeviceFirmwareVersion(side);
        if (version == null)
        {
            version = new Version();
            _Logger.Log($"Latest version for {Side} device is null");
        }
        
        return version;
    }
}
