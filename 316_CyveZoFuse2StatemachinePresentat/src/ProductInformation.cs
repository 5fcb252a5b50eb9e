using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    /// <summary>
    /// Contains the product information to be used in the AV
    /// </summary>
    public class ProductInformation
    {
        public Product Product { get; set; }
        public IDeviceInformation DeviceInformation { get; set; }
        public IDeviceCalibration DeviceCalibration { get; set; }
        public EarSide Side { get; set; }
        public PhysicalProperties PhysicalProperties { get; set; }

        /// <summary>
        /// Information that has to do with gain adjustments
        /// </summary>
        public GainAdjustmentProperties GainAdjustmentProperties { get; set; }
    }
}
