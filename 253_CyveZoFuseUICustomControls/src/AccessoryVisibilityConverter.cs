/*
 * Converts a bound accessory collection into a boolean. The result is true when any valid
 * accessory has the type named by the converter parameter. If none matches, the result is true
 * only when the left or the right active product reports a wireless product store. The conversion
 * runs one way only: ConvertBack throws.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class AccessoryVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FuseAccessories accessories = value as FuseAccessories;
            // The parameter's text must match a FuseAccessoryType member name exactly; Enum.Parse
            // throws for any other text or a null parameter.
            FuseAccessoryType accessoryType = (FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), parameter.ToString());

            List<FuseAccessory> result = accessories.Cast<FuseAccessory>().Where((a) => { return a.IsValid && a.Type == accessoryType; }).ToList();

            // A match returns at once, so the wireless check below only runs when no valid
            // accessory of the requested type exists.
            bool retVal = result.Count() > 0;
            if (retVal)
            {
                return retVal;
            }

            // enable if wireless - bypass test for accessory types, check whether the active left / right HIs are wireless
            retVal = (Session.Instance.ActiveProductRight != null && Session.Instance.ActiveProductRight.ProductStore.IsWireless)
                        || (Session.Instance.ActiveProductLeft != null && Session.Instance.ActiveProductLeft.ProductStore.IsWireless);

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
