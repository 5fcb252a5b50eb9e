/*
 * Renders one detected device and lets the user assign it to an ear through the cascaded
 * DetectionContext. It decides per side whether selection is allowed, whether the side is
 * disabled, which binaural message applies and which icon to show. It also subscribes to the
 * device's error events so it re-renders when they fire.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.Discovery.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace DRANOZA.Web.Discovery.Components;

public partial class SingleDeviceItem : BaseWebComponent
{
    [Parameter]
    public DeviceEntity DeviceEntity { get; set; }

    [CascadingParameter]
    public DetectionContext DetectionContext { get; set; }

    [Inject]
    public IStringLocalizer<DRANOZA.Web.Localization.Resources.FittingLanguage> Lang { get; set; }

    /// <summary>
    /// The item stops listening for error changes before handing the device to the context, so it
    /// no longer re-renders for that device.
    /// </summary>
    private void Select(EarSide side)
    {
        if (DeviceEntity != null && DetectionContext != null)
        {
            DeviceEntity.ErrorStateChanged -= OnErrorStateChanged;

            DetectionContext.SelectDevice(side, DeviceEntity);
        }
    }

    /// <summary>
    /// Devices without detectable receiver support, or in DFU mode, may go to either side.
    /// Otherwise only the device's own side is allowed, and only when a receiver is attached or a
    /// settings transfer is required. For example, a left device with no receiver gives false for
    /// both sides.
    /// </summary>
    private bool CanSelectSide(EarSide side)
    {
        if (this.DeviceEntity == null || this.DetectionContext == null)
        {
            return false;
        }

        if (!this.DeviceEntity.HearingDevice.SupportsDetectableReceiver() || IsInDfuMode())
        {
            return true;
        }

        bool canSelect = false;

        if (side == this.DeviceEntity.HearingDevice.Side)
        {
            if (this.DeviceEntity.HearingDevice.HasDetectableReceiverAttached() || this.DeviceEntity.HearingDevice.IsSettingsTransferRequired)
            {
                canSelect = true;
            }
        }

        return canSelect;

        bool IsInDfuMode()
        {
            return DeviceEntity.HearingDevice.DeviceState == DRANOZA.Fitting.Core.Interfaces.Models.DeviceState.InDFUMode;
        }

    }

    private ProductImageInfo GetImageInfo()
    {
        if (DeviceEntity == null)
        {
            return null;
        }

        // Receiver-related errors map to a warning icon; every other error, or no error at all,
        // shows no icon.
        IconState icon = IconState.None;

        if (DeviceEntity.Error != null)
        {
            icon = DeviceEntity.Error.ErrorType switch
            {
                DRANOZA.Web.Discovery.Models.ErrorType.ReceiverNotDetected or
                DRANOZA.Web.Discovery.Models.ErrorType.WrongSideReceiver or
                DRANOZA.Web.Discovery.Models.ErrorType.ReceiverChanged or
                DRANOZA.Web.Discovery.Models.ErrorType.IncompatibleReceiver => IconState.Warning,
                _ => IconState.None,
            };
        }

        return new ProductImageInfo(DeviceEntity?.HearingDevice?.Product, DeviceEntity?.HearingDevice?.Side ?? default, iconState: icon);
    }

    /// <summary>
    /// A side is disabled when a connected device already occupies it. It is also disabled when the
    /// product on the opposite side is not binaurally compatible with this device's product.
    /// </summary>
    private bool SideDisabled(EarSide side)
    {
        if (DetectionContext?.GetDevice(side)?.IsConnected() == true)
        {
            return true;
        }

        var oppositeSideProduct = this.DetectionContext?.GetProduct(side.ReturnOppositeSide());

        return oppositeSideProduct != null && !oppositeSideProduct.IsBinaurallyCompatibleWith(this.DeviceEntity.Product);
    }

    private string GetBinauralIncompatibilityMessage(EarSide side)
    {
        var product = this.DetectionContext?.GetProduct(side.ReturnOppositeSide());

        if (product == null)
        {
            // This key is the fallback message when the opposite side has no product.
            return "9355";
        }

        return product.GetBinauralCompatibilityWith(DeviceEntity.Product).MessageStringId;

    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        if (DeviceEntity != null)
        {
            // Removing the handler before adding it keeps a single subscription when parameters
            // are set again.
            DeviceEntity.ErrorStateChanged -= OnErrorStateChanged;
            DeviceEntity.ErrorStateChanged += OnErrorStateChanged;
        }
    }

    private void OnErrorStateChanged()
    {
        // InvokeAsync moves the re-render onto the component's dispatcher, whichever thread raised
        // the event.
        _ = InvokeAsync(() => StateHasChanged());
    }
}
