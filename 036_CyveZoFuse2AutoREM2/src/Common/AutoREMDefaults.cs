/*
 * Holds the starting values that CachedUIValues restores when it resets. All three curve
 * visibility flags start as true, and the program type starts as null, meaning no program type is
 * chosen. The target type starts as Normal, which is the aided response entry in the curve
 * collection.
 */
using Privevex.IMC2.DataDefinitions;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.AutoREM2.Common;

public static class AutoREMDefaults
{
    public const bool IS_OPEN_FITTING_DEFAULT = false;
    public const int MEASURED_PROGRAM_INDEX_DEFAULT = 1;
    public const TSignalType MEASURED_SIGNAL_TYPE_DEFAULT = TSignalType.Chirp;
    public const bool IS_SOFT_CURVE_VISIBLE_DEFAULT = true;
    public const bool IS_MEDIUM_CURVE_VISIBLE_DEFAULT = true;
    public const bool IS_LOUD_CURVE_VISIBLE_DEFAULT = true;
    public const AdjustGainViews ADJUST_GAIN_VIEW_DEFAULT = AdjustGainViews.Gain;
    public static readonly ProgramTypes? PROGRAM_TYPE_DEFAULT = null;
    public static readonly TargetTypes TARGET_TYPE_DEFAULT = TargetTypes.Normal;
}
