namespace CyveZo.Algorithm.Dooku3
{
    using Ratatosk;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using XPlatform.BLE.TALDERIO.Contracts;
    using XPlatform.HardwareExtensions;
    using Vector = MathNet.Numerics.LinearAlgebra.Vector;

    /// <summary>
    /// Holds no state of its own apart from the read-only CodecSetup map, but every GetValue or
    /// SetValue call changes the Value of the VariableSymbol it touches. Two calls on the same
    /// dictionary therefore share that object, and it holds whatever was last read or written.
    /// </summary>
    public static class BlackboardVariableSymbolExtension
    {
        /// <summary>
        /// Reads the p_frm_coeff pointer as a 16-bit value; GetFrmCoefficients compares it with the
        /// Address of frm_filter to decide which coefficient table to return. It takes any
        /// IDictionary, so both the read-only and the mutable symbol maps can be passed.
        /// </summary>
        public static short GetFrmCoefficientsAddress(this IDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "p_frm_coeff", channel);

        /// <summary>
        /// Makes two channel reads, first the pointer and then the chosen table. If the pointer
        /// equals frm_filter's Address, frm_filter is returned; any other value, including 0, falls
        /// back to fmm_filter_direct. For example, with frm_filter at 0x120, a pointer of 0x120
        /// gives frm_filter and 0x200 gives fmm_filter_direct. Either table is turned into a Vector
        /// with FromFix24.
        /// </summary>
        public static Vector GetFrmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetFrmCoefficientsAddress(variableSymbols, channel) == variableSymbols["frm_filter"].Address ? GetValue<int[]>(variableSymbols, "frm_filter", channel).FromFix24() : GetValue<int[]>(variableSymbols, "fmm_filter_direct", channel).FromFix24();

        /// <summary>
        /// Writes the rear table directly, converting the doubles with ToFix24. GetFmmCoefficients
        /// reads this table back unconditionally; GetRearFmmCoefficients returns it only when
        /// p_fmm_coeff_rear points at it.
        /// </summary>
        public static string SetFmmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double[] value) => SetValue<int[]>(firmwareVariables, "fmm_filter_rear", value.ToFix24(), channel);

