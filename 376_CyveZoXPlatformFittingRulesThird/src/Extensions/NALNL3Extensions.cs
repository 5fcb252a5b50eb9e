/*
 * Translates the application's fitting enums into their NALNL3 counterparts and turns NALNL3
 * real-ear and coupler results into DomainCurve objects. Each enum converter is a plain switch,
 * and any value it does not list falls to a fixed default instead of throwing. Each curve builder
 * picks the left or right target set and creates one point per result frequency. It then passes
 * the curve through NormalizeToFrequencies with RemoveOtherThanDefaultFrequencies set, so the
 * curve keeps only the caller's target frequencies, in ascending order. GetRealEarMeasuredValues
 * does the same filtering itself against NAL_NL3Frequencies and returns bare intensities.
 */
using AutoMapper;
using NALNL3;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.ThirdParty.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using CompressionSpeed = CyveZo.XPlatform.FittingRules.Interfaces.CompressionSpeed;
using FittingDepth = CyveZo.XPlatform.FittingRules.Interfaces.FittingDepth;
using static CyveZo.XPlatform.FittingRules.ThirdParty.FittingRuleNALConstants;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Extensions;

/// <summary>
/// Holds only static extension methods and no fields, so its methods share no state and may be
/// called in any order.
/// </summary>
internal static class NALNL3Extensions
{
    #region NL2

    /// <summary>
    /// Only AdultChild.Child yields Children; every other value yields Adult.
    /// </summary>
    internal static NALNL3.AgeGroup ToAgeGroup(this AdultChild clientType)
    {
        switch (clientType)
        {
            case AdultChild.Child:
                return NALNL3.AgeGroup.Children;
            default:
                return NALNL3.AgeGroup.Adult;
        }
    }

