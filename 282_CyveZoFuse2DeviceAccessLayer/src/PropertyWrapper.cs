using System;
using System.Globalization;
using System.Linq;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// One property of a program of one ear; raises InstrumentPropertyEvent when its value changes.
    /// </summary>
    internal class PropertyWrapper : IPropertyWrapper
    {
        private readonly HearingInstrumentProperty _Property;
        private readonly EarSide _Side;

        internal PropertyWrapper(HearingInstrumentProperty property, EarSide side)
        {
            _Property = property;
            _Side = side;
            _Property.HiPropertyChanged += OnHiPropertyChanged;
        }

        public event InstrumentPropertyChanged InstrumentPropertyEvent;

        public event InstrumentPropertyChanged InstrumentPropertyEnable;

        /// <summary>
        /// A property is enabled while it may take a value: any value of its type, or one of its
        /// allowed values.
        /// </summary>
        public bool IsEnabled()
        {
            return _Property.AllowedValues == null || _Property.AllowedValues.Length > 0;
        }

        /// <summary>
        /// Converts the value to the type the property holds; returns false, leaving the property
        /// as it was, for null or a value that does not convert.
        /// </summary>
        public bool Set(object newValue)
        {
            if (newValue == null)
            {
                return false;
            }

            try
            {
                object current = _Property.Value;
                _Property.Value = current == null || current.GetType() == newValue.GetType()
                    ? newValue
                    : Convert.ChangeType(newValue, current.GetType(), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log($"Unable to set property '{_Property.Name}' to '{newValue}': {ex.Message}",
                    XPlatform.Logging.Interfaces.Category.Exception);
                return false;
            }
        }

        /// <summary>
        /// Sets the value when the side names this property's ear.
        /// </summary>
        public bool Set(EarSide side, object newValue)
        {
            return side.ContainsSide(_Side) && Set(newValue);
        }

        public object Get()
        {
            return _Property.Value;
        }

        /// <summary>
        /// The curve the property holds, one point a frequency; null when it holds no curve.
        /// </summary>
        public DomainCurve GetCurveValue()
        {
            if (!(_Property.Value is Ratatosk.Numeric.Curve curve))
            {
                return null;
            }

            DomainCurve domainCurve = new DomainCurve();
            foreach (double frequency in curve.Frequencies)
            {
                domainCurve.CurvePoints.Add(new DomainPoint((short)frequency, curve[frequency]));
            }
            return domainCurve;
        }

        /// <summary>
        /// The allowed value of CorfigConfiguration or VentConfiguration that holds the partial
        /// name (case aside); empty for other features or a disabled property.
        /// </summary>
        public string GetFullNameFromAllowedValues(string featureId, string featureValuePartial)
        {
            string fullName = string.Empty;
            if ((featureId == "CorfigConfiguration" || featureId == "VentConfiguration") &&
                IsEnabled() && _Property.AllowedValues?.Length > 0)
            {
                fullName = _Property.AllowedValues.FirstOrDefault(v => v.ToUpper().Contains(featureValuePartial.ToUpper()));
            }
            return fullName;
        }

        public void ClearEventBinding()
        {
            _Property.HiPropertyChanged -= OnHiPropertyChanged;
        }

        private void OnHiPropertyChanged(object sender, HearingInstrumentPropertyChangedEventArgs e)
        {
            InstrumentPropertyEvent?.Invoke(e.Property.Name, e.Property.Value);
        }
    }
}
