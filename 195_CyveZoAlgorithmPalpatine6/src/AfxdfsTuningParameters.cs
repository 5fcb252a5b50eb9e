/*
 * Works out the tuning values for two LMS adaptive filters, a decorrelation filter and a feedback
 * filter, and packs them with related adaptive-filter settings into a DSP command. Each tuned
 * value has a configured base property, an offset-rule table and an "Offseted" result property.
 * GetOffsetString first builds a semicolon-separated token string from the calibration setup,
 * input mode, selected DFS mode and mechanical platform. Each transformation then passes a base
 * value and that token string to its rule table's ApplyOffsetTo. The encoder converts the offset
 * results to 16-bit fixed-point words and returns them as one payload, so the token string and
 * offset values must exist before encoding.
 */
using System;
using System.Linq;

using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    // Holds the token string produced by GetOffsetString; the rule defaults below key on those
    // same tokens, joined with '&', such as AfxSlow, InitFreeOff and MusicModeOff.
    [Property("ChosenOffsetOptions", typeof(string), DefaultValue = "")]

    [Property("DecorrelationFilter.LMS.GradientStepSize", typeof(double), FromConfiguration = true, DefaultValue = 0.02, Description = "Min:0,Max:1")]
    [Property("DecorrelationFilter.LMS.GradientStepSizeOffseted", typeof(double), MinValue = 0, MaxValue = 1)]
    [Property("DecorrelationFilter.LMS.Leak", typeof(double), FromConfiguration = true, DefaultValue = 0.0, Description = "Min:0,Max:1")]
    [Property("DecorrelationFilter.LMS.LeakOffseted", typeof(double), MinValue = 0, MaxValue = 1)]
    [Property("DecorrelationFilter.LMS.Clamp", typeof(double), FromConfiguration = true, DefaultValue = 1.3, Description = "Min:0,Max:50")]
    [Property("DecorrelationFilter.LMS.ClampOffseted", typeof(double), MinValue = 0, MaxValue = 50)]
    [Property("DecorrelationFilter.LMS.MaxGradientStepSize", typeof(double), FromConfiguration = true, DefaultValue = 0.03, Description = "Min:0,Max:1")]
    [Property("DecorrelationFilter.LMS.MaxGradientStepSizeOffseted", typeof(double), MinValue = 0, MaxValue = 1)]
    [Property("DecorrelationFilter.LMS.MinGradientStepSize", typeof(double), FromConfiguration = true, DefaultValue = 0.0, Description = "Min:0,Max:1")]
    [Property("DecorrelationFilter.LMS.MinGradientStepSizeOffseted", typeof(double), MinValue = 0, MaxValue = 1)]

    [Property("OffsetRulesDecorrGradientStepSize", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "", Description = "Linear, the offset will be multiply to the default")]
    [Property("OffsetRulesDecorrLeak", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "{RemoteMic:0.005}", Description = "Linear, the offset will be Addition to the default")]
    [Property("OffsetRulesDecorrClamp", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "{AfxFast:*3.846154;AfxMedium:*7.692308;AfxSlow&InitFreeOff&MusicModeOff:*10.76923}", Description = "Linear, the offset will be multiply to the default")]
    [Property("OffsetRulesDecorrMaxGradientStepSize", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "", Description = "Linear, Addition for Offset")]
    [Property("OffsetRulesDecorrMinGradientStepSize", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "", Description = "Linear, Addition for Offset")]

    [Property("FeedbackFilter.LMS.MaxGradientStepSize", typeof(double), FromConfiguration = true, DefaultValue = 0.03, Description = "Min:0,Max:1")]
    [Property("FeedbackFilter.LMS.MaxGradientStepSizeOffseted", typeof(double), MinValue = 0, MaxValue = 1)]
    [Property("FeedbackFilter.LMS.MinGradientStepSize", typeof(double), FromConfiguration = true, DefaultValue = 0.001, Description = "Min:0,Max:1")]
    [Property("FeedbackFilter.LMS.MinGradientStepSizeOffseted", typeof(double), MinValue = 0, MaxValue = 1)]
    [Property("FeedbackFilter.LMS.GradientStepSizeMu0", typeof(double), FromConfiguration = true, DefaultValue = -20.0, Description = "Min:-60,Max:1")]
    [Property("FeedbackFilter.LMS.GradientStepSizeMu0Offseted", typeof(double), MinValue = -60, MaxValue = 1)]
    [Property("FeedbackFilter.LMS.GradientStepSizeMu1", typeof(double), FromConfiguration = true, DefaultValue = 0.75, Description = "Min:0,Max:1")]
    [Property("FeedbackFilter.LMS.GradientStepSizeMu1Offseted", typeof(double), MinValue = 0, MaxValue = 1)]
    [Property("FeedbackFilter.LMS.Leak", typeof(double), FromConfiguration = true, DefaultValue = 0.001, Description = "Min:0,Max:1")]
    [Property("FeedbackFilter.LMS.LeakOffseted", typeof(double), MinValue = 0, MaxValue = 1)]
    [Property("FeedbackFilter.LMS.Clamp", typeof(double), FromConfiguration = true, DefaultValue = 10.0, Description = "Min:0,Max:256")]
    [Property("FeedbackFilter.LMS.ClampOffseted", typeof(double), MinValue = 0, MaxValue = 256)]

    [Property("OffsetRulesFeedbackMu0", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "{AfxSlow&MusicModeOff&InitFreeOff:-5;AfxMedium:-3;MusicModeOn:-15}", Description = "unit in dB")]
    [Property("OffsetRulesFeedbackMu1", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "", Description = "Linear")]
    [Property("OffsetRulesFeedbackClamp", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "{InitFreeOff&MusicModeOff:*12.8;MusicModeOn:*0.7}", Description = "Linear")]
    [Property("OffsetRulesFeedbackLeak", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "", Description = "Linear")]
    [Property("OffsetRulesFeedbackMaxGradientStepSize", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "{AfxFast:*1.666667;MusicModeOn:*0.666667}", Description = "Linear")]
    [Property("OffsetRulesFeedbackMinGradientStepSize", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "{AfxMedium:*3;AfxFast:*5;MusicModeOn:*0.5}", Description = "Linear")]

    public class AfxdfsTuningParameters : BlackboardComponent
    {
        // The property names line up one-to-one, in order, with the 26 parameters of the method
        // below.
        [PropertyEncoder(
            "Afxdfs.ParametersCommandId",
            "DecorrelationFilter.LMS.GradientStepSizeOffseted",
            "DecorrelationFilter.LMS.LeakOffseted",
            "DecorrelationFilter.LMS.ClampOffseted",
            "FeedbackFilter.LMS.GradientStepSizeMu0Offseted",
            "FeedbackFilter.LMS.GradientStepSizeMu1Offseted",
            "FeedbackFilter.LMS.LeakOffseted",
            "FeedbackFilter.LMS.ClampOffseted",
            "DecorrelationFilter.LMS.MaxGradientStepSizeOffseted",
            "DecorrelationFilter.LMS.MinGradientStepSizeOffseted",
            "FeedbackFilter.LMS.MaxGradientStepSizeOffseted",
            "FeedbackFilter.LMS.MinGradientStepSizeOffseted",
            "Afxdfs.Interleave.Enable",
            "Afxdfs.ClampSumScale",
            "Afxdfs.Upscale",
            "Afxdfs.SignalModelOrder",
            "Afxdfs.Feedback.FilterOrder",
            "Afxdfs.Feedback.FilterOrder",
            "DfsInitialization.NumberOfZerosInModeller",
            "DfsInitialization.NumberOfPolesInModeller",
            "DfsInitialization.NumberOfZerosRearInModeller",
            "Afgc.FeatureScaleOffseted",
            "AdaptiveRef.InterleaveOffseted",
            "AdaptiveRef.ForgettingFactorOffseted",
            "AdaptiveRef.ClampOffseted",
            "Afxdfs.EnableRecipe")]
        public static DspCommand AfxdfsDecorrelationTunningParameterEncoder(
            short afxdfs_ParametersCommandId,
            double decorrelationFilter_LMS_GradientStepSizeOffseted,
            double decorrelationFilter_LMS_LeakOffseted,
            double decorrelationFilter_LMS_ClampOffseted,
            double feedbackFilter_LMS_GradientStepSizeMu0Offseted,
            double feedbackFilter_LMS_GradientStepSizeMu1Offseted,
            double feedbackFilter_LMS_LeakOffseted,
            double feedbackFilter_LMS_ClampOffseted,
            double decorrelationFilter_LMS_MaxGradientStepSizeOffseted,
            double decorrelationFilter_LMS_MinGradientStepSizeOffseted,
            double feedbackFilter_LMS_MaxGradientStepSizeOffseted,
            double feedbackFilter_LMS_MinGradientStepSizeOffseted,
            bool afxdfs_Interleave_Enable,
            int afxdfs_ClampSumScale,
            int afxdfs_Upscale,
            int afxdfs_SignalModelOrder,
            int afxdfs_FeedbackModelOrderFront,
            int afxdfs_FeedbackModelOrderRear,
            int dfsInitialization_NumberOfZerosInModeller,
            int dfsInitialization_NumberOfPolesInModeller,
            int dfsInitialization_NumberOfZerosRearInModeller,
            int afgc_FeatureScaleOffseted,
            short adaptiveRef_InterleaveOffseted,
            short adaptiveRef_ForgettingFactorOffseted,
            short adaptiveRef_ClampOffseted,
            string afxdfs_EnableRecipe)
        {
            // Stays empty when the recipe is "Off", so the command is still sent, but with no
            // payload words.
            short[] payload = new short[0];

            // string.Compare is case-sensitive and treats null as less than any string, so null,
            // "off" or any value other than exactly "Off" builds the full payload.
            if (string.Compare(afxdfs_EnableRecipe, "Off") != 0)
            {
                //DecorrelationFilter
                var decorrelationDspStepSize = decorrelationFilter_LMS_GradientStepSizeOffseted >= 0
                    ? unchecked((short)(0))
                    : unchecked(((short)ushort.MaxValue));
                // Together with the sign word above (0 for a non-negative value, -1 for a negative
                // one), this keeps only the upper 16 bits of the 32-bit fixed-point value; shift
                // binds tighter than &, so a raw 0x00051EB8 gives 0x0005 and the low half is
                // dropped.
                var decorrelationDspStepSize2 = unchecked((short)(Conversions.Double2SFix32(decorrelationFilter_LMS_GradientStepSizeOffseted) >> 16 & 0xFFFF));
                // Same sign-word pattern as the step size: 0x0000 for a leak of zero or more,
                // 0xFFFF for a negative leak.
                var decorrelationDspLeak = decorrelationFilter_LMS_LeakOffseted >= 0
                    ? unchecked((short)(0))
                    : unchecked(((short)ushort.MaxValue));
                // Upper 16 bits of the fixed-point leak; the low 16 bits are not sent.
                var decorrelationDspLeak2 = unchecked((short)(Conversions.Double2SFix32(decorrelationFilter_LMS_LeakOffseted) >> 16 & 0xFFFF));


                // Passing 1 as upscale means only ClampSumScale divides the decorrelation clamp,
                // unlike the feedback clamp below, which is also divided by Upscale.
                var decorrelationDspClamp = LogBReference(decorrelationFilter_LMS_ClampOffseted, 1, afxdfs_ClampSumScale);


                //FeedbackFilter
                feedbackFilter_LMS_GradientStepSizeMu0Offseted = Math.Pow(10, feedbackFilter_LMS_GradientStepSizeMu0Offseted / 20) / Math.Pow(2, 16) /
                    afxdfs_Upscale;

                // Mu0 has just been turned from dB into a linear step and scaled down by 2^16 and
                // Upscale; for -20 dB and Upscale 1 that is 0.1 / 65536, about 1.53e-6. The
                // parameter itself is overwritten, so every later use sees the linear value.
                var feedbackDspStepSize = unchecked((short)(Conversions.Double2SFix32(feedbackFilter_LMS_GradientStepSizeMu0Offseted) >> 16 & 0xFFFF));
                // Unlike the decorrelation values, both the high and the low word of Mu0 are sent,
                // keeping all 32 bits of precision.
                var feedbackDspStepSize2 = unchecked((short)(Conversions.Double2SFix32(feedbackFilter_LMS_GradientStepSizeMu0Offseted) & 0xFFFF));
                // Mu1 gets no dB conversion or scaling; its fixed-point value is split straight
                // into a high word here and a low word on the next line.
                var feedbackDspStepSize3 = unchecked((short)(Conversions.Double2SFix32(feedbackFilter_LMS_GradientStepSizeMu1Offseted) >> 16 & 0xFFFF));
                var feedbackDspStepSize4 = unchecked((short)(Conversions.Double2SFix32(feedbackFilter_LMS_GradientStepSizeMu1Offseted) & 0xFFFF));
                // Sign word for the feedback leak, built the same way as the decorrelation leak: 0
                // when non-negative, -1 when negative.
                var feedbackDspLeak = feedbackFilter_LMS_LeakOffseted >= 0
                    ? unchecked((short)(0))
                    : unchecked(((short)ushort.MaxValue));
                var feedbackDspLeak2 = unchecked((short)(Conversions.Double2SFix32(feedbackFilter_LMS_LeakOffseted) >> 16 & 0xFFFF));
                // The feedback clamp is divided by Upscale times ClampSumScale before the log
                // conversion.
                var feedbackDspClamp = LogBReference(feedbackFilter_LMS_ClampOffseted, afxdfs_Upscale, afxdfs_ClampSumScale);

                // In SW7.0, the calculation of minimumStepSize and maximumStepSize must divide upscale
                var maximumStepSize_Q = feedbackFilter_LMS_MaxGradientStepSizeOffseted.ToFix();
                // ToFix results end up in a short[] array initializer, so they are at most 16-bit
                // values.
                var minimumStepSize_Q = feedbackFilter_LMS_MinGradientStepSizeOffseted.ToFix();
                // Integer division by Upscale truncates toward zero; for example, a fixed-point
                // value of 983 with Upscale 4 gives 245.
                var feedbackDspMaxStepSize = unchecked((short)(maximumStepSize_Q / afxdfs_Upscale));
                var feedbackDspMinStepSize = unchecked((short)(minimumStepSize_Q / afxdfs_Upscale));

                // The decorrelation limits go into the payload directly, without the Upscale
                // division the feedback limits get.
                var decorrelationDspMaxStepSize = decorrelationFilter_LMS_MaxGradientStepSizeOffseted.ToFix();
                var decorrelationDspMinStepSize = decorrelationFilter_LMS_MinGradientStepSizeOffseted.ToFix();


                // Word positions are fixed by this initializer: 29 words in all, starting with the
                // constant 23. Interleave becomes the pair (1, -1) when enabled and (0, 1) when
                // not. Poles are written before zeros, the reverse of the parameter order. The
                // AFGC feature scale is converted from dB through a float.
                payload = new[]
                {
                (short) 23
                , decorrelationDspStepSize
                , decorrelationDspStepSize2
                , decorrelationDspLeak
                , decorrelationDspLeak2
                , decorrelationDspClamp
                , feedbackDspStepSize
                , feedbackDspStepSize2
                , feedbackDspStepSize3
                , feedbackDspStepSize4
                , feedbackDspLeak
                , feedbackDspLeak2
                , feedbackDspClamp
                , decorrelationDspMaxStepSize
                , decorrelationDspMinStepSize
                , feedbackDspMaxStepSize
                , feedbackDspMinStepSize,
                (short) (afxdfs_Interleave_Enable ? 1 : 0),
                (afxdfs_Interleave_Enable ? (short) -1 : (short) 1),
                (short) afxdfs_SignalModelOrder,
                (short) afxdfs_FeedbackModelOrderFront,
                (short) afxdfs_FeedbackModelOrderRear,
                (short) dfsInitialization_NumberOfPolesInModeller,
                (short) dfsInitialization_NumberOfZerosInModeller,
                (short) dfsInitialization_NumberOfZerosRearInModeller,
                Conversions.Db2DspDb((float)afgc_FeatureScaleOffseted),
                adaptiveRef_InterleaveOffseted,
                adaptiveRef_ForgettingFactorOffseted,
                adaptiveRef_ClampOffseted
                };
            }

            // The command id comes from configuration; the payload has either all 29 words or
            // none.
            return new DspCommand(afxdfs_ParametersCommandId, true, payload);
        }

        #region Transformations

        // ApplyOffsetTo combines the base step size with the rules that match the chosen option
        // tokens; the result stays within the 0 to 1 range declared for the Offseted property.
        [PropertyTransformation]
        public static void DecorrelationFilterLMSGradientStepSizeTransformation(string chosenOffsetOptions,
            double decorrelationFilter_LMS_GradientStepSize,
            ParameterOffsets offsetRulesDecorrGradientStepSize,
            out double decorrelationFilter_LMS_GradientStepSizeOffseted)
        {
            decorrelationFilter_LMS_GradientStepSizeOffseted =
                offsetRulesDecorrGradientStepSize.ApplyOffsetTo(decorrelationFilter_LMS_GradientStepSize,
                    chosenOffsetOptions);
        }

        // The base leak comes from configuration, and the default rule table holds one entry keyed
        // on RemoteMic.
        [PropertyTransformation]
        public static void DecorrelationFilterLMSLeakTransformation(string chosenOffsetOptions,
            double decorrelationFilter_LMS_Leak,
            ParameterOffsets offsetRulesDecorrLeak,
            out double decorrelationFilter_LMS_LeakOffseted)
        {
            decorrelationFilter_LMS_LeakOffseted =
                offsetRulesDecorrLeak.ApplyOffsetTo(decorrelationFilter_LMS_Leak, chosenOffsetOptions);
        }

        // The default rules scale this clamp differently for AfxFast, AfxMedium, and AfxSlow with
        // init-free and music mode both off; the encoder then converts the result with
        // LogBReference.
        [PropertyTransformation]
        public static void DecorrelationFilterLMSClampTransformation(string chosenOffsetOptions,
            double decorrelationFilter_LMS_Clamp,
            ParameterOffsets offsetRulesDecorrClamp,
            out double decorrelationFilter_LMS_ClampOffseted)
        {
            decorrelationFilter_LMS_ClampOffseted =
                offsetRulesDecorrClamp.ApplyOffsetTo(decorrelationFilter_LMS_Clamp, chosenOffsetOptions);
        }

        // Minimum decorrelation step size after offsets; the encoder sends it through ToFix
        // without further scaling.
        [PropertyTransformation]
        public static void DecorrelationFilterLMSMinGradientStepSizeTransformation(string chosenOffsetOptions,
            double decorrelationFilter_LMS_MinGradientStepSize,
            ParameterOffsets offsetRulesDecorrMinGradientStepSize,
            out double decorrelationFilter_LMS_MinGradientStepSizeOffseted)
        {
            decorrelationFilter_LMS_MinGradientStepSizeOffseted =
                offsetRulesDecorrMinGradientStepSize.ApplyOffsetTo(decorrelationFilter_LMS_MinGradientStepSize,
                    chosenOffsetOptions);
        }

        // Maximum decorrelation step size after offsets; the encoder sends it through ToFix
        // without further scaling.
        [PropertyTransformation]
        public static void DecorrelationFilterLMSMaxGradientStepSizeTransformation(string chosenOffsetOptions,
            double decorrelationFilter_LMS_MaxGradientStepSize,
            ParameterOffsets offsetRulesDecorrMaxGradientStepSize,
            out double decorrelationFilter_LMS_MaxGradientStepSizeOffseted)
        {
            decorrelationFilter_LMS_MaxGradientStepSizeOffseted =
                offsetRulesDecorrMaxGradientStepSize.ApplyOffsetTo(decorrelationFilter_LMS_MaxGradientStepSize,
                    chosenOffsetOptions);
        }

        // Mu0 and its offset rules are in dB (default -20), so the result is still in dB; the
        // encoder turns it into a linear step.
        [PropertyTransformation]
        public static void FeedbackFilterLMSGradientStepSizeMu0Transformation(string chosenOffsetOptions,
            double feedbackFilter_LMS_GradientStepSizeMu0,
            ParameterOffsets offsetRulesFeedbackMu0,
            out double feedbackFilter_LMS_GradientStepSizeMu0Offseted)
        {
            feedbackFilter_LMS_GradientStepSizeMu0Offseted =
                offsetRulesFeedbackMu0.ApplyOffsetTo(feedbackFilter_LMS_GradientStepSizeMu0, chosenOffsetOptions);
        }

        // Mu1 is linear; the encoder splits the result into two 16-bit words without scaling it.
        [PropertyTransformation]
        public static void FeedbackFilterLMSGradientStepSizeMu1Transformation(string chosenOffsetOptions,
            double feedbackFilter_LMS_GradientStepSizeMu1,
            ParameterOffsets offsetRulesFeedbackMu1,
            out double feedbackFilter_LMS_GradientStepSizeMu1Offseted)
        {
            feedbackFilter_LMS_GradientStepSizeMu1Offseted =
                offsetRulesFeedbackMu1.ApplyOffsetTo(feedbackFilter_LMS_GradientStepSizeMu1, chosenOffsetOptions);
        }

        // The result is a linear clamp; the encoder divides it by Upscale and ClampSumScale inside
        // LogBReference.
        [PropertyTransformation]
        public static void FeedbackFilterLMSClampTransformation(string chosenOffsetOptions,
            int afxdfs_Upscale,
            int afxdfs_ClampSumScale,
            double feedbackFilter_LMS_Clamp,
            ParameterOffsets offsetRulesFeedbackClamp,
            out double feedbackFilter_LMS_ClampOffseted)
        {
            feedbackFilter_LMS_ClampOffseted =
                offsetRulesFeedbackClamp.ApplyOffsetTo(feedbackFilter_LMS_Clamp, chosenOffsetOptions);
        }

        // Feedback leak after offsets; the encoder sends its sign word and upper 16 bits.
        [PropertyTransformation]
        public static void FeedbackFilterLMSLeakTransformation(string chosenOffsetOptions,
            double feedbackFilter_LMS_Leak,
            ParameterOffsets offsetRulesFeedbackLeak,
            out double feedbackFilter_LMS_LeakOffseted)
        {
            feedbackFilter_LMS_LeakOffseted =
                offsetRulesFeedbackLeak.ApplyOffsetTo(feedbackFilter_LMS_Leak, chosenOffsetOptions);
        }

        // The encoder divides this result's fixed-point form by Upscale.
        [PropertyTransformation]
        public static void feedbackFilterLMSMaxGradientStepSizeTransformation(string chosenOffsetOptions,
            double feedbackFilter_LMS_MaxGradientStepSize,
            ParameterOffsets offsetRulesFeedbackMaxGradientStepSize,
            out double feedbackFilter_LMS_MaxGradientStepSizeOffseted)
        {
            feedbackFilter_LMS_MaxGradientStepSizeOffseted =
                offsetRulesFeedbackMaxGradientStepSize.ApplyOffsetTo(feedbackFilter_LMS_MaxGradientStepSize,
                    chosenOffsetOptions);
        }

        // The encoder divides this result's fixed-point form by Upscale, as it does for the
        // maximum.
        [PropertyTransformation]
        public static void feedbackFilterLMSMinGradientStepSizeTransformation(string chosenOffsetOptions,
            double feedbackFilter_LMS_MinGradientStepSize,
            ParameterOffsets offsetRulesFeedbackMinGradientStepSize,
            out double feedbackFilter_LMS_MinGradientStepSizeOffseted)
        {
            feedbackFilter_LMS_MinGradientStepSizeOffseted =
                offsetRulesFeedbackMinGradientStepSize.ApplyOffsetTo(feedbackFilter_LMS_MinGradientStepSize,
                    chosenOffsetOptions);
        }
        #endregion

        #region Private Methods

        // Turns a linear clamp into a logarithmic 16-bit reference. For example, clamp 1.3,
        // upscale 1 and clampSumScale 2 give 0.65, which is -1.871 dB, then -79.82, then 8112.18,
        // and 8112 after the cast.
        private static short LogBReference(double clamp, int upscale, int clampSumScale)
        {
            // The two ints are multiplied first, and the double clamp is then divided by that
            // product.
            var reference = clamp / (upscale * clampSumScale);

            // Logarithm base B calculation by changing the base to 10.
            reference = 10 * Math.Log10(reference);
            // Rescales dB into steps of 3/128 dB.
            reference = reference * 128.0 / 3.0;
            // Moves the scale so that a ratio of 1 (0 dB) lands at 8192; smaller ratios fall below
            // it.
            reference = reference + 8192;

            // The cast truncates toward zero, and Math.Min caps the result at 8191, so any ratio
            // of 1 or more yields 8191.
            return Math.Min((short)(float)reference, (short)8191);
        }

        // The result has six tokens, each followed by ';', for example
        // "Open;Omni;AfxFast;InitFreeOff;MusicModeOff;P1;" where the last token is the platform
        // text as given.
        [PropertyTransformation]
        public static void GetOffsetString(string deviceCalibrationSetup, string afxdfs_ShadowMode,
            DfsMode[] dfs_Modes, string inputMode, string mechanicalPlatform, out string chosenOffsetOptions)
        {
            // A null or empty calibration setup throws ArgumentException before any other input is
            // read.
            if (string.IsNullOrEmpty(deviceCalibrationSetup))
                throw new ArgumentException("Wrong DeviceCalibrationSetup when building offset for AFX properties!");

            var offsetOptionString = "";

            // An input mode that CheckInputMode reports as Unknown is treated as Omni.
            DfsEnableMode.InputType inputType = DfsEnableMode.CheckInputMode(inputMode);
            if (inputType == DfsEnableMode.InputType.Unknown)
                inputType = DfsEnableMode.InputType.Omni;

            // Single throws InvalidOperationException unless exactly one mode's Name matches the
            // shadow mode, using case-sensitive ordinal comparison.
            var selectedMode = dfs_Modes.Single(s => s.Name.Equals(afxdfs_ShadowMode));

            // The tokens are always appended in this order: open/close, input type, speed,
            // init-free, music mode, platform.
            offsetOptionString = offsetOptionString + GetOpenCloseString(deviceCalibrationSetup) + ";";
            offsetOptionString = offsetOptionString + GetOmniDualOffsetString(inputType) + ";";
            offsetOptionString = offsetOptionString + GetAdaptionSpeedOffsetString(selectedMode) + ";";
            offsetOptionString = offsetOptionString + GetInitFreeOffsetString(selectedMode) + ";";
            offsetOptionString = offsetOptionString + GetMusicModeOffsetString(selectedMode) + ";";
            offsetOptionString = offsetOptionString + GetMechanicalPlatformString(mechanicalPlatform) + ";";

            chosenOffsetOptions = offsetOptionString;
        }

        // Music mode token; the OffsetRulesFeedbackMu0 and OffsetRulesFeedbackClamp defaults use
        // both MusicModeOn and MusicModeOff.
        private static string GetMusicModeOffsetString(DfsMode selectedMode)
        {
            if (selectedMode.MusicMode)
                return "MusicModeOn";

            return "MusicModeOff";
        }

        // Init-free token; the clamp and Mu0 rule defaults use InitFreeOff.
        private static string GetInitFreeOffsetString(DfsMode selectedMode)
        {
            if (selectedMode.InitFreeMode)
                return "InitFreeOn";

            return "InitFreeOff";
        }

        // Maps the mode's adaption speed to AfxFast, AfxMedium or AfxSlow.
        private static string GetAdaptionSpeedOffsetString(DfsMode selectedMode)
        {
            string offsetOptionName = null;
            switch (selectedMode.AfxdfsAdaptionSpeed)
            {
                case (DfsMode.AdaptionSpeed.Fast):
                    offsetOptionName = "AfxFast";
                    break;
                case (DfsMode.AdaptionSpeed.Medium):
                    offsetOptionName = "AfxMedium";
                    break;
                case (DfsMode.AdaptionSpeed.Slow):
                    offsetOptionName = "AfxSlow";
                    break;
            }

            // Any other speed value returns null, which string concatenation turns into an empty
            // token (";;").
            return offsetOptionName;
        }

        private static string GetOmniDualOffsetString(DfsEnableMode.InputType type)
        {
            // Every type other than Dual, including the Omni fallback for Unknown, yields "Omni".
            if (type == DfsEnableMode.InputType.Dual)
            {
                return "Dual";
            }

            return "Omni";
        }

        private static string GetOpenCloseString(string calibrations)
        {
            // Both sides are lowercased, so the match ignores case and can occur anywhere in the
            // text; "ClosedOpenFit" also gives "Open".
            if (calibrations.ToLower()
                .Contains("Open".ToLower()))
            {
                return "Open";
            }

            return "Close";
        }

        // The platform text is returned unchanged; null becomes an empty token.
        private static string GetMechanicalPlatformString(string mechanicalPlatform)
        {
            return mechanicalPlatform;
        }

        #endregion
    }
}
