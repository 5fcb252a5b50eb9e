/*
 * Holds UI settings for the measurement screens, grouped into insertion gain, gain adjustment and
 * curve visibility. The constructor applies every default through ResetAllValues.
 */
using Privevex.IMC2.DataDefinitions;
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.AutoREM2.Models;

public class CachedUIValues
{
    #region Properties

    public bool IsOpenFitting { get; set; }
    public TargetTypes TargetType { get; set; }
    public TSignalType MeasuredSignalType { get; set; }
    public int MeasuredProgramIndex { get; set; }
    public bool IsSoftCurveVisible { get; set; }
    public bool IsMediumCurveVisible { get; set; }
    public bool IsLoudCurveVisible { get; set; }
    public AdjustGainViews AdjustGainView { get; set; }
    public ProgramTypes? ProgramType { get; set; }
    public EarSide AppliedSides { get; set; }
    public bool IsSaved { get; set; }

    #endregion

    public CachedUIValues() { ResetAllValues(); }

    public void ResetAllValues()
    {
        ResetInsertionGainValues();
        ResetAdjustGainValues();
        ResetCurveValues();
    }

    /// <summary>
    /// IsOpenFitting is set to a literal false, which has the same value as
    /// IS_OPEN_FITTING_DEFAULT.
    /// </summary>
    public void ResetInsertionGainValues()
    {
        IsOpenFitting = false;
        MeasuredSignalType = AutoREMDefaults.MEASURED_SIGNAL_TYPE_DEFAULT;
        MeasuredProgramIndex = AutoREMDefaults.MEASURED_PROGRAM_INDEX_DEFAULT;
        TargetType = AutoREMDefaults.TARGET_TYPE_DEFAULT;
    }

    public void ResetAdjustGainValues()
    {
        AdjustGainView = AutoREMDefaults.ADJUST_GAIN_VIEW_DEFAULT;
        ProgramType = AutoREMDefaults.PROGRAM_TYPE_DEFAULT;
        // No ear side counts as applied until one is set.
        AppliedSides = EarSide.None;
        IsSaved = false;
    }

    /// <summary>
    /// Soft or Loud only turns that one curve visible and leaves the other two as they are. Medium,
    /// None and any other level fall through to the default branch and restore all three flags; for
    /// example, passing Medium after Soft was hidden shows Soft again.
    /// </summary>
    public void ResetCurveValues(InputLevel inputlevel = InputLevel.None)
    {
        switch (inputlevel)
        {
            case InputLevel.Soft:
                IsSoftCurveVisible = true;
                break;
            case InputLevel.Loud:
                IsLoudCurveVisible = true;
                break;
            default:
                IsSoftCurveVisible = AutoREMDefaults.IS_SOFT_CURVE_VISIBLE_DEFAULT;
                IsMediumCurveVisible = AutoREMDefaults.IS_MEDIUM_CURVE_VISIBLE_DEFAULT;
                IsLoudCurveVisible = AutoREMDefaults.IS_LOUD_CURVE_VISIBLE_DEFAULT;
                break;
        }
    }
}
