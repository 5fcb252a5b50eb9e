/*
 * Holds string keys for the Satisfy feature and a settable pairing of a Satisfy curve type with an
 * object name.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Satisfy.Models
{
    public class SatisfyConstants
    {
        public static readonly string SATISFY_ID = "Satisfy";
        public static readonly string SATISFY_SETTINGS_VIEW = "SatisfySettingsView";
    }

    public class SatisfyDeactivationContext
    {
        public System.Tuple<SatisfyCurves, ObjectName> Context { get; set; }
    }
}