    /// <summary>
    /// Male, Female and Unspecified map one to one; any other value falls back to Male, the same
    /// value the variable starts with.
    /// </summary>
    internal static NALNL3.Gender ToGender(this NAL_Gender nalGender)
    {
        var toReturn = NALNL3.Gender.Male;

        switch (nalGender)
        {
            case NAL_Gender.Male:
                toReturn = NALNL3.Gender.Male;
                break;
            case NAL_Gender.Female:
                toReturn = NALNL3.Gender.Female;
                break;
            case NAL_Gender.Unspecified:
                toReturn = NALNL3.Gender.Unspecified;
                break;
            default:
                toReturn = NALNL3.Gender.Male;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// First_Time and FirstTimeUser both give New; ExperienceLinear, Returning and any other value
    /// give Experienced.
    /// </summary>
    internal static NALNL3.Experience ToExperience(this ExperienceLevels experienceLevel)
    {
        var toReturn = NALNL3.Experience.Experienced;

        switch (experienceLevel)
        {
            case ExperienceLevels.First_Time:
                toReturn = NALNL3.Experience.New;
                break;
            case ExperienceLevels.FirstTimeUser:
                toReturn = NALNL3.Experience.New;
                break;
            case ExperienceLevels.ExperienceLinear:
                toReturn = NALNL3.Experience.Experienced;
                break;
            case ExperienceLevels.Returning:
                toReturn = NALNL3.Experience.Experienced;
                break;
            default:
                toReturn = NALNL3.Experience.Experienced;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// Only NAL_Language.English stays English; every other language becomes OtherThanEnglish.
    /// </summary>
    internal static NALNL3.Language ToLanguage(this NAL_Language nalLanguage)
    {
        switch (nalLanguage)
        {
            case NAL_Language.English:
                return NALNL3.Language.English;
            default:
                return NALNL3.Language.OtherThanEnglish;
        }
    }

    /// <summary>
    /// Slow, Fast and Custom map by name; an unlisted value becomes Custom.
    /// </summary>
    internal static NALNL3.CompressionSpeed ToCompressionSpeed(this CompressionSpeed nl2CompressionSpeed)
    {
        var toReturn = NALNL3.CompressionSpeed.Custom;

        switch (nl2CompressionSpeed)
        {
            case CompressionSpeed.Slow:
                toReturn = NALNL3.CompressionSpeed.Slow;
                break;
            case CompressionSpeed.Fast:
                toReturn = NALNL3.CompressionSpeed.Fast;
                break;
            case CompressionSpeed.Custom:
                toReturn = NALNL3.CompressionSpeed.Custom;
                break;
            default:
                toReturn = NALNL3.CompressionSpeed.Custom;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// Tone has no counterpart of its own and is sent as Speech, as is any unlisted value; only
    /// Noise gives Noise.
    /// </summary>
    internal static NALNL3.InputSignalType ToInputSignalType(this StimulusTypes stimulusType)
    {
        var toReturn = NALNL3.InputSignalType.Noise;

        switch (stimulusType)
        {
            case StimulusTypes.Noise:
                toReturn = NALNL3.InputSignalType.Noise;
                break;
            case StimulusTypes.Speech:
                toReturn = NALNL3.InputSignalType.Speech;
                break;
            case StimulusTypes.Tone:
                toReturn = NALNL3.InputSignalType.Speech;
                break;
            default:
                toReturn = NALNL3.InputSignalType.Speech;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// Normal, PlusTen and Unlimited map by name; an unlisted value becomes Normal.
    /// </summary>
    internal static NALNL3.Limiting ToLimiting(this Limits limit)
    {
        var toReturn = NALNL3.Limiting.Normal;

        switch (limit)
        {
            case Limits.Normal:
                toReturn = NALNL3.Limiting.Normal;
                break;
            case Limits.PlusTen:
                toReturn = NALNL3.Limiting.PlusTen;
                break;
            case Limits.Unlimited:
                toReturn = NALNL3.Limiting.Unlimited;
                break;
            default:
                toReturn = NALNL3.Limiting.Normal;
                break;
        }

        return toReturn;
    }
    #endregion

    #region NL1

    /// <summary>
    /// Any value other than Standard gives Raised.
    /// </summary>
    internal static NALNL3.MicPosition ToMicPosition(this MicPositions micPositions)
    {
        switch (micPositions)
        {
            case MicPositions.Standard:
                return NALNL3.MicPosition.Standard;
            default:
                return NALNL3.MicPosition.Raised;
        }
    }

    /// <summary>
    /// Any orientation other than Standard gives Half.
    /// </summary>
    internal static NALNL3.MicDirection ToMicDirection(this Orientations orientation)
    {
        switch (orientation)
        {
            case Orientations.Standard:
                return NALNL3.MicDirection.Standard;
            default:
                return NALNL3.MicDirection.Half;
        }
    }

    /// <summary>
    /// Custom, Standard, Double and Thin map by name; an unlisted value becomes Custom.
    /// </summary>
    internal static NALNL3.Tubing ToTubing(this Tubings tubingType)
    {
        var toReturn = NALNL3.Tubing.Custom;

        switch (tubingType)
        {
            case Tubings.Custom:
                toReturn = NALNL3.Tubing.Custom;
                break;
            case Tubings.Standard:
                toReturn = NALNL3.Tubing.Standard;
                break;
            case Tubings.Double:
                toReturn = NALNL3.Tubing.Double;
                break;
            case Tubings.Thin:
                toReturn = NALNL3.Tubing.Thin;
                break;
            default:
                toReturn = NALNL3.Tubing.Custom;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// Occluded maps to Closed, as does any unlisted value; Open, PartOccluded and the Cro values
    /// map by name.
    /// </summary>
    internal static NALNL3.Vent ToVent(this Vents ventType)
    {
        var toReturn = NALNL3.Vent.Closed;

        switch (ventType)
        {
            case Vents.Open:
                toReturn = NALNL3.Vent.Open;
                break;
            case Vents.Occluded:
                toReturn = NALNL3.Vent.Closed;
                break;
            case Vents.CroM:
                toReturn = NALNL3.Vent.CroM;
                break;
            case Vents.CroS:
                toReturn = NALNL3.Vent.CroS;
                break;
            case Vents.CroL:
                toReturn = NALNL3.Vent.CroL;
                break;
            case Vents.CroXL:
                toReturn = NALNL3.Vent.CroXL;
                break;
            case Vents.PartOccluded:
                toReturn = NALNL3.Vent.PartOccluded;
                break;
            default:
                toReturn = NALNL3.Vent.Closed;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// Normal, Maximum and Minimum map by name; anything else becomes Normal.
    /// </summary>
    internal static NALNL3.FittingDepth ToFittingDepth(this FittingDepth depth)
    {
        var toReturn = NALNL3.FittingDepth.Normal;

        switch (depth)
        {
            case FittingDepth.Normal:
                toReturn = NALNL3.FittingDepth.Normal;
                break;
            case FittingDepth.Maximum:
                toReturn = NALNL3.FittingDepth.Maximum;
                break;
            case FittingDepth.Minimum:
                toReturn = NALNL3.FittingDepth.Minimum;
                break;
            default:
                toReturn = NALNL3.FittingDepth.Normal;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// Unknown and any unlisted aid type both become Custom; Receiver_in_the_Ear maps to
    /// Receiver_in_the_ear_RITE, and BTE and ITE map to their long names.
    /// </summary>
    internal static NALNL3.AidType ToAidType(this AidTypes aid)
    {
        var toReturn = NALNL3.AidType.Custom;

        switch (aid)
        {
            case AidTypes.Receiver_in_the_Ear:
                toReturn = NALNL3.AidType.Receiver_in_the_ear_RITE;
                break;
            case AidTypes.BTE:
                toReturn = NALNL3.AidType.Behind_the_ear_BTE;
                break;
            case AidTypes.ITE:
                toReturn = NALNL3.AidType.In_the_ear_ITE;
                break;
            case AidTypes.Unknown:
                toReturn = NALNL3.AidType.Custom;
                break;
            default:
                toReturn = NALNL3.AidType.Custom;
                break;
        }

        return toReturn;
    }


    /// <summary>
    /// Five procedures fold onto two couplers. IEC_711, IEC_60318_1 and ANSI_3_7 give
    /// IEC60318_Coupler, and NBS_9A and ANSI_S3_22 give NBS_9A. Anything else gives
    /// IEC60318_Coupler.
    /// </summary>
    internal static NALNL3.Coupler ToCoupler(this Acoustic_Transform_Procedures couplerType)
    {
        var toReturn = NALNL3.Coupler.IEC60318_Coupler;

        switch (couplerType)
        {
            case Acoustic_Transform_Procedures.IEC_711:
                toReturn = NALNL3.Coupler.IEC60318_Coupler;
                break;
            case Acoustic_Transform_Procedures.IEC_60318_1:
                toReturn = NALNL3.Coupler.IEC60318_Coupler;
                break;
            case Acoustic_Transform_Procedures.ANSI_3_7:
                toReturn = NALNL3.Coupler.IEC60318_Coupler;
                break;
            case Acoustic_Transform_Procedures.NBS_9A:
                toReturn = NALNL3.Coupler.NBS_9A;
                break;
            case Acoustic_Transform_Procedures.ANSI_S3_22:
                toReturn = NALNL3.Coupler.NBS_9A;
                break;
            default:
                toReturn = NALNL3.Coupler.IEC60318_Coupler;
                break;
        }

        return toReturn;
    }

    /// <summary>
    /// Builds one SPL curve per entry of the chosen side's Levels, reading REIGValues as a [level,
    /// frequency] grid, so row i becomes the curve for levelsEnums[i]. The collection keeps the
    /// level order of the results.
    /// </summary>
    internal static CurveCollection GetREIG(this RealEarResults realEarResults, EarSide side, short[] targetFrequencies)
    {
        var returnValue = new CurveCollection();

        // Any side other than Left selects the right-ear targets.
        var realEarTargets = side == EarSide.Left ? realEarResults.RealEarTargetsLeft : realEarResults.RealEarTargetsRight;

        InputLevel[] levelsEnums = { InputLevel.Soft, InputLevel.Medium, InputLevel.Loud };
        
        // levelsEnums has three entries, so Levels may hold at most three; a fourth level would
        // index past it and throw IndexOutOfRangeException. Level 0 becomes Soft, 1 becomes Medium
        // and 2 becomes Loud.
        for (var i = 0; i < realEarTargets.Levels.Length; i++) //number of levels
        {
            var curve = new DomainCurve(CurveType.SPL, levelsEnums[i]); //create new REIG curve for each level
            for (var f = 0; f < realEarTargets.Frequencies.Length; f++) //number of frequencies
            {
                // Convert.ToInt16 throws OverflowException for a frequency outside the short
                // range, so no value above 32767 can pass.
                var frequency = Convert.ToInt16(realEarTargets.Frequencies[f]);
                // The second index runs over frequencies, so REIGValues needs at least
                // Levels.Length rows and Frequencies.Length columns.
                var newPoint = new DomainPoint(frequency, realEarTargets.REIGValues[i, f]); //create point
                curve.CurvePoints.Add(newPoint); //add point
            }

            //process the curve with the target frequencies as well as removing other points than the target frequencies
            var processOptions = new CurveProcessOptions { RemoveOtherThanDefaultFrequencies = true };
            // A result frequency absent from targetFrequencies is dropped here. For example, a
            // point at 125 is removed when the targets are 250 and up.
            curve.NormalizeToFrequencies(targetFrequencies, processOptions);
            returnValue.Add(curve);
        }

        return returnValue;
    }

    /// <summary>
    /// Follows the same steps as GetREIG but reads REAGValues, giving one SPL curve per level for
    /// the chosen ear.
    /// </summary>
    internal static CurveCollection GetREAG(this RealEarResults realEarResults, EarSide side, short[] targetFrequencies)
    {
        var returnValue = new CurveCollection();

        var realEarTargets = side == EarSide.Left ? realEarResults.RealEarTargetsLeft : realEarResults.RealEarTargetsRight;

        InputLevel[] levelsEnums = { InputLevel.Soft, InputLevel.Medium, InputLevel.Loud };

        // The same three-level limit applies, since levelsEnums covers only Soft, Medium and Loud.
        for (var i = 0; i < realEarTargets.Levels.Length; i++) //number of levels
        {
            var curve = new DomainCurve(CurveType.SPL, levelsEnums[i]); //create new REAG curve for each level
            for (var f = 0; f < realEarTargets.Frequencies.Length; f++) //number of frequencies
            {
                var frequency = Convert.ToInt16(realEarTargets.Frequencies[f]);
                var newPoint = new DomainPoint(frequency, realEarTargets.REAGValues[i, f]); //create point
                curve.CurvePoints.Add(newPoint); //add point
            }

            //process the curve with the target frequencies as well as removing other points than the target frequencies
            var processOptions = new CurveProcessOptions { RemoveOtherThanDefaultFrequencies = true };
            curve.NormalizeToFrequencies(targetFrequencies, processOptions);
            returnValue.Add(curve);
        }

        return returnValue;
    }

    /// <summary>
    /// Follows the same steps as GetREIG but reads TwoCCValues from the chosen side's coupler
    /// targets; the local realEarTargets holds those coupler targets.
    /// </summary>
    internal static CurveCollection GetTwoCCValues(this CouplerResults couplerResults, EarSide side, short[] targetFrequencies)
    {
        var returnValue = new CurveCollection();

        var realEarTargets = side == EarSide.Left ? couplerResults.CouplerTargetsLeft : couplerResults.CouplerTargetsRight;

        InputLevel[] levelsEnums = { InputLevel.Soft, InputLevel.Medium, InputLevel.Loud };

        for (var i = 0; i < realEarTargets.Levels.Length; i++) //number of levels
        {
            var curve = new DomainCurve(CurveType.SPL, levelsEnums[i]); //create new 2cc curve for each level
            for (var f = 0; f < realEarTargets.Frequencies.Length; f++) //number of frequencies
            {
                var frequency = Convert.ToInt16(realEarTargets.Frequencies[f]);
                var newPoint = new DomainPoint(frequency, realEarTargets.TwoCCValues[i, f]); //create point
                curve.CurvePoints.Add(newPoint); //add point
            }

            //process the curve with the target frequencies as well as removing other points than the target frequencies
            var processOptions = new CurveProcessOptions { RemoveOtherThanDefaultFrequencies = true };
            curve.NormalizeToFrequencies(targetFrequencies, processOptions);
            returnValue.Add(curve);
        }

        return returnValue;
    }

    /// <summary>
    /// Builds a single OUT curve, not one per level, because RESRValues holds one value per
    /// frequency; RESRValues must have an entry for every index of Frequencies.
    /// </summary>
    internal static DomainCurve GetMPO(this RealEarResults realEarResults, EarSide side, short[] targetFrequencies)
    {
        var returnValue = new DomainCurve(CurveType.OUT);
        var realEarTargets = side == EarSide.Left ? realEarResults.RealEarTargetsLeft : realEarResults.RealEarTargetsRight;

        for (var f = 0; f < realEarTargets.Frequencies.Length; f++) //number of frequencies
        {
            var frequency = Convert.ToInt16(realEarTargets.Frequencies[f]);
            var newPoint = new DomainPoint(frequency, realEarTargets.RESRValues[f]); //create point
            returnValue.CurvePoints.Add(newPoint); //add point
        }

        //process the curve with the target frequencies as well as removing other points than the target frequencies
        var processOptions = new CurveProcessOptions { RemoveOtherThanDefaultFrequencies = true };
        returnValue.NormalizeToFrequencies(targetFrequencies, processOptions);
        return returnValue;
    }

    /// <summary>
    /// Mirrors GetMPO for coupler results, reading one SSPLValues entry per frequency into a single
    /// OUT curve.
    /// </summary>
    internal static DomainCurve GetSSPL(this CouplerResults couplerResults, EarSide side, short[] targetFrequencies)
    {
        var returnValue = new DomainCurve(CurveType.OUT);
        var couplerTargets = side == EarSide.Left ? couplerResults.CouplerTargetsLeft : couplerResults.CouplerTargetsRight;

        for (var f = 0; f < couplerTargets.Frequencies.Length; f++) //number of frequencies
        {
            var frequency = Convert.ToInt16(couplerTargets.Frequencies[f]);
            var newPoint = new DomainPoint(frequency, couplerTargets.SSPLValues[f]); //create point
            returnValue.CurvePoints.Add(newPoint); //add point
        }

        //process the curve with the target frequencies as well as removing other points than the target frequencies
        var processOptions = new CurveProcessOptions { RemoveOtherThanDefaultFrequencies = true };
        returnValue.NormalizeToFrequencies(targetFrequencies, processOptions);
        return returnValue;
    }

    /// <summary>
    /// Returns intensities at the NAL_NL3Frequencies in ascending frequency order. When
    /// UsingMeasured is false, the result is the freshly allocated array of
    /// NAL_NL3Frequencies.Length zeros, because nothing replaces it.
    /// </summary>
    internal static double[] GetRealEarMeasuredValues(this RealEarMeasurementData realEarMeasureValues)
    {
        var measuredValues = new double[NAL_NL3Frequencies.Length];

        if (realEarMeasureValues.UsingMeasured)
        {
            // Cloning keeps the indexer writes and removals below off the caller's Measured curve.
            var measured = realEarMeasureValues.Measured.Clone() as DomainCurve;

            foreach (var frequency in NAL_NL3Frequencies)
            {
                //Make sure all NL3_Frequencies are represented
                var currentValue = measured[frequency];
                measured[frequency] = currentValue;
            }

            // Points off the NL3 grid are collected into a list first and removed afterwards.
            // Removing them while the Where still enumerates CurvePoints would invalidate that
            // enumeration.
            var removePoints = measured.CurvePoints.Where(p => !NAL_NL3Frequencies.Contains(p.Frequency)).ToList();
            foreach (var point in removePoints)
            {
                measured.CurvePoints.Remove(point);
            }

            // Sorting makes the array follow ascending frequency rather than storage order, so
            // index k holds the intensity at the k-th lowest remaining frequency.
            var orderedPoints = measured.CurvePoints.OrderBy(p => p.Frequency).ToList();
            measuredValues = orderedPoints.Select(p => p.Intensity).ToArray();
        }

        return measuredValues;
    }

    /// <summary>
    /// Copies RECDValues pairwise with RECDFrequencies into a RECD-typed curve, then keeps only the
    /// target frequencies, sorted. RECDValues needs at least as many entries as RECDFrequencies.
    /// </summary>
    internal static DomainCurve GetDomainCurve(this RECD reur, short[] targetFrequencies)
    {
        var returnValue = new DomainCurve(CurveType.RECD);

        for (var i = 0; i < reur.RECDFrequencies.Length; i++) //number of frequencies
        {
            var frequency = Convert.ToInt16(reur.RECDFrequencies[i]);
            var newPoint = new DomainPoint(frequency, reur.RECDValues[i]); //create point
            returnValue.CurvePoints.Add(newPoint); //add point
        }

        //process the curve with the target frequencies as well as removing other points than the target frequencies
        var processOptions = new CurveProcessOptions { RemoveOtherThanDefaultFrequencies = true };
        returnValue.NormalizeToFrequencies(targetFrequencies, processOptions);
        return returnValue;
    }

    /// <summary>
    /// Follows the same steps as the RECD overload but reads REURFrequencies and REURValues into a
    /// REUR-typed curve.
    /// </summary>
    internal static DomainCurve GetDomainCurve(this REUR reur, short[] targetFrequencies)
    {
        var returnValue = new DomainCurve(CurveType.REUR);

        for (var i = 0; i < reur.REURFrequencies.Length; i++) //number of frequencies
        {
            var frequency = Convert.ToInt16(reur.REURFrequencies[i]);
            var newPoint = new DomainPoint(frequency, reur.REURValues[i]); //create point
            returnValue.CurvePoints.Add(newPoint); //add point
        }

        //process the curve with the target frequencies as well as removing other points than the target frequencies
        var processOptions = new CurveProcessOptions { RemoveOtherThanDefaultFrequencies = true };
        returnValue.NormalizeToFrequencies(targetFrequencies, processOptions);
        return returnValue;
    }

    /// <summary>
    /// Mutates the given curve in place and returns the same instance, which is why callers here
    /// ignore the result. With processOptions null, only the fill loop and the final sort run, and
    /// no point is removed.
    /// </summary>
    internal static DomainCurve NormalizeToFrequencies(this DomainCurve curve, short[] targetFrequencies, CurveProcessOptions? processOptions = null)
    {
        foreach (var frequency in targetFrequencies)
        {
            //Make sure all target frequencies are represented
            var currentValue = curve[frequency];
            curve[frequency] = currentValue;
        }

        //Remove Lower freq than min
        if (processOptions is not null && processOptions.RemoveLowerThanLowestFrequencies)
        {
            // Min throws InvalidOperationException on an empty targetFrequencies, as Max does
            // below, so the two range options need at least one target.
            var minFrequency = targetFrequencies.Min();
            var removePoints = curve.CurvePoints.Where(p => p.Frequency < minFrequency).ToList();
            // Except yields distinct elements, so besides dropping removePoints it also merges
            // points that are equal under their Equals into one.
            var postRemove = curve.CurvePoints.Except(removePoints);
            // CurvePoints is replaced with a new collection rather than edited, so handlers
            // attached to the old collection instance do not see these removals.
            curve.CurvePoints = new(postRemove);
        }

        //Remove Higher freq than max
        if (processOptions is not null && processOptions.RemoveHigherThanHighestFrequencies)
        {
            var maxFrequency = targetFrequencies.Max();
            var removePoints = curve.CurvePoints.Where(p => p.Frequency > maxFrequency).ToList();
            var postRemove = curve.CurvePoints.Except(removePoints);
            curve.CurvePoints = new(postRemove);
        }

        //remove points that are not == targetFrequencies
        if (processOptions is not null && processOptions.RemoveOtherThanDefaultFrequencies)
        {
            // The HashSet makes each point's lookup constant-time, and duplicate target
            // frequencies collapse harmlessly. For example, targets {250, 500} and points at 250,
            // 375 and 500 leave 250 and 500.
            var frequencySet = new HashSet<short>(targetFrequencies);
            var removePoints = curve.CurvePoints.Where(p => !frequencySet.Contains(p.Frequency)).ToList();
            var postRemove = curve.CurvePoints.Except(removePoints);
            curve.CurvePoints = new(postRemove);
        }

        //reorder points by frequency
        var orderedPoints = new System.Collections.ObjectModel.ObservableCollection<IPoint>(curve.CurvePoints.OrderBy(i => i.Frequency));
        // OrderBy is stable, so points that share a frequency keep their relative order in the new
        // collection that replaces the old one.
        curve.CurvePoints = orderedPoints;

        return curve;
    }
    #endregion
}
