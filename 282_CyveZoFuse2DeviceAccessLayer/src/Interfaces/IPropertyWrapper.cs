/*
 * Defines a wrapper around one instrument property with change and enable events, plain and curve
 * reads, and set overloads.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{

    public interface IPropertyWrapper
    {
        event InstrumentPropertyChanged InstrumentPropertyEvent;
        event InstrumentPropertyChanged InstrumentPropertyEnable;
        bool IsEnabled();

        bool Set(object newValue);

        object Get();

        DomainCurve GetCurveValue();

        string GetFullNameFromAllowedValues(string featureId, string featureValuePartial);

        void ClearEventBinding();

        /// <summary>
        /// This overload adds an EarSide; both setters report their result as a bool.
        /// </summary>
        bool Set(EarSide side, object newValue);
    }
}
