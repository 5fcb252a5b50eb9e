/*
 * Declares a plain enum with no explicit values, so the compiler numbers its members 0, 1, 2 and
 * so on in the order they are written; any code that stores, sends or switches on the integer form
 * depends on that order staying fixed.
 */
namespace CyveZo.Fuse2.Domain
{
    public enum TRV_CurveType
    { 
        /// <summary>
        /// None is the zero value, so it is also what default(TRV_CurveType) and any unassigned
        /// field of this type hold.
        /// </summary>
        None,

        /// <summary>
        /// Numbering of the remaining members starts here at 1; inserting, removing or reordering a
        /// member anywhere before the last one shifts the integer value of every member after it.
        /// </summary>
        Add3rdPartyCorfigOffsets,
        Add3rdPartyCorfigMPOOffsets,
        AddSpeechConversionOffsets,
        AddCouplerMPOOffset,
        AddEnvironmentOffsets,
        AddProductTargetOffsets,
        AddFirstFitOffsets,
        AidedGainTargets,
        ApplyCouplerOffsets,
        ApplyCouplerOffsetsTargetsToDisplayTargets,
        ApplyDfsGainClamping,
        ApplyMaxGainLimits,
        ApplyMaxGainLimitsInitialGains,
        ApplyMaxGainLimitsResponses,
        ApplyMinLimit,
        ApplyMinLimitInsertionGainDisplayResponses,
        ApplyMinLimitInsertionGainReponses,
        ApplyMinMaxLimits,
        ApplyPercentageViewToGains,
        ApplySpeechWeightedNoiseOffsets,
        ApplySpeechWeightedNoiseOffsetToDisplayTargets,
        ApplyProductTargetOffsets,
        ApplyVentCorrections,
        CalculatedDifferenceFromActualGainsToResponsesCurve,
        CheckAllValuesMinValue,
        CheckAllValuesMPO,
        ConvertToIntegers,
        ConvertToIntegersDisplayResponses,
        ConvertToIntegersFirstFit,
        ConvertToIntegersResponses,
        CouplerOffsets,
        CouplerMPOOffsets,
        DifferenceFromActualGainsToResponses,
        DeviceCorfigAddedToResponsesOffsets,
        DisplayMPO,
        EnforceCompressionRatioMaximums,
        EnvironmentOffsets,
        FirstFitOffsets,
        GainsAcceptedByDevice,
        GainsDomain,
        GainsSentToDevice,
        InitialGains,
        InitialMPO,
        LoadFeaturesToProgram,
        MakeCurvesAsCurveLinear,
        MakeCurvesAsCurveLinearReponses,
        MPO,
        MPOFromFittingRule,
        MPOSentToDevice,
        MPOAcceptedByDevice,
        ProgramGains,
        RefreshedProgramGains,
        Remove3rdPartyCorfigOffsets,
        Remove3rdPartyCorfigMPOOffsets,
        RemoveSpeechConversionOffsets,
        RemoveExcessFrequencies,
        RemoveFirstFitOffsetFromGainsDevice,
        RemoveFirstFitOffsetFromResponses,
        ResponsesDevice,
        ResponsesDomain,
        ResponsesUIProgram,
        SatisfyCurrentGains,
        SatisfyCurrentResponses,
        SpeechWeightedNoiseOffsets,
        SpeechWeightedNoiseOffsetsOutput,
        SpeechConversionOffsets,
        TargetsDisplay,
        TargetsFromFittingRule,
        ThirdPartyCorfigOffsets,
        ThirdPartyCorfigMPOOffsets,
        VentCorrectionsOffsets,
        ProgramFirstFitGainOffsets,
        UiDemandedGains,
        ProgramGainLimit,
        ProgramGainClamped,
        UiDemandedGainsWithMGC,
        ProgramGainsWithFirstFit,
        GainDemanded,
        UiDemandedMPO,
        ActualResponsesAfterGainsDAL,
        ResponsesDiff,
        ResponsesWithFirstFit,
        /// <summary>
        /// Counting from Add3rdPartyCorfigOffsets at 1, this member's value is 83; appending new
        /// members after it is the only change that keeps every existing value.
        /// </summary>
        GainsWithFirstFit
    }
}
