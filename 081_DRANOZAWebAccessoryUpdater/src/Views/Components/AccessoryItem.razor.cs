/*
 * Renders one accessory from its AccessoryEntity and lets the user pick it for updating. The
 * display properties read straight through to the entity's AccessoryDevice. Assign hands the
 * entity to the cascaded UpdaterContext through SelectDevice.
 */
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.AccessoryUpdater.Views.Components
{
    public partial class AccessoryItem : BaseWebComponent
    {
        [CascadingParameter]
        public UpdaterContext UpdateContext { get; set; }
        [Parameter]
        public AccessoryEntity AccessoryEntity { get; set; }
        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }

        private string Icon => AccessoryEntity.Icon;
        private string SerialNumber => AccessoryEntity.AccessoryDevice.SerialNumber;
        /// <summary>
        /// Unlike SerialNumber, these two tolerate a null device or version and then yield null.
        /// </summary>
        private string? CurrentVersion => AccessoryEntity.AccessoryDevice?.CurrentVersion?.ToString();
        private string? LatestVersion => AccessoryEntity.AccessoryDevice?.LatestVersion?.ToString();
        /// <summary>
        /// Assigning is blocked when there is no update or the battery is low. For example, an
        /// available update with IsBatteryLow true still gives disabled.
        /// </summary>
        private bool AssignDisabled => !IsUpdateAvailable || IsBatteryLow;

        private bool IsUpdateAvailable => AccessoryEntity.AccessoryDevice.IsUpdateAvailable;
        /// <summary>
        /// A null battery reading counts as not low.
        /// </summary>
        private bool IsBatteryLow => AccessoryEntity.AccessoryDevice.IsBatteryLow ?? false;
        private FuseAccessoryType AccessoryType => AccessoryEntity.AccessoryDevice.AccessoryType;
        private string AccessoryName => GetBLEAccessoryName(AccessoryType);

        /// <summary>
        /// Maps the two handled accessory types to localized names. Any other type yields an empty
        /// string.
        /// </summary>
        private string GetBLEAccessoryName(FuseAccessoryType accessoryType)
        {
            string accessoryName = string.Empty;
            switch (accessoryType)
            {
                case FuseAccessoryType.Apollo_MultiMic:
                    {
                        accessoryName = Lang["10934"];
                        break;
                    }
                case FuseAccessoryType.Apollo_TVStreamer:
                    {
                        accessoryName = Lang["10933"];
                        break;
                    }
            }

            return accessoryName;
        }

        private void Assign()
        {
            UpdateContext.SelectDevice(AccessoryEntity);
        }
    }
}
