/*
 * Turns bound values into display text for WPF bindings and turns them back. Null becomes the
 * translated not-applicable text, a FeatureValue becomes its name, and true or false becomes
 * translated on or off text. Any other value passes through unchanged. ConvertBack maps an
 * ObjectName to the matching feature value by searching the session's active products, left ear
 * first.
 */
using System;
using System.Linq;
using System.Windows.Data;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;

namespace Talrelio.Resources
{
    public class FeatureValueToObjectName : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) {
                return Globals.TranslateString(StringConst.NotApplicable);
            }

            var featureValue = value as FeatureValue;
            if (featureValue != null)
                return featureValue.FeatureValueName;

            // Equals(true) matches only a boxed bool, so values of other types fall through
            // unchanged.
            if (value.Equals(true))
            {
                return Globals.TranslateString(StringConst.On);
            }
            if (value.Equals(false))
            {
                return Globals.TranslateString(StringConst.Off);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var objectName = value as ObjectName;
            if (objectName != null)
            {
                var featureValue = FindValue(objectName, EarSide.LEFT_EAR);
                // The right ear is searched only when the left ear has no active product or no
                // match.
                featureValue = featureValue ?? FindValue (objectName, EarSide.RIGHT_EAR);
                return featureValue;
            }

            return value;
        }

        private IFeatureValue FindValue(ObjectName name, EarSide side)
        {
            var currentProduct = Session.Instance.GetActiveProduct(side);
            if (currentProduct != null)
            {
                foreach (Feature feature in currentProduct.AllFeatures.Values)
                {
                    if (feature.Values != null)
                    {
                        // Casting both sides to object makes == a reference comparison, so only
                        // the very same ObjectName instance matches, not an equal one.
                        var val = feature.Values.Values.FirstOrDefault (f => (object)f.FeatureValueName == (object)name);
                        if (val != null)
                        {
                            return val;
                        }
                    }
                }
            }

            return null;
        }
        #endregion
    }
}
