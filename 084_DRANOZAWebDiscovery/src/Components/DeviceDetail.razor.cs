/*
 * Code-behind for a device detail view. It reads the bound DeviceEntity to decide whether an error
 * is shown, and whether a side dot appears and on which side.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Web.Discovery.Models;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.Discovery.Components
{
    public partial class DeviceDetail
    {
        /// <summary>
        /// Error types that stay hidden even when they carry title or message text.
        /// </summary>
        private List<ErrorType> _ExcludedErrorTypes = [
            ErrorType.Charging,
            ErrorType.BootRequired,
            ErrorType.UnpairingRequired
        ];
                
        [Parameter]
        public DeviceEntity DeviceEntity { get; set; } = null!;

        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;


        private bool ShowError()
        {
            // A null Error gives false, because both ids read null. The fallback type is only used
            // in that case, where the result is already false.
            return (DeviceEntity.Error?.TitleId != null || DeviceEntity.Error?.MessageId != null) && !_ExcludedErrorTypes.Contains(DeviceEntity.Error?.ErrorType ?? ErrorType.UnsupportedDFUVersion);
        }

        private bool ShowSideDot()
        {
            return DeviceEntity.HearingDevice.IsFittedDevice() || DeviceEntity.Product.IsCustom();
        }

        private EarSide DotSide()
        {
            // Custom products take the device's own Side, while others take FittedSide.
            return DeviceEntity.Product.IsCustom() ? DeviceEntity.Side : DeviceEntity.FittedSide;
        }
    }
}
