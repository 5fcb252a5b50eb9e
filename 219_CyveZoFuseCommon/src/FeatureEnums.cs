/*
 * Declares how a feature change is applied and the data type of a feature value.
 */
using System;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Relative, Absolute and Extreme are aliases for 1, 2 and 3, and no member is 0.
    /// </summary>
    public enum FeatureChangeType : int { FEATURE_CHANGE_RELATIVE = 1, FEATURE_CHANGE_ABSOLUTE = 2, FEATURE_CHANGE_EXTREME = 3, Relative = FEATURE_CHANGE_RELATIVE, Absolute = FEATURE_CHANGE_ABSOLUTE, Extreme = FEATURE_CHANGE_EXTREME }

    // Feature specific types off data
    //
    public enum FeatureDataType
    {
        Short,
        Single,
        BOOLEAN,
        ENUM,
        Int16,
        Int32,
        Int64,
        String,
        MELODY,
        StringId,
        Range,
        HIVC
    }
}
