using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// API for controlling physical properties (vent, dome and Tube size)
    /// </summary>
    public interface IFittingAPIPhysicalPropertiesHandler
    {
        /// <summary>
        /// Recommend a vent size, a dome and a tube size
        /// Set the recommendation in the active product
        /// Updates target if required
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="product">The product.</param>
        /// <param name="deviceConfig">The device configuration.</param>
        /// <param name="typeofVent">The type of vent.</param>
        List<Feature> GetPhysicalPropertyFeatures(EarSide side, IProduct product, DeviceConfiguration deviceConfig, VentTypes typeofVent = VentTypes.None);

        /// <summary>
        /// Updates the attributes of the given vent value in place and returns nothing, so callers
        /// read the changes from the same object.
        /// </summary>
        void UpdateVentFeatureValueAttributes(IVentFeatureValue ventFeatureValue);

        /// <summary>
        /// Gets the vent properties.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="product">The product.</param>
        List<ExtendedProperty> GetExtendedPhysicalProperties(EarSide side, IProduct product);

        /// <summary>
        /// Sets the vent feature value.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="featureValue">The feature value.</param>
        /// <param name="updateGains">if set to <c>false</c> to block recalc if false (optional used in NuCore number of adaptive bands).</param>
        Task SetVentFeatureValue(EarSide side, VentFeatureValue featureValue, bool updateGains = true);

        /// <summary>
        /// Gets the current vent feature value.
        /// </summary>
        /// <param name="side">The side.</param>
        VentFeatureValue GetCurrentVentFeatureValue(EarSide side);

        /// <summary>
        /// Sets the current tube size.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="tubesize">The tube size.</param>
        void SetCurrentTubeSize(EarSide side, TubeFeatureValue tubesize);

        /// <summary>
        /// Gets the current tube size.
        /// </summary>
        /// <param name="side">The side.</param>
        TubeFeatureValue GetCurrentTubeSize(EarSide side);

        /// <summary>
        /// Gets the current dome size.
        /// </summary>
        /// <param name="side">The side.</param>
        FeatureValue GetCurrentDomeSize(EarSide side);

        /// <summary>
        /// Sets the current dome size.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="domesize">The domesize.</param>
        void SetCurrentDomeSize(EarSide side, FeatureValue domesize);

        /// <summary>
        /// Gets the current bands quantity.
        /// </summary>
        /// <param name="side">The side.</param>
        string GetCurrentBandsQuantity(EarSide side);

        /// <summary>
        /// Sets the current bands quantity.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="bandsQuantity">The bands quantity.</param>
        void SetCurrentBandsQuantity(EarSide side, PropertyValue bandsQuantity);

        /// <summary>
        /// Gets the current maximum gain match, for fwas false => maxgain else done fitting
        /// </summary>
        /// <param name="side">The side.</param>
        string GetCurrentMaxGain(EarSide side);

        /// <summary>
        /// Sets the current maximum gain
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="maxGain">The true/false</param>
        Task SetCurrentMaxGain(EarSide side, PropertyValue maxGain);

        /// <summary>
        /// Gets the current maximum output.
        /// </summary>
        /// <param name="side">The side.</param>
        string GetCurrentMaxOutput(EarSide side);

        /// <summary>
        /// Sets the current maximum output.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="maxOutput">The value.</param>
        void SetCurrentMaxOutput(EarSide side, PropertyValue maxOutput);

        /// <summary>
        /// Gets the recommended vent dome identifier.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="product">The product.</param>
        /// <param name="ventFeature">The vent feature.</param>
        /// <param name="deviceConfiguration">The device configuration.</param>
        /// <param name="useInsituAudiogram">If true the in-situ audiogram will be used for vent size calculation.</param>
        /// <returns>Returns the id of the dome</returns>
        string GetRecommendedVentDomeId(EarSide side, IProduct product, VentFeature ventFeature, DeviceConfiguration deviceConfiguration, bool useInsituAudiogram = false);

        /// <summary>
        /// Indicates whether the last set vent feature value has affected vent accomodation given the product specific range and step size for the vent feature.
        /// </summary>
        /// <param name="side">The side</param>
        /// <returns>'true', if it affected vent accomodation, 'false' otherwise</returns>
        bool DoesAffectsVentAccomodation(EarSide side);
    }
}
