/*
 * Pairs an optional transducer value with a string identifier and a display name object.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPreferenceTransducer
    {
        Transducer? Transducer { get; set; }
        string StringID { get; set; }
        ObjectName Name { get; set; }
    }
}
