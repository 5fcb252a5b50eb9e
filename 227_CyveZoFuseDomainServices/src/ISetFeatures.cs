using CyveZo.Fuse.Common;
using System;
using System.Linq;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Exposes the API methods which allows some programming entity write access to a collection of IFeature objects (user programs)
    /// </summary>
    public interface ISetFeatures : IFeatureDirty, IDisposable
    {
        /// <summary>
        /// Analyzes a feature value records which is enabled/editable of the current instrument program, and saves its value to an in-memory result
        /// Then returns a boolean result of the operation
        /// NOTE: value must actually be the ID of the feature value
        /// e.g., 'PIN_buzzingLevel_LowWhenPowerOn_PowerOnDelayLongDuration1ToLow_ID' when value = '1'
        /// </summary>
        /// <param name="featureId">the feature value's domain `Id`, taken from `DomainName`</param>
        /// <param name="featureValueId">the value (as an ID) of the feature, entry for one the feature domain</param>
        /// <param name="side">which ear device (enum EarSide)</param>
        /// <param name="programIndex">optional; appropriate "if null" responses occur in the internal functions when this value is out-of-range (e.g., index A.K.A. user program #); default is GetCurrentProgramNumber</param>
        /// <returns>true on success</returns>
        bool SetFeatureToOneOfItsValues(string featureId, EarSide side, string featureValueId, int? programIndex = null);
        /// <summary>
        /// Analyzes a feature record which is enabled/editable of the current program, and saves its value to an in-memory result
        /// </summary>
        /// <typeparam name="T">the type of the feature's value, whether it is primitive or a complex reference-type object</typeparam>
        /// <param name="featureId">the feature value's domain `Id`, taken from `DomainName`</param>
        /// <param name="value">the value of the feature whether it was one of the feautre's values or not</param>
        /// <param name="side">which ear device (enum EarSide)</param>
        /// <param name="programIndex">optional; appropriate "if null" responses occur in the internal functions when this value is out-of-range (e.g., index A.K.A. user program #); default is GetCurrentProgramNumber</param>
        void SetFeatureValue<T>(string featureId, EarSide side, T value, int? programIndex = null);
        /// <summary>
        /// Toggles the IFeature.Visibility state of a (feature record enabled/editable) feature on a given side
        /// </summary>
        /// <param name="featureId">the feature value's domain `Id`, taken from `DomainName`</param>
        /// <param name="side">which ear device (enum EarSide)</param>
        /// <param name="programIndex">optional; appropriate "if null" responses occur in the internal functions when this value is out-of-range (e.g., index A.K.A. user program #); default is GetCurrentProgramNumber</param>
        /// <param name="isVisible">set the IFeature.IsVisible state to either visible (true) or invisible (false)</param>
        void SetFeatureIsVisible(string featureId, EarSide side, bool isVisible, int? programIndex = null);
        /// <summary>
        /// Toggles the element state of a (feature record enabled/editable) feature on a given side
        /// </summary>
        /// <param name="featureId">the feature value's domain `Id`, taken from `DomainName`</param>
        /// <param name="side">which ear device (enum EarSide)</param>
        /// <param name="programIndex">optional; appropriate "if null" responses occur in the internal functions when this value is out-of-range (e.g., index A.K.A. user program #); default is GetCurrentProgramNumber</param>
        /// <param name="isEnabled">set the IFeature.IsHidden state to either visible (false) or invisible (true)</param>
        void SetFeatureIsEnabled(string featureId, EarSide side, bool isEnabled, int? programIndex = null);
    }
}
