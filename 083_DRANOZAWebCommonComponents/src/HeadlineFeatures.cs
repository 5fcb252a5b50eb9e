using DRANOZA.Markets.Products;
using DRANOZA.Web.Localization;
using CyveZo.XPlatform.Common;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// The headline features a product card shows under the product: dual microphone, wireless,
/// rechargeable and telecoil, each where the product supports it.
/// </summary>
public static class HeadlineFeatures
{
    public static readonly HeadlineFeature[] All =
    [
        new(StringId.DualMicrophone, p => p.IsDualMicrophone()),
        new(StringId.Wireless, p => p.IsWireless()),
        new(StringId.Rechargeable, p => p.IsRechargeable()),
        new(StringId.Telecoil, p => p.HasDeviceOption(DeviceOptions.Telecoil)),
    ];

    /// <summary>
    /// The supported features' names joined with " - ", e.g. "Wireless - Rechargeable".
    /// </summary>
    public static string GetDisplay(Product product, IStringLocalizer lang)
        => string.Join(" - ", All.Where(f => product != null && f.Supported(product)).Select(f => lang[f.Name].Value));
}