        /// <summary>
        /// fmm_filter_direct is the fallback table for both GetFrmCoefficients and
        /// GetRearFmmCoefficients, so writing it also changes what those getters return whenever
        /// their pointer does not match their own table.
        /// </summary>
        public static string SetFmmDirectCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, Vector value) => SetValue<int[]>(firmwareVariables, "fmm_filter_direct", value.ToFix24(), channel);

        /// <summary>
        /// Ignores p_fmm_coeff_rear and always returns fmm_filter_rear, unlike
        /// GetRearFmmCoefficients, which follows the pointer.
        /// </summary>
        public static Vector GetFmmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "fmm_filter_rear", channel).FromFix24();

        /// <summary>
        /// Pointer read shared by GetRearFmmCoefficients, which uses it to choose a table, and
        /// GetRearFmmEnablePc, which tests it for zero.
        /// </summary>
        public static short GetRearFmmCoefficientsAddress(this IDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "p_fmm_coeff_rear", channel);

        /// <summary>
        /// The int is narrowed to short. In an unchecked context, values outside -32768..32767
        /// wrap, so 40000 is stored as -25536. Writing frm_filter's Address here makes
        /// GetFrmCoefficients return frm_filter.
        /// </summary>
        public static string SetFrmCoefficientsAddress(this IDictionary<string, VariableSymbol> variableSymbols, Channel channel, int value) => SetValue<short>(variableSymbols, "p_frm_coeff", (short)value, channel);

        /// <summary>
        /// Uses the same selection as GetFrmCoefficients. If the pointer equals fmm_filter_rear's
        /// Address, that table is read; otherwise fmm_filter_direct is read. The pointer and the
        /// table come from two separate reads.
        /// </summary>
        public static Vector GetRearFmmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetRearFmmCoefficientsAddress(variableSymbols, channel) == variableSymbols["fmm_filter_rear"].Address ? GetValue<int[]>(variableSymbols, "fmm_filter_rear", channel).FromFix24() : GetValue<int[]>(variableSymbols, "fmm_filter_direct", channel).FromFix24();

        /// <summary>
        /// Returns true for any nonzero pointer, including negative ones, and false only for 0. It
        /// reads the pointer alone, not a separate enable symbol.
        /// </summary>
        public static bool GetRearFmmEnablePc(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetRearFmmCoefficientsAddress(variableSymbols, channel) != 0;

        /// <summary>
        /// Reads the channel-3 pointer; GetCh3FmmCoefficients does not consult it.
        /// </summary>
        public static short GetCh3FmmCoefficientsAddress(this IDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "p_fmm_coeff_ch3", channel);

        /// <summary>
        /// Always reads fmm_filter_ch3, whatever p_fmm_coeff_ch3 holds.
        /// </summary>
        public static Vector GetCh3FmmCoefficients(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<int[]>(variableSymbols, "fmm_filter_ch3", channel).FromFix24();

        /// <summary>
        /// The int goes through ToInt16, so SetValue&lt;short&gt; stores a boxed short, which is
        /// the type GetAutoSteeringActiveMode casts back to.
        /// </summary>
        public static string SetAutoSteeringActiveMode(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<short>(firmwareVariables, "as_active_mode", value.ToInt16(), channel);

        public static short GetAutoSteeringActiveMode(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_active_mode", channel);

        /// <summary>
        /// Same pattern as the active-mode setter: an int is narrowed through ToInt16 and written
        /// as a 16-bit symbol.
        /// </summary>
        public static string SetAutoSteeringCurrentState(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<short>(firmwareVariables, "as_current_state", value.ToInt16(), channel);

        public static short GetAutoSteeringCurrentState(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_current_state", channel);

        public static string SetAutoSteeringTargetState(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<short>(firmwareVariables, "as_target_state", value.ToInt16(), channel);

        public static short GetAutoSteeringTargetState(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_target_state", channel);

        public static string SetAutoSteeringTransitionProgress(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "as_transition_progress", value.ToFix48(), channel);

        public static double GetAutoSteeringTransitionProgress(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_transition_progress", channel).FromFix48();

        /// <summary>
        /// Returns the raw 64-bit value without conversion; GetAutoSteeringMieFactorDouble reads
        /// the same symbol and converts it with FromFix48.
        /// </summary>
        public static long GetAutoSteeringMieFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_mie_steering_factor", channel);

        public static double GetAutoSteeringMieFactorDouble(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_mie_steering_factor", channel).FromFix48();

        /// <summary>
        /// Uses the same ToFix48 encoding that GetAutoSteeringMieFactorDouble decodes. Like every
        /// long write, its log line carries no value.
        /// </summary>
        public static string SetAutoSteeringMieFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "as_mie_steering_factor", value.ToFix48(), channel);

        /// <summary>
        /// The blending factor uses the FromFix48/ToFix48 pair, like the other 64-bit auto-steering
        /// factors.
        /// </summary>
        public static double GetAutoSteeringAllPassMieBlending(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_steering_all_pass_mie_blending", channel).FromFix48();

        public static string SetAutoSteeringAllPassMieBlending(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "as_steering_all_pass_mie_blending", value.ToFix48(), channel);

        /// <summary>
        /// Bilateral progress is written through ToFix48, like transition progress.
        /// </summary>
        public static string SetAutoSteeringBilateralProgress(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "as_bilateral_progress", value.ToFix48(), channel);

        public static double GetAutoSteeringBilateralProgress(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_bilateral_progress", channel).FromFix48();

        /// <summary>
        /// The get and set for as_zoom_bil_branch use the same FromFix48/ToFix48 pair.
        /// </summary>
        public static double GetAutoSteeringZoomBilBranch(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_zoom_bil_branch", channel).FromFix48();

        public static string SetAutoSteeringZoomBilBranch(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "as_zoom_bil_branch", value.ToFix48(), channel);

        /// <summary>
        /// Band split is written through ToFix48 and read back through FromFix48.
        /// </summary>
        public static string SetAutoSteeringSteeringBandSplit(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "as_steering_band_split", value.ToFix48(), channel);

        public static double GetAutoSteeringSteeringBandSplit(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_steering_band_split", channel).FromFix48();

        /// <summary>
        /// The all-pass factor is written through ToFix48; GetAutoSteeringAllPass decodes it.
        /// </summary>
        public static string SetAutoSteeringAllPass(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "as_steering_all_pass", value.ToFix48(), channel);

        public static double GetAutoSteeringAllPass(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_steering_all_pass", channel).FromFix48();

        /// <summary>
        /// Reads the whole as_features array on each call. Single features are picked from it by
        /// AutoSteeringFeatureType positions.
        /// </summary>
        public static short[] GetAutoSteeringFeatures(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "as_features", channel);

        /// <summary>
        /// Takes element 5 (RearFacingCardioidPowerLow). Each call re-reads the full array, so this
        /// value and the High value can come from different reads.
        /// </summary>
        public static short GetRearFacingCardioidPowerLow(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetAutoSteeringFeatures(firmwareVariables, channel)[(int)AutoSteeringFeatureType.RearFacingCardioidPowerLow];

        /// <summary>
        /// Takes element 6 (RearFacingCardioidPowerHigh). An array shorter than seven elements
        /// throws IndexOutOfRangeException here.
        /// </summary>
        public static short GetRearFacingCardioidPowerHigh(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) =>  GetAutoSteeringFeatures(firmwareVariables, channel)[(int)AutoSteeringFeatureType.RearFacingCardioidPowerHigh];

        /// <summary>
        /// Returns the raw 16-bit flag without the FromBool conversion used by the boolean getters
        /// further down.
        /// </summary>
        public static short GetAutoSteeringUseBesMonitorMonaural(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_use_besm_monaural", channel);

        public static short GetAutoSteeringMirrorLinkEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_sync_enabled", channel);

        public static short GetBilateralCompressionEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "bc_enable", channel);

        /// <summary>
        /// Returns the raw 64-bit as_zoom_bc value; GetBilateralCompressionBassFactorDouble reads
        /// the same symbol and converts it with FromFix48.
        /// </summary>
        public static long GetBilateralCompressionBassFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_zoom_bc", channel);

        public static double GetBilateralCompressionBassFactorDouble(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long>(firmwareVariables, "as_zoom_bc", channel).FromFix48();

        public static short GetAutoSteeringMarieEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_marie_enabled", channel);

        public static string SetAutoSteeringObserverStateTransitionBlocks(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, IReadOnlyList<int> value) => SetValue<int[]>(firmwareVariables, "as_observer_steering_time_out_goals_in_blocks", value.ToInt24(), channel);

        /// <summary>
        /// Returns the raw 16-bit power flags. Only the low one has a setter, which takes a bool.
        /// </summary>
        public static short GetAutoSteeringRfcPowerHigh(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_rfc_power_high", channel);

        public static short GetAutoSteeringRfcPowerLow(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_rfc_power_low", channel);

        /// <summary>
        /// The bool goes through ToBool into a short, matching the 16-bit read of
        /// GetAutoSteeringRfcPowerLow.
        /// </summary>
        public static string SetAutoSteeringRfcPowerLow(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "as_rfc_power_low", value.ToBool(), channel);
        
        /// <summary>
        /// The threshold is written as the given int with no scaling, unlike the fixed-point
        /// setters around it.
        /// </summary>
        public static string SetAutoSteeringSpeechIntelligibilityHighThld(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<int>(firmwareVariables, "as_speech_intelligibility_high_thld", value, channel);

        public static string SetAutoSteeringSpatialCuePreservationLowThld(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<int>(firmwareVariables, "as_spatial_cue_preservation_low_thld", value, channel);

        /// <summary>
        /// FromBool here is the inverse of the ToBool used by SetRearSpeechDetectorEnabled, so both
        /// work on the same 16-bit flag.
        /// </summary>
        public static bool GetRearSpeechDetectorEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_rear_speech_detector_enabled", channel).FromBool();

        public static string SetRearSpeechDetectorEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "as_rear_speech_detector_enabled", value.ToBool(), channel);

        /// <summary>
        /// The flag read uses the same FromBool/ToBool pair as the setter below it.
        /// </summary>
        public static bool GetRearFacingCardioidEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "as_rear_facing_cardioid_enabled", channel).FromBool();

        public static string SetRearFacingCardioidEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "as_rear_facing_cardioid_enabled", value.ToBool(), channel);

        /// <summary>
        /// Converts the list with ToInt24 into an int[], like
        /// SetAutoSteeringObserverStateTransitionBlocks.
        /// </summary>
        public static string SetAutoSteeringPacerAllowedStateRepetitions(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, IReadOnlyList<int> value) => SetValue<int[]>(firmwareVariables, "as_allowed_state_repetitions", value.ToInt24(), channel);

        /// <summary>
        /// Writes as_release_counter_goal from a list passed through ToInt24.
        /// </summary>
        public static string SetAutoSteeringPacerReleaseCounterDuration(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, IReadOnlyList<int> value) => SetValue<int[]>(firmwareVariables, "as_release_counter_goal", value.ToInt24(), channel);

        public static string SetAutoSteeringFadeInTimeBilDir(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, long value) => SetValue<long>(firmwareVariables, "as_bil_dir_fade_in_step", value, channel);        

        public static string SetAutoSteeringFadeOutTimeBilDir(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, long value) => SetValue<long>(firmwareVariables, "as_bil_dir_fade_out_step", value, channel);
        
        /// <summary>
        /// The MIE fade steps are written raw, like the bilateral fade steps.
        /// </summary>
        public static string SetAutoSteeringFadeInTimeMIE(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, long value) => SetValue<long>(firmwareVariables, "as_mie_fade_in_step", value, channel);
        
        public static string SetAutoSteeringFadeOutTimeMIE(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, long value) => SetValue<long>(firmwareVariables, "as_mie_fade_out_step", value, channel);
        
        /// <summary>
        /// Returns the raw 16-bit value with no boolean conversion.
        /// </summary>
        public static short GetIadSyncEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "iad_sync_enabled", channel);       
        
        /// <summary>
        /// Reads the flag through FromBool; nothing in this class writes it.
        /// </summary>
        public static bool GetOsAudioMuted(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osAudioMuted", channel).FromBool();

        /// <summary>
        /// The CROS getters return raw 16-bit values with no scaling.
        /// </summary>
        public static short GetCrosEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "cros_enable", channel);

        public static short GetCrosEarMode(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "cros_ear_mode", channel);

        public static short GetCrosGainOwn(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "cros_gain_own", channel);

        public static short GetCrosGainOther(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "cros_gain_other", channel);

        /// <summary>
        /// Returns the raw short arrays for both sides; no conversion is applied.
        /// </summary>
        public static short[] GetOsMiAlgoMirrorOwn(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "osMiAlgoMirrorOwn", channel);

        public static short[] GetOsMiAlgoMirrorOther(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "osMiAlgoMirrorOther", channel);        

        /// <summary>
        /// The enable flag and its setter share the FromBool/ToBool pair.
        /// </summary>
        public static bool GetIadBackendEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "iad_backend_enable_pc", channel).FromBool();

        public static string SetIadBackendEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "iad_backend_enable_pc", value.ToBool(), channel);

        /// <summary>
        /// Same flag pattern for iad_ai_enable.
        /// </summary>
        public static bool GetIadAdaptationInhibitionEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "iad_ai_enable", channel).FromBool();

        public static string SetIadAdaptationInhibitionEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "iad_ai_enable", value.ToBool(), channel);

        /// <summary>
        /// Read-only flags converted with FromBool.
        /// </summary>
        public static bool GetIadABWAEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "iad_abwaenable", channel).FromBool();

        public static bool GetIadAdapEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "iad_aiAdapEnableSlave", channel).FromBool();

        /// <summary>
        /// Returns the raw int[] without fixed-point conversion.
        /// </summary>
        public static int[] GetIadZoomAmount(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int[]>(variableSymbol, "iad_zoom_amount", channel);

        /// <summary>
        /// Reads the full iad_ai_ctrl_vars array and takes element 5 (DoaThreshold), converted with
        /// FromFix24.
        /// </summary>
        public static double GetBeamWidthThreshold(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int[]>(variableSymbol, "iad_ai_ctrl_vars", channel)[(int)IadAdaptionInhibitionControlSettings.DoaThreshold].FromFix24();

        /// <summary>
        /// Reads a single 24-bit value and converts it with FromFix24.
        /// </summary>
        public static double GetDirectionOfArrival(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int>(variableSymbol, "iad_doaf", channel).FromFix24();

        /// <summary>
        /// Takes element 2 (SteeringFactor) of iad_switchStatic through FromFix48. This is the same
        /// symbol and index that GetIadBmnsNoiseSteeringFactor reads, so the two return the same
        /// value.
        /// </summary>
        public static double GetDirectionalityBmnsSteeringFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long[]>(firmwareVariables, "iad_switchStatic", channel)[(int)BoostedMicNoiseSteeringStatic.SteeringFactor].FromFix48();

        /// <summary>
        /// The mixing factor uses FromFix24 here and ToFix24 in the setter below.
        /// </summary>
        public static double GetFdHassMixingFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "fd_hass_mix", channel).FromFix24();

        public static string SetFdHassMixingFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<int>(firmwareVariables, "fd_hass_mix", value.ToFix24(), channel);

        /// <summary>
        /// Mode flag written through ToBool as a short.
        /// </summary>
        public static string SetFixedDirectionalityHassMode(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "fd_hass_mode", value.ToBool(), channel);

        /// <summary>
        /// Returns double[] rather than a Vector; SetFdAabbFixedBilateralMixingFactor relies on it
        /// only for the array length.
        /// </summary>
        public static double[] GetFdAabbCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "fd_aabb_coefficients", channel).FromFix24();

        public static string SetFdAabbCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double[] value) => SetValue<int[]>(firmwareVariables, "fd_aabb_coefficients", value.ToFix24(), channel);

        /// <summary>
        /// Read-only one-tap flag converted with FromBool.
        /// </summary>
        public static bool GetFdAabbOneTap(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "fd_aabb_one_tap", channel).FromBool();

        public static string SetFdAabbFixedBilateralMixingFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value)
        {
            // The current coefficients are read only to learn the table length; their values are
            // thrown away.
            var aabbCoefficients = GetFdAabbCoefficients(firmwareVariables, channel);
            // A new double array starts all zero, so every coefficient except the last one is
            // written as 0.
            var fixedModeCoefficients = new double[aabbCoefficients.Length];
            // Only the last slot gets the factor. With length 5 and value 0.25, the table becomes
            // [0, 0, 0, 0, 0.25]. An empty table gives index -1 and throws
            // IndexOutOfRangeException before anything is written.
            fixedModeCoefficients[fixedModeCoefficients.Length - 1] = value;

            // Writes the whole table in one call through ToFix24, replacing all of the old
            // coefficients.
            return SetValue<int[]>(firmwareVariables, "fd_aabb_coefficients", fixedModeCoefficients.ToFix24(), channel);
        }

        /// <summary>
        /// Boosted-mic noise steering enable, handled as a FromBool/ToBool flag.
        /// </summary>
        public static bool GetFixedDirBmnsEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "fd_bmns_enabled", channel).FromBool();

        public static string SetFixedDirBmnsEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "fd_bmns_enabled", value.ToBool(), channel);

        /// <summary>
        /// Returns raw 64-bit arrays. The ...NoiseSteeringFactor getters below pick element 2 out
        /// of them.
        /// </summary>
        public static long[] GetFixedDirBmnsSteeringStatic(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long[]>(firmwareVariables, "fd_bassMix_bmns_static", channel);

        public static long[] GetFixedDirBmnsSteeringSetup(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long[]>(firmwareVariables, "fd_bassMix_bmns_setup", channel);

        public static long[] GetIadBmnsSteeringStatic(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long[]>(firmwareVariables, "iad_switchStatic", channel);

        /// <summary>
        /// Element 2 (SteeringFactor) of fd_bassMix_bmns_static, converted with FromFix48.
        /// </summary>
        public static double GetFixedDirBmnsNoiseSteeringFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetFixedDirBmnsSteeringStatic(firmwareVariables, channel)[(int)BoostedMicNoiseSteeringStatic.SteeringFactor].FromFix48();

        /// <summary>
        /// Element 2 of iad_switchStatic; it reads the same data as
        /// GetDirectionalityBmnsSteeringFactor.
        /// </summary>
        public static double GetIadBmnsNoiseSteeringFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetIadBmnsSteeringStatic(firmwareVariables, channel)[(int)BoostedMicNoiseSteeringStatic.SteeringFactor].FromFix48();

        /// <summary>
        /// Raw read of fd_bassTrans_bmns_static; GetFixedDirTransBranchBmnsNoiseSteeringFactor
        /// indexes into it.
        /// </summary>
        public static long[] GetFd_bassTrans_bmns_static(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<long[]>(firmwareVariables, "fd_bassTrans_bmns_static", channel);

        /// <summary>
        /// Element 2 (SteeringFactor) of the trans-branch array, converted with FromFix48.
        /// </summary>
        public static double GetFixedDirTransBranchBmnsNoiseSteeringFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetFd_bassTrans_bmns_static(firmwareVariables, channel)[(int)BoostedMicNoiseSteeringStatic.SteeringFactor].FromFix48();

        /// <summary>
        /// Debug flag, handled through the FromBool/ToBool pair.
        /// </summary>
        public static bool GetDebugRearCardioidEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "fd_debug_rearcardioid_enable", channel).FromBool();

        public static string SetDebugRearCardioidEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "fd_debug_rearcardioid_enable", value.ToBool(), channel);
        
        /// <summary>
        /// Both mixing setters write 16-bit flags through ToBool.
        /// </summary>
        public static string SetFixedDirectionalityBilateralMixing(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "fd_enable_bilateral_mixing", value.ToBool(), channel);

        public static string SetFixedDirectionalityAabbMixingMode(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "fd_aabb_mixing_mode", value.ToBool(), channel);

        /// <summary>
        /// Returns the raw 16-bit value.
        /// </summary>
        public static short GetFixedDirectionalityEnableTrans(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "fd_enblTrans", channel);

        public static short GetBodyPosition(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "VY_BodyPosition", channel);

        /// <summary>
        /// Writes the enable flag through ToBool; no getter for fd_enabled is defined here.
        /// </summary>
        public static string SetFixedDirEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "fd_enabled", value.ToBool(), channel);

        /// <summary>
        /// The int is encoded with ToDSPdB into a short; GetRfcBbPowerSmoothed decodes it with
        /// FromDSPdB.
        /// </summary>
        public static string SetRfcBbPowerSmoothed(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<short>(firmwareVariables, "fd_RFCout_power_smoothed", value.ToDSPdB(), channel);

        public static double GetRfcBbPowerSmoothed(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "fd_RFCout_power_smoothed", channel).FromDSPdB();

        /// <summary>
        /// Returns the raw state number.
        /// </summary>
        public static short GetFixedDirBeamFormerCurrentState(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "fd_beamformer_current_state", channel);

        /// <summary>
        /// The four common-denominator getters each read one 24-bit value through FromFix24.
        /// </summary>
        public static double GetFdCommonDenDir(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "fd_common_den_dir", channel).FromFix24();

        public static double GetFdCommonDenFoc(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "fd_common_den_foc", channel).FromFix24();

        public static double GetFdCommonDenMon(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "fd_common_den_mon", channel).FromFix24();

        public static double GetFdCommonDenPr(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "fd_common_den_pr", channel).FromFix24();

        /// <summary>
        /// Here FromFix24 is followed by ToVector, whereas the coefficient getters above return the
        /// FromFix24 result directly.
        /// </summary>
        public static Vector GetBassMixFrontFilterCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "fd_bassMix_frontfilter", channel).FromFix24().ToVector();

        public static Vector GetBassMixRearFilterCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "fd_bassMix_rearfilter", channel).FromFix24().ToVector();

        /// <summary>
        /// The symbol name comes from the caller, so a name missing from the dictionary throws
        /// KeyNotFoundException from the lookup in GetValue.
        /// </summary>
        public static Vector GetFixedDirectionalityFilterCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, string symbolName, Channel channel) => GetValue<int[]>(firmwareVariables, symbolName, channel).FromFix24().ToVector();

        public static short GetMiRuntimeEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "mi_runtime_enabled", channel);

        /// <summary>
        /// 16-bit values here are converted with FromFix16.
        /// </summary>
        public static double GetBilcompLinkActivity(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "bc_link_activity", channel).FromFix16();

        /// <summary>
        /// The prediction array is converted with FromDSPdB and wrapped as a Vector.
        /// </summary>
        public static Vector GetBcIldPrediction(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short[]>(variableSymbol, "bc_ild_prediction", channel).FromDSPdB().ToVector();

        public static double GetBcRegulator(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "bc_regulator", channel).FromFix16();

        public static double GetBcExcessError(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "bc_excess_error", channel).FromFix16();
        
        /// <summary>
        /// The threshold is encoded with ToDSPdB into a short.
        /// </summary>
        public static string SetBcExcessThreshold(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<short>(firmwareVariables, "bc_excess_threshold", value.ToDSPdB(), channel);

        /// <summary>
        /// Both calibration arrays are returned raw. The copy is a separate symbol and is read
        /// separately.
        /// </summary>
        public static short[] GetWarpSystemCal(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "warp_system_cal", channel);
        public static short[] GetWarpSystemCalCopy(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel)=> GetValue<short[]>(firmwareVariables, "warp_system_cal_copy", channel);
        
        /// <summary>
        /// Converted with FromDSPdB into double[], not a Vector.
        /// </summary>
        public static double[] GetWarpInputCalibration(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "warp_input_cal", channel).FromDSPdB();

        /// <summary>
        /// Returns the raw short array.
        /// </summary>
        public static short[] GetFrequencyLoweringWarpSystemCalSum(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) =>  GetValue<short[]>(firmwareVariables, "frequencylowering_warp_system_cal_sum", channel);

        /// <summary>
        /// Converted with FromDSPdB and wrapped as a Vector.
        /// </summary>
        public static Vector GetInitGainBuffer(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short[]>(variableSymbol, "initgainBuffer", channel).FromDSPdB().ToVector();

        /// <summary>
        /// Each probability is converted with FromFix16.
        /// </summary>
        public static double[] GetClassifierClassProbabilities(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "environmental_classifier_class_probabilities", channel).FromFix16();

        /// <summary>
        /// The speech, noise and rear-speech probabilities each use the same FromFix16/ToFix16 pair
        /// for get and set.
        /// </summary>
        public static double GetSpeechDetectorProbability(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "speech_detector_probability", channel).FromFix16();

        public static string SetSpeechDetectorProbability(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<short>(firmwareVariables, "speech_detector_probability", value.ToFix16(), channel);

        public static string SetNoiseDetectorProbability(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<short>(firmwareVariables, "noise_detector_probability", value.ToFix16(), channel);

        public static double GetNoiseDetectorProbability(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "noise_detector_probability", channel).FromFix16();

        public static string SetRearSpeechDetectorProbability(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<short>(firmwareVariables, "rear_speech_detector_probability", value.ToFix16(), channel);

        public static double GetRearSpeechDetectorProbability(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "rear_speech_detector_probability", channel).FromFix16();

        /// <summary>
        /// Returns the raw class number.
        /// </summary>
        public static short GetClassifierClass(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "environmental_classifier_environment_class", channel);

        /// <summary>
        /// Returned raw as a short, while the setter below takes a bool and goes through ToBool.
        /// </summary>
        public static short GetClassifierEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) =>  GetValue<short>(firmwareVariables, "environmental_classifier_enable", channel);

        public static string SetClassifierEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "environmental_classifier_enable", value.ToBool(), channel);

        public static short GetClassifierClassSync(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "environmental_classifier_class_sync", channel);

        /// <summary>
        /// The synchronised probabilities are converted with FromFix16, like the local ones.
        /// </summary>
        public static double[] GetClassifierProbabilitiesSync(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "environmental_classifier_probabilities_sync", channel).FromFix16();

        /// <summary>
        /// ToArray copies the list into a new array, so the array stored in the symbol is not the
        /// caller's object.
        /// </summary>
        public static string SetNoiseDetectorSmoothParameters(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, IReadOnlyList<short> value) => SetValue<short[]>(firmwareVariables, "noise_detector_smooth_parameters", value.ToArray(), channel);

        public static short[] GetNoiseDetectorSmoothParameters(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "noise_detector_smooth_parameters", channel);

        /// <summary>
        /// Both broadband power values are converted with FromDSPdB.
        /// </summary>
        public static double GetBroadBandPower(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "broad_band_power", channel).FromDSPdB();

        public static double GetSmoothBroadBandPower(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "broad_band_power_smoothed", channel).FromDSPdB();

        /// <summary>
        /// Encodes with ToDSPdB, the inverse of GetSmoothBroadBandPower.
        /// </summary>
        public static string SetSmoothBroadBandPower(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel, double value) => SetValue<short>(variableSymbol, "broad_band_power_smoothed", value.ToDSPdB(), channel);

        /// <summary>
        /// Pause flag written through ToBool.
        /// </summary>
        public static string SetBroadBandPowerPauseEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "broad_band_power_pause_enable", value.ToBool(), channel);

        /// <summary>
        /// Each 32-bit element is shifted right by 16 with the sign kept, then scaled by 3.0/128 in
        /// double arithmetic. For example, 0x00400000 gives 64 and then 1.5, and -65536 gives -1
        /// and then -0.0234375.
        /// </summary>
        public static double[] GetInputPower(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int[]>(variableSymbol, "agci_power", channel).Select(s => (s >> 16) * 3.0 / 128).ToArray();


        /// <summary>
        /// Converted with FromDSPdB into a Vector.
        /// </summary>
        public static Vector GetAdaptiveAgcoLimits(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short[]>(variableSymbols, "adaptive_agco_knee_reduction_limits", channel).FromDSPdB().ToVector();

        /// <summary>
        /// Keeps only the upper 16 bits of each element before FromDSPdB. For example, 0x00030000
        /// becomes 3 before conversion.
        /// </summary>
        public static Vector GetAgcoCompConst(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<int[]>(variableSymbols, "agco_compconst", channel).Select(s => s >> 16).FromDSPdB().ToVector();

        public static Vector GetAdaptiveAgcoOffset(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short[]>(variableSymbols, "adaptive_agco_offset", channel).FromDSPdB().ToVector();

        /// <summary>
        /// Returns the raw int[] with no shift or conversion, unlike GetAgcoCompConst.
        /// </summary>
        public static int[] GetAgciCompConst(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<int[]>(variableSymbols, "agcit_compconst", channel);

        /// <summary>
        /// Converted with FromDSPdB into a Vector.
        /// </summary>
        public static Vector GetAgciMaxGain(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short[]>(variableSymbols, "agcit_maxgain", channel).FromDSPdB().ToVector();

        public static void SetAutoPhoneRemote(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value)
        {
            //Disable bidirection synchronization.
            SetValue<short>(firmwareVariables, "osMirrorNetworkStatus", 1, channel);

            //Enable 16kHz codec
            const short CodecUpTo16kHz = 0x15;

            // Runs after osMirrorNetworkStatus has been set to 1. The current frame is read so
            // that the elements from index 2 on are written back exactly as read.
            var mirroringFrame = GetValue<short[]>(firmwareVariables, "mirrorDataIn", channel);
            // Element 0 is set to 0 in both branches.
            mirroringFrame[0] = default;

            // True selects the codec bits; false only clears bit 4.
            if (value)
            {
                // The 0xE0 mask keeps bits 5 to 7 of element 1 and clears all other bits,
                // including bits 8 to 15.
                mirroringFrame[1] &= 0xE0;
                // Sets the CodecUpTo16kHz bits after the mask. For example, 0x00FF becomes 0x00E0
                // and then 0x00F5.
                mirroringFrame[1] |= CodecUpTo16kHz;
            }
            else
            {
                // The 0xEF mask clears bit 4 and also bits 8 to 15. For example, 0x00F5 becomes
                // 0x00E5.
                mirroringFrame[1] &= 0xEF;
            }

            // Writes the whole frame back in one call; T is inferred as short[].
            SetValue(firmwareVariables, "mirrorDataIn", mirroringFrame, channel);

            //Enable preset synchronization
            const int HeimdallPresetSyncMode = 1;
            // Written last, in both branches. The method returns void, so the log strings from all
            // three SetValue calls are dropped.
            SetValue<short>(firmwareVariables, "osWmsPresetSyncMode", HeimdallPresetSyncMode, channel);
        }

        /// <summary>
        /// Reads osWmsAutophoneRemoteUpdate, which SetAutoPhoneRemote does not write, so the result
        /// is not simply the last value passed to that setter.
        /// </summary>
        public static bool GetAutoPhoneRemote(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osWmsAutophoneRemoteUpdate", channel).FromBool();

        /// <summary>
        /// Single 24-bit factor converted with FromFix24.
        /// </summary>
        public static double GetMieBlendingFactor(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "mie_blending_factor", channel).FromFix24();

        public static short GetMieBlendingStartBand(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel)
        {
            // Start and stop bands share one 16-bit symbol, and each getter reads it separately.
            var mieStartEndBand = GetValue<short>(firmwareVariables, "mie_startstop_band", channel);

            // Keeps the low 8 bits. For 0x0A05 the start band is 5. For a negative raw value such
            // as 0xFF05 it is still 5, because the mask drops the sign-extended bits.
            return (short)(0b0000000011111111 & mieStartEndBand);
        }

        public static short GetMieBlendingStopBand(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) 
        {
            // Each call reads the symbol again, so this value and the start band can come from
            // different reads.
            var mieStartEndBand = GetValue<short>(firmwareVariables, "mie_startstop_band", channel);

            // Keeps bits 8 to 13 and shifts them down. 0x0A05 gives 10, and 0xFF05 gives 63
            // because bits 14 and 15 are masked off.
            return (short)((0b0011111100000000 & mieStartEndBand) >> 8);
        }

        /// <summary>
        /// Both attack tables are converted with FromFix24 into Vectors.
        /// </summary>
        public static Vector GetMieBlendingAttack(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "mie_attack", channel).FromFix24().ToVector();

        public static Vector GetMieBlendingBeamAttack(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "mie_beam_attack", channel).FromFix24().ToVector();


        /// <summary>
        /// Only reads VX_MelodyPlayId and widens the short to int; it does not start anything.
        /// </summary>
        public static int PlayMelodyIdSymbol(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "VX_MelodyPlayId", channel);

        /// <summary>
        /// Returns the raw short, widened to int.
        /// </summary>
        public static int PlayLastMelodyIdSymbol(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "melody_last_played", channel);

        /// <summary>
        /// The limits are converted with FromDSPdB into a Vector.
        /// </summary>
        public static Vector GetDnrLimits(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "dnr_limit", channel).FromDSPdB().ToVector();

        public static bool GetDnrEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "dnr_enable", channel).FromBool();

        public static bool GetDnrShadowEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "dnr_shadow_enable", channel).FromBool();                

        /// <summary>
        /// The short array is stored as given; SetValue infers T as short[].
        /// </summary>
        public static string SetDeepNeuralNetworkNoiseReductionTestInputVector(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, short[] value) => SetValue(firmwareVariables, "dnr_test_input", value, channel);

        public static short[] GetDeepNeuralNetworkNoiseReductionTestOutput(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "dnr_test_output", channel);

        /// <summary>
        /// Returned raw as a short, while the setter takes a bool.
        /// </summary>
        public static short GetDeepNeuralNetworkNoiseReductionTestEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "dnr_test_enable", channel);

        public static string SetDeepNeuralNetworkNoiseReductionTestEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "dnr_test_enable", value.ToBool(), channel);

        /// <summary>
        /// The int passes through ToInt24 before writing, but GetDcRemovalLambda returns the raw
        /// stored int with no inverse conversion.
        /// </summary>
        public static string SetDcRemovalLambda(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<int>(firmwareVariables, "dcremoval_lambda", value.ToInt24(), channel);

        public static int GetDcRemovalLambda(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "dcremoval_lambda", channel);

        public static string SetDcRemovalEstimate(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long[]>(firmwareVariables, "dcremoval_estimate", ((Vector)new[] { value, value, value, value }).ToFix48(), channel);

        /// <summary>
        /// Both satisfy flags are read through FromBool.
        /// </summary>
        public static bool GetSatisfyEnableSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "satisfy_enable", channel).FromBool();

        public static bool GetSatisfySyncEnableSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "satisfy_sync_enable", channel).FromBool();

        /// <summary>
        /// The set and get for synchronization_enable share the ToBool/FromBool pair.
        /// </summary>
        public static string SetSynchronizationEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "synchronization_enable", value.ToBool(), channel);

        /// <summary>
        /// Returns the raw status short.
        /// </summary>
        public static short GetSynchronizationConnectionUp(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "synchronization_connection_up", channel);

        public static bool GetSynchronizationEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "synchronization_enable", channel).FromBool();

        /// <summary>
        /// Converted with FromFix32, unlike most 24-bit symbols here.
        /// </summary>
        public static double GetSynchronizationLatencySmoothed(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "synchronization_latency_smoothed", channel).FromFix32();

        /// <summary>
        /// Converted with FromFix16.
        /// </summary>
        public static double GetMirrorAlpha(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "mirror_alpha", channel).FromFix16();

        /// <summary>
        /// Converted with FromFix24.
        /// </summary>
        public static double GetLinkQuality(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "synchronization_link_quality", channel).FromFix24();

        /// <summary>
        /// Returns the raw int microseconds with no conversion.
        /// </summary>
        public static int GetSynchronizationLatencyMicroSeconds(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "synchronization_latency_micro_seconds", channel);

        /// <summary>
        /// The mirror data arrays are each converted element by element with FromFix16.
        /// </summary>
        public static double[] GetSyncMirrorData(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "sync_mirror_data", channel).FromFix16();

        /// <summary>
        /// The link-status getters return raw shorts.
        /// </summary>
        public static short GetSynchronizationMirrorLinkOk(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "synchronization_mirror_link_ok", channel);

        public static short GetSynchronizationMiLinkOk(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "synchronization_own_side_mi_link_ok", channel);

        public static short GetSynchronizationBilateralLinkOk(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "synchronization_bilateral_link_ok", channel);

        public static double[] GetOwnMirrorData(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "own_mirror_data", channel).FromFix16();

        public static double[] GetOtherMirrorData(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "other_mirror_data", channel).FromFix16();

        /// <summary>
        /// Written through ToBool; GetTinnitusEnable reads it back through FromBool.
        /// </summary>
        public static string SetTinnitusEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "tsg_enable", value.ToBool(), channel);

        public static bool GetTinnitusEnable(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_enable", channel).FromBool();

        /// <summary>
        /// Both level getters widen the raw short to int without scaling.
        /// </summary>
        public static int GetTinnitusLevelSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_level", channel);

        public static int GetTinnitusCurrentLevelSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_current_level", channel);

        /// <summary>
        /// These getters widen the raw short to double with no scaling, so a raw 3 comes back as
        /// 3.0.
        /// </summary>
        public static double GetTinnitusAmBitshiftsSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_am_bitshifts", channel);

        public static double GetTinnitusAmBlockCountAlphaSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_am_block_count_alpha", channel);

        public static double GetTinnitusAmBlockCountBetaSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_am_block_count_beta", channel);

        public static double GetTinnitusAmAttenuationAlphaSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_am_attenuation_alpha", channel);

        public static double GetTinnitusAmAttenuationBetaSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_am_attenuation_beta", channel);

        /// <summary>
        /// Flag read through FromBool.
        /// </summary>
        public static bool GetTinnitusNsEnableSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_ns_enable", channel).FromBool();

        /// <summary>
        /// Raw int[] buffer, not converted.
        /// </summary>
        public static int[] GetTinnitusNsBufferSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int[]>(variableSymbol, "tsg_ns_buffer", channel);

        /// <summary>
        /// Direction and index are returned as raw shorts.
        /// </summary>
        public static short GetTinnitusNsDirectionSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_ns_direction", channel);

        public static short GetTinnitusNsIndexSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "tsg_ns_index", channel);

        /// <summary>
        /// A 24-bit gain through FromFix24; the high and low gains below are 16-bit values through
        /// FromFix16.
        /// </summary>
        public static double GetTeleCoilNoiseGateGain(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<int>(variableSymbols, "tcng_gain", channel).FromFix24();

        public static double GetTeleCoilNoiseGateGainHigh(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "tcng_gain_high", channel).FromFix16();

        public static double GetTeleCoilNoiseGateGainLow(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "tcng_gain_low", channel).FromFix16();

        /// <summary>
        /// Returned raw as a short.
        /// </summary>
        public static short GetTeleCoilNoiseReductionEnable(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "tcnr_enable", channel);

        /// <summary>
        /// Converted with FromFix32 into a Vector.
        /// </summary>
        public static Vector GetTeleCoilNoiseReductionBufferPost(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<int[]>(variableSymbols, "tcnr_noise_buffer_post", channel).FromFix32().ToVector();

        /// <summary>
        /// Threshold converted with FromDSPdB.
        /// </summary>
        public static double GetTeleCoilNoiseReductionPowerThreshold(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "tcnr_power_threshold", channel).FromDSPdB();

        /// <summary>
        /// Both AFGC band arrays are returned raw.
        /// </summary>
        public static short[] GetAfgcIndexDiff(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "afgc_index_diff", channel);
        public static short[] GetAfgcNrOfOverlappingBands(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "afgc_nr_of_overlapping_bands", channel);

        /// <summary>
        /// Converted with FromDSPdB into a Vector.
        /// </summary>
        public static Vector GetAfgcXi(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short[]>(variableSymbol, "afgc_xi", channel).FromDSPdB().ToVector();

        /// <summary>
        /// Both directional arrays are converted with FromFix24 into double[].
        /// </summary>
        public static double[] GetAfgcDirMixNew(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "afgc_dir_mix_new", channel).FromFix24();        
        public static double[] GetAfgcDirGainMie(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "afgc_dir_gain_mie", channel).FromFix24();

        /// <summary>
        /// Loop gain and gain correction are converted with FromDSPdB into Vectors.
        /// </summary>
        public static Vector GetAfgcLoopGain(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "afgc_loop_gain", channel).FromDSPdB().ToVector();        
        public static Vector GetAfgcGainCorrection(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "afgc_gain_correction", channel).FromDSPdB().ToVector();

        /// <summary>
        /// Returns the raw configuration short.
        /// </summary>
        public static short GetAfgcMicConfiguration(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "afgc_mic_configuration", channel);

        /// <summary>
        /// Feature vector converted with FromFix16.
        /// </summary>
        public static double[] GetFtFeatureVector(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short[]>(firmwareVariables, "ft_features_vector", channel).FromFix16();

        /// <summary>
        /// Converted with FromDSPdB into a Vector.
        /// </summary>
        public static Vector GetPnrGainOut(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short[]>(variableSymbol, "pnr_gain_out", channel).FromDSPdB().ToVector();

        /// <summary>
        /// Converted with FromDSPdB into a Vector.
        /// </summary>
        public static Vector GetFtXnrXos(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short[]>(variableSymbol, "ft_xnr_xos", channel).FromDSPdB().ToVector();

        /// <summary>
        /// Turned into a Vector straight from the raw shorts, with no dB conversion, unlike its
        /// neighbours.
        /// </summary>
        public static Vector GetFtPseudoGainDepths(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short[]>(variableSymbol, "ft_pseudo_gain_depths", channel).ToVector();

        /// <summary>
        /// Returns the raw short.
        /// </summary>
        public static short GetSteeredPgd(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "steered_pgd", channel);

        /// <summary>
        /// The audio transmit flag uses the FromBool/ToBool pair for get and set.
        /// </summary>
        public static bool GetOsMiInterfaceAudioTxEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiInterfaceAudioTxEnabled", channel).FromBool();

        public static string SetOsMiInterfaceAudioTxEnabled(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "osMiInterfaceAudioTxEnabled", value.ToBool(), channel);

        /// <summary>
        /// The interface status getters from here down return raw shorts.
        /// </summary>
        public static short GetOsMiLinkLossDetected(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiLinkLossDetected", channel);

        public static short GetOsMiInterfaceSelectedProtocol(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiInterfaceSelectedProtocol", channel);

        public static short GetOsMiInterfaceAudioDelay(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiInterfaceAudioDelay", channel);

        public static short GetOsMiHwCalMiVersion(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiHwCalMiVersion", channel);

        public static short GetOsMiStatus(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiStatus", channel);

        public static short GetOsMiLinkStatus(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiLinkStatus", channel);

        public static short GetOsMiMasterMode(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiMasterMode", channel);

        public static short GetOsMiCntAdjustUpDown(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMiCntAdjustUpDown", channel);

        public static string SetOsBtleGnGainData(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, ushort[] value) => SetValue<ushort[]>(firmwareVariables, "osBTLEGNGainData", value, channel);

        public static short GetOsMiCalibrationStage(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "osMiCalStage", channel);

        /// <summary>
        /// Stream type written and read as a raw short.
        /// </summary>
        public static string SetOsMixInStreamType(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, short value) => SetValue<short>(firmwareVariables, "osMixInStreamType", value, channel);

        public static short GetOsMixInStreamType(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "osMixInStreamType", channel);

        /// <summary>
        /// The FromDSPdB result is cast to short, which truncates toward zero, so 12.7 becomes 12
        /// and -3.5 becomes -3. GetVxGainSymbolAsDouble keeps the fraction.
        /// </summary>
        public static short GetVxGainSymbol(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => (short)GetValue<short>(variableSymbol, "VX_Gain", channel).FromDSPdB();

        public static double GetVxGainSymbolAsDouble(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "VX_Gain", channel).FromDSPdB();

        /// <summary>
        /// Converted with FromDSPdB, not truncated.
        /// </summary>
        public static double GetNewVolume(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "VY_NewVolume", channel).FromDSPdB();

        /// <summary>
        /// Flag written through ToBool and read through FromBool.
        /// </summary>
        public static string SetSmartConnPresent(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel, bool value) => SetValue<short>(variableSymbol, "osIfSmartConnPresent", value.ToBool(), channel);

        public static bool GetSmartConnPresent(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "osIfSmartConnPresent", channel).FromBool();

        /// <summary>
        /// Wraps a fresh read of osIfRieData in an OsIfRieData. The array must have at least six
        /// elements, or the constructor throws.
        /// </summary>
        public static OsIfRieData GetOsIfRieData(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => new OsIfRieData(GetValue<short[]>(variableSymbols, "osIfRieData", channel));
        
        public static string SetMarieRecProductionOffset(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel, double value)
        {
            // Read-modify-write: the whole array is read so the other elements are written back
            // unchanged.
            var value1 = GetValue<short[]>(variableSymbol, "osIfRieData", channel);
            // Element 3 is the slot OsIfRieData reads as RecProductionOffset.
            value1[3] = ConversionsExtensions.ToDSPdB(value);

            // Writes the full array, including the elements that were not changed.
            return SetValue<short[]>(variableSymbol, "osIfRieData", value1, channel);
        }

        public static string SetMarieMicProductionOffset(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel, double value)
        {
            // Same read-modify-write as SetMarieRecProductionOffset, but for a different element.
            var value1 = GetValue<short[]>(variableSymbol, "osIfRieData", channel);
            // Element 2 is the slot OsIfRieData reads as MicProductionOffset.
            value1[2] = ConversionsExtensions.ToDSPdB(value);

            // Writes the whole array back.
            return SetValue<short[]>(variableSymbol, "osIfRieData", value1, channel);
        }
        /// <summary>
        /// Returns the raw index.
        /// </summary>
        public static short GetCurrentReceiverIndex(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "CurrentReceiverIndex", channel);

        /// <summary>
        /// Flag read through FromBool.
        /// </summary>
        public static bool GetHostConnected(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "VY_HostConnected", channel).FromBool();

        /// <summary>
        /// Reads VY_PresetNr and widens it to int.
        /// </summary>
        public static int GetPresetNumber(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "VY_PresetNr", channel);

        /// <summary>
        /// Writes osButtonDebug, not the VY_PresetNr symbol that GetPresetNumber reads. The value
        /// comes before the channel in the parameter list, and the log string is dropped.
        /// </summary>
        public static void SetPresetNumber(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel) => SetValue<short>(variableSymbols, "osButtonDebug", value, channel);

        /// <summary>
        /// The get and set for osNdp120FramesOk use the raw short.
        /// </summary>
        public static short GetOsNdp120FramesOk(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "osNdp120FramesOk", channel);

        public static void SetOsNdp120FramesOk(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel) => SetValue<short>(variableSymbols, "osNdp120FramesOk", value, channel);

        /// <summary>
        /// Both watermark getters return raw shorts.
        /// </summary>
        public static short GetOsNdp120ConsecutiveSkippedFramesWatermark(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "osNdp120ConsecutiveSkippedFramesWatermark", channel);

        public static short GetOsNdp120ConsecutiveMisalignedFramesWatermark(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "osNdp120ConsecutiveMisalignedFramesWatermark", channel);

        /// <summary>
        /// Writes a raw short and discards the log string.
        /// </summary>
        public static void SetOsLowBatTimeInLowBat(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel) => SetValue<short>(variableSymbols, "VY_osLowBatTimeInLowBat", value, channel);

        /// <summary>
        /// Returns the raw indicator.
        /// </summary>
        public static short GetBootIndicator(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "VX_BootIndicator", channel);

        /// <summary>
        /// The bool is written through ToBool, and the log string is discarded.
        /// </summary>
        public static void SetAppDownloaded(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, bool value, Channel channel) => SetValue<short>(variableSymbols, "osAppDownLoaded", value.ToBool(), channel);

        /// <summary>
        /// Writes the raw reset value.
        /// </summary>
        public static void SetOsIfAdlReset(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, short value, Channel channel) => SetValue<short>(variableSymbols, "osIfAdlReset", value, channel);

        /// <summary>
        /// The alpha and both microphone powers are converted with FromDSPdB.
        /// </summary>
        public static double GetWindNoiseReductionAlpha(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "wnr_alpha", channel).FromDSPdB();

        public static double GetWindNoiseReductionMic1Power(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "wnr_mic1pow", channel).FromDSPdB();

        public static double GetWindNoiseReductionMic2Power(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "wnr_mic2pow", channel).FromDSPdB();

        /// <summary>
        /// Flag read through FromBool.
        /// </summary>
        public static bool GetWindNoiseReductionOverMiEnabled(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "wnr_over_mi_enable", channel).FromBool();

        /// <summary>
        /// Converted with FromFix16.
        /// </summary>
        public static double GetMiWindNoiseMiTransmissionGain(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "mi_tx_gain", channel).FromFix16();

        /// <summary>
        /// Per-band gains converted with FromDSPdB into a Vector.
        /// </summary>
        public static Vector GetWindNoiseReductionGainPerBand(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short[]>(variableSymbol, "wnr_gain_bands", channel).FromDSPdB().ToVector();

        /// <summary>
        /// The set and get for the coefficients use the ToFix48/FromFix48 pair, and the get returns
        /// a Vector.
        /// </summary>
        public static string SetMicrophoneCloggingDetectionCoefficients(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, Vector value) => SetValue<long[]>(firmwareVariables, "mcd_iir_coeff", value.ToFix48(), channel);

        public static Vector GetMicrophoneCloggingDetectionCoefficients(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long[]>(variableSymbol, "mcd_iir_coeff", channel).FromFix48().ToVector();

        /// <summary>
        /// The min, max, clogged-threshold and tolerance setters take an int and encode it with
        /// ToDSPdB24; their getters decode with FromDSPdB24.
        /// </summary>
        public static string SetMicrophoneCloggingDetectionMinPower(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<int>(firmwareVariables, "mcd_min_mic_pow", value.ToDSPdB24(), channel);

        public static double GetMicrophoneCloggingDetectionMinPower(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int>(variableSymbol, "mcd_min_mic_pow", channel).FromDSPdB24();

        public static string SetMicrophoneCloggingDetectionMaxPower(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<int>(firmwareVariables, "mcd_max_mic_pow", value.ToDSPdB24(), channel);

        public static double GetMicrophoneCloggingDetectionMaxPower(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int>(variableSymbol, "mcd_max_mic_pow", channel).FromDSPdB24();

        /// <summary>
        /// A 64-bit power decoded with FromDSPdB48; there is no setter for it.
        /// </summary>
        public static double GetMicrophoneCloggingDetectionMaxInstantPower(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long>(variableSymbol, "mcd_max_pow", channel).FromDSPdB48();

        /// <summary>
        /// The slow and fast smoothing alphas use the ToFix48/FromFix48 pair.
        /// </summary>
        public static string SetMicrophoneCloggingDetectionsSmoothAlphaSlow(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "mcd_smooth_alpha_slow", value.ToFix48(), channel);

        public static double GetMicrophoneCloggingDetectionSmoothAlphaSlow(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long>(variableSymbol, "mcd_smooth_alpha_slow", channel).FromFix48();

        public static string SetMicrophoneCloggingDetectionSmoothAlphaFast(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "mcd_smooth_alpha_fast", value.ToFix48(), channel);

        public static double GetMicrophoneCloggingDetectionSmoothAlphaFast(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long>(variableSymbol, "mcd_smooth_alpha_fast", channel).FromFix48();

        public static string SetMicrophoneCloggingDetectionCloggedThreshold(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<int>(firmwareVariables, "mcd_clogged_threshold", value.ToDSPdB24(), channel);

        public static double GetMicrophoneCloggingDetectionCloggedThreshold(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int>(variableSymbol, "mcd_clogged_threshold", channel).FromDSPdB24();

        public static string SetMicrophoneCloggingDetectionPoincareTolerance(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, int value) => SetValue<int>(firmwareVariables, "mcd_poincare_tolerance", value.ToDSPdB24(), channel);

        public static double GetMicrophoneCloggingDetectionPoincareTolerance(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<int>(variableSymbol, "mcd_poincare_tolerance", channel).FromDSPdB24();

        /// <summary>
        /// The per-microphone and delta powers are all 64-bit values decoded with FromDSPdB48.
        /// </summary>
        public static double GetMicrophoneCloggingDetectionPowerMic1(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long>(variableSymbol, "mcd_pow_ch1", channel).FromDSPdB48();

        public static double GetMicrophoneCloggingDetectionPowerMic2(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long>(variableSymbol, "mcd_pow_ch2", channel).FromDSPdB48();

        public static double GetMicrophoneCloggingDetectionDelta(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long>(variableSymbol, "mcd_pow_diff", channel).FromDSPdB48();

        public static double GetMicrophoneCloggingDetectionSmoothDelta(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long>(variableSymbol, "mcd_pow_stsd", channel).FromDSPdB48();

        public static double GetMicrophoneCloggingDetectionLongTermSmoothDelta(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<long>(variableSymbol, "mcd_pow_ltsd", channel).FromDSPdB48();

        /// <summary>
        /// Encoded with ToDSPdB48, the inverse of the getter above. The log line shows no value
        /// because the stored type is long.
        /// </summary>
        public static string SetMicrophoneCloggingDetectionLongTermSmoothDelta(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<long>(firmwareVariables, "mcd_pow_ltsd", value.ToDSPdB48(), channel);

        /// <summary>
        /// Returns the raw status.
        /// </summary>
        public static short GetMicrophoneCloggingDetectionCloggedStatus(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "mcd_clogged_indication", channel);

        /// <summary>
        /// Both in-situ tone getters return raw shorts.
        /// </summary>
        public static short GetInSituToneDuration(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "insitu_duration", channel);

        public static short GetInSituToneFrequency(this ReadOnlyDictionary<string, VariableSymbol> variableSymbols, Channel channel) => GetValue<short>(variableSymbols, "insitu_frequency_index", channel);

        /// <summary>
        /// Enable flags written through ToBool.
        /// </summary>
        public static string SetOwnVoicePickupEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "ovp_enable", value.ToBool(), channel);

        /// <summary>
        /// The gain is encoded with ToDSPdB24 into an int.
        /// </summary>
        public static string SetOwnVoicePickupStaticGain(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, double value) => SetValue<int>(firmwareVariables, "ovp_static_gain", value.ToDSPdB24(), channel);

        public static string SetOwnVoicePickupTwoWaysEnable(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "ovp_2_way_streaming", value.ToBool(), channel);

        /// <summary>
        /// Takes element 2 of ovp_mpo_param and decodes it with FromDSPdB24.
        /// </summary>
        public static double GetOwnVoicePickupMpoPower(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int[]>(firmwareVariables, "ovp_mpo_param", channel)[2].FromDSPdB24();

        /// <summary>
        /// Decoded with FromDSPdB24.
        /// </summary>
        public static double GetOwnVoicePickupMpoGain(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<int>(firmwareVariables, "ovp_mpo_gain", channel).FromDSPdB24();
        
        /// <summary>
        /// Flag read through FromBool.
        /// </summary>
        public static bool GetOwnVoicePickupIsFading(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel) => GetValue<short>(firmwareVariables, "ovp_fading_active", channel).FromBool();

        /// <summary>
        /// Maps the two supported CodecType values to the raw codes written by
        /// SetCodecForLoopbackTest.
        /// </summary>
        private static readonly Dictionary<CodecType, short> CodecSetup = new Dictionary<CodecType, short>
        {
            { CodecType.Heimdall5, 14 },
            { CodecType.CODEC_LC3_16KHZ_10MS, 22 }
        };


        /// <summary>
        /// Writes either the fixed non-zero request word or 0; no other value is possible.
        /// </summary>
        public static string SetCodecLoopbackTest(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "codec_loopback_request", (short)(value ? 0x21DE : 0x0000), channel);

        /// <summary>
        /// A CodecType that is not in CodecSetup throws KeyNotFoundException from the lookup,
        /// before anything is written.
        /// </summary>
        public static string SetCodecForLoopbackTest(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, CodecType value) => SetValue<short>(firmwareVariables, "codec_lb_test", CodecSetup[value], channel);

        /// <summary>
        /// Writes the raw short.
        /// </summary>
        public static string SetCodecQuantizeLoudness(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, short value) => SetValue<short>(firmwareVariables, "sh_loudness", value, channel);

        /// <summary>
        /// The flag is written through ToBool.
        /// </summary>
        public static string SetCodecLoopbackTestLegacy(this ReadOnlyDictionary<string, VariableSymbol> firmwareVariables, Channel channel, bool value) => SetValue<short>(firmwareVariables, "mfi_loopback_request", value.ToBool(), channel);

        /// <summary>
        /// Converted with FromDSPdB.
        /// </summary>
        public static double GetActualMpoKnee(this ReadOnlyDictionary<string, VariableSymbol> variableSymbol, Channel channel) => GetValue<short>(variableSymbol, "mpo_actual_knee", channel).FromDSPdB();
        
        //Generic handling
        public static string SetValue<T>(IDictionary<string, VariableSymbol> variableSymbols, string prop, T value, Channel channel, string printFormat = "")
        {
            // Value is assigned before Write, so if Write throws, the symbol still holds the new
            // value.
            variableSymbols[prop].Value = value;
            // Write sends the symbol to the given channel; every typed setter in the class goes
            // through here.
            variableSymbols[prop].Write(channel);

            return $"{prop} = {value.ToDocString(printFormat)}";
        }

        public static T GetValue<T>(IDictionary<string, VariableSymbol> variableSymbols, string prop, Channel channel)
        {
            // An unknown name throws KeyNotFoundException here, before any channel access.
            var symbol = variableSymbols[prop];
            // Read refreshes the symbol through the channel before its Value is cast.
            symbol.Read(channel);

            // The cast is an unbox for value types, so T must match the runtime type exactly. If
            // Value holds a boxed short, GetValue<int> throws InvalidCastException instead of
            // widening.
            return (T)symbol.Value;
        }

        public static T GetValue<T>(IDictionary<string, VariableSymbol> variableSymbols, string prop, int index, Channel channel)
        {
            // Same lookup-and-read as the scalar overload, but only one element is returned.
            var symbol = variableSymbols[prop];
            // The whole symbol is read even though only one element is needed.
            symbol.Read(channel);
            // Value must be an Array. Array.GetValue throws IndexOutOfRangeException for an index
            // outside the array, and the element is then unboxed to T.
            return (T)((Array)symbol.Value).GetValue(index);
        }

		/// <summary>
		/// Bypasses the symbol's Read and Value. It fills a new array straight from the channel, so
		/// the symbol's Value is left unchanged.
		/// </summary>
		public static long[] GetValue(IDictionary<string, VariableSymbol> variableSymbols, string prop, Channel channel, int length)
		{
			// Only the memory space and address of the symbol are used.
			var symbol = variableSymbols[prop];
			// The buffer size is set by the caller's length, not by the symbol's own size.
			var LInt = new long[length];
			// Passes the memory space name, the address, the new buffer, start offset 0 and length
			// to channel.Read.
			channel.Read(symbol.MemorySpace.ToString(), symbol.Address, LInt, 0, length);
			return LInt;
		}

		/// <summary>
		/// A snapshot built from one read of osIfRieData. Its public fields can be changed, but
		/// changes are not written back; use the SetMarie… setters for that.
		/// </summary>
		public class OsIfRieData
        {
            /// <summary>
            /// Expects at least six elements. Indexes 0 to 5 map to status, type, the two offsets,
            /// safe power and power level.
            /// </summary>
            public OsIfRieData(IReadOnlyList<short> value)
            {
                // Casting an out-of-range raw value to the enum does not throw; the result is
                // simply an unnamed DetectedStatus value.
                RieDetectedStatus = (OsIfRieData.DetectedStatus)value[0];
                // The (byte) cast keeps the low 8 bits before the ReceiverType conversion, so
                // 0x0103 becomes 3.
                RieType = (ReceiverType)(byte)value[1];
                // Elements 2 and 3 are the same slots that SetMarieMicProductionOffset and
                // SetMarieRecProductionOffset write.
                MicProductionOffset = ConversionsExtensions.FromDSPdB(value[2]);
                RecProductionOffset = ConversionsExtensions.FromDSPdB(value[3]);
                // Element 4 is decoded with FromDSPdB like the offsets.
                SafePower = ConversionsExtensions.FromDSPdB(value[4]);
                // As with RieType, only the low 8 bits reach the PowerLevel conversion.
                PowerLevel = (PowerLevel)(byte)value[5];
            }

            public OsIfRieData.DetectedStatus RieDetectedStatus;

            public ReceiverType RieType;

            public double MicProductionOffset;

            public double RecProductionOffset;

            public double SafePower;

            public PowerLevel PowerLevel;

            /// <summary>
            /// Raw values 0, 1 and 2 map in declaration order to Success, Failed and Muted.
            /// </summary>
            public enum DetectedStatus
            {
                Success,
                Failed,
                Muted
            }
        }

        /// <summary>
        /// Turns a written value into the text after "name = " in SetValue's result, using the
        /// invariant culture so the output does not depend on locale.
        /// </summary>
        private static string ToDocString(this object value, string format)
        {
            /*Order of types is important*/
            if (value is string stringValue) return stringValue;
            // With an empty format the raw short is printed. Otherwise it is passed through
            // FromFix16 and formatted with the given format string.
            if (value is short shortValue) return format == "" ? shortValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : shortValue.FromFix16().ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            // Same rule for int, using FromFix24 when a format is given.
            if (value is int intValue) return format == "" ? intValue.ToString(System.Globalization.CultureInfo.InvariantCulture) : intValue.FromFix24().ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            // Doubles ignore the format and print in full invariant form.
            if (value is double doubleValue) return doubleValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Vectors and double arrays are printed with ToMatlabString.
            if (value is Vector vectorValue) return vectorValue.ToMatlabString();
            if (value is double[] doubleArray) return ((Vector)doubleArray).ToMatlabString();
            // Integer arrays are printed as their raw values turned into doubles, with no
            // fixed-point conversion.
            if (value is int[] intArray) return ((Vector)intArray.Select(Convert.ToDouble).ToArray()).ToMatlabString();
            if (value is short[] shortArray) return ((Vector)shortArray.Select(Convert.ToDouble).ToArray()).ToMatlabString();
            // Used for long, long[], ushort[], null and any other unlisted type, so such writes
            // log an empty value.
            return string.Empty;
        }

        #region enums
        //Order of the enum follows can be changed and the order in the Blackboard list of symbols must follow.
        //Dedicated enums helps preventing invalid index
        #region Auto Steering
        private enum AutoSteeringFeatureType
        {
            /// <summary>
            /// Positions 0 to 6 in as_features. Only RearFacingCardioidPowerLow (5) and
            /// RearFacingCardioidPowerHigh (6) are used here, and reordering the members shifts
            /// them.
            /// </summary>
            DiscreteNoise,
            DiscreteSpeech,
            DiscreteRearSpeech,
            BinauralSwitch,
            SpeechDominance,
            RearFacingCardioidPowerLow,
            RearFacingCardioidPowerHigh
        }
        #endregion

        #region FD and IAD
        private enum BoostedMicNoiseSteeringStatic
        {
            /// <summary>
            /// Positions 0 to 5 in the BMNS static arrays. Every getter here uses SteeringFactor,
            /// which is 2.
            /// </summary>
            LargeInpNonStnDoNotGoToDirCnt,
            SteeringFactorAttCntNotUsed,
            SteeringFactor,
            SteeringFactorMinTcAtt,
            SteeringFactorMinTcRel,
            SteeringFactorMinTcRelIncr
        }

        private enum IadAdaptionInhibitionControlSettings
        {
            /// <summary>
            /// Positions 0 to 6 in iad_ai_ctrl_vars. GetBeamWidthThreshold uses DoaThreshold, which
            /// is 5.
            /// </summary>
            DoaFprM1,
            DoaAttack,
            DoaRelease,
            DoaDeltaStepSize,
            DoaOriginalStepSize,
            DoaThreshold,
            DoaThresholdUp
        }

        #endregion

        #endregion
    }
}
