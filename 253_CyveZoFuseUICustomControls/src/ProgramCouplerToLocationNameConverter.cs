/*
 * Builds a display name for a program coupler from localized format strings, with the coupler's
 * Order inserted into the string. Virtual and real programs each use their own string key.
 * Accessory programs pick a key from the AutoProgramType of the left slot, or of the right slot
 * when the left one has none. Any other type yields an empty string. The static
 * ConvertForReference can also strip a trailing suffix, while the binding Convert passes no
 * suffix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class ProgramCouplerToLocationNameConverter : IMultiValueConverter
    {
        /// <summary>
        /// These constants are keys passed to the string service's GetString, and the returned text
        /// serves as the format string.
        /// </summary>
        private const string ProgramPrefix = "4985";
        private const string VirtualPrefix = "4986";
        private const string SASPrefix = "5307";
        private const string BTPPrefix = "5308";
        private const string DAIPrefix = "5309";
        private const string AutoPhonePrefix = "5429";

        public static object ConvertForReference(ProgramCoupler coupler, string removeTrail)
        {
            string retVal = string.Empty;
            try
            {
                if (coupler == null)
                {
                    // The early return also skips the suffix handling, so a null coupler always
                    // gives an empty string.
                    return retVal;
                }
                switch (coupler.ProgramType)
                {
                    case ProgramType.Virtual:
                        retVal = string.Format(ConfigMan.Instance.StrServiceManager.GetString(VirtualPrefix).StringValue, coupler.Order);
                        break;
                    case ProgramType.Real:
                        retVal = string.Format(ConfigMan.Instance.StrServiceManager.GetString(ProgramPrefix).StringValue, coupler.Order);
                        break;
                    case ProgramType.Accessory:
                        ProgramSlot slot = null;
                        // The left slot takes precedence; a right slot is only used when the left
                        // is missing or has an empty AutoProgramType.
                        if (coupler.LeftSlot != null && !string.IsNullOrEmpty(coupler.LeftSlot.AutoProgramType))
                        {
                            slot = coupler.LeftSlot;
                        }
                        else if (coupler.RightSlot != null && !string.IsNullOrEmpty(coupler.RightSlot.AutoProgramType))
                        {
                            slot = coupler.RightSlot;
                        }
                        if (slot != null)
                        {
                            switch (slot.AutoProgramType)
                            {
                                case "BTP":
                                    retVal = string.Format(ConfigMan.Instance.StrServiceManager.GetString(BTPPrefix).StringValue, coupler.Order);
                                    break;
                                case "DAI":
                                    retVal = string.Format(ConfigMan.Instance.StrServiceManager.GetString(DAIPrefix).StringValue, coupler.Order);
                                    break;
                                case "SAS":
                                    retVal = string.Format(ConfigMan.Instance.StrServiceManager.GetString(SASPrefix).StringValue, coupler.Order);
                                    break;
                                case "Magnet":
                                    retVal = string.Format(ConfigMan.Instance.StrServiceManager.GetString(AutoPhonePrefix).StringValue, coupler.Order);
                                    break;
                                // An unrecognised AutoProgramType leaves retVal empty.
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing string or a bad format string, is logged, and the
                // result falls back to empty instead of reaching the caller.
                Logger.LogData(ex.Message, false);
                retVal = string.Empty;
            }
            if (!string.IsNullOrEmpty(removeTrail))
            {
                // Trailing whitespace is only dropped when the trimmed text ends with the suffix.
                // For example, "P1 -  " with suffix "-" becomes "P1 -", and the next step removes
                // the "-" to leave "P1 ".
                string tmp = retVal.TrimEnd();
                if (tmp.EndsWith(removeTrail))
                {
                    retVal = tmp;
                }
            }
            // Only one occurrence of the suffix is removed; "a--" with suffix "-" becomes "a-".
            if (!string.IsNullOrEmpty(removeTrail) && retVal.EndsWith(removeTrail))
            {
                retVal = retVal.Remove(retVal.Length - removeTrail.Length);
            }
            return retVal;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ProgramCoupler coupler = values[0] as ProgramCoupler;
            if (coupler == null)
            {
                return string.Empty;
            }
            // An empty suffix means no trimming or suffix removal takes place.
            return ConvertForReference(coupler, string.Empty);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
