/*
 * Exposes the PlatformCyveZoColors palette as WPF Color values. Each public static readonly field
 * is filled by ConvertToColor from the palette member of the same name, with "CyveZoColor"
 * replaced by "Color". The conversion copies alpha, red, green and blue at initialization, so each
 * field is a snapshot, and a later change to a palette entry is not seen here.
 */
using CyveZo.Fuse3.Theme.WPF.Extensions;

namespace CyveZo.Fuse3.Theme.WPF.Themes

{
    /// <summary>
    /// Static colours built once from the shared PlatformCyveZoColors palette, so XAML and code
    /// get WPF Color values without converting each time.
    /// </summary>
    public static class PlatformColors
    {

        /// <summary>
        /// With no static constructor, these initializers run in declaration order, at the latest
        /// on the first access to any of the fields. Reading one field therefore converts them all.
        /// </summary>
        public static readonly System.Windows.Media.Color BlackColor = PlatformCyveZoColors.BlackCyveZoColor.ConvertToColor();
        

        public static readonly System.Windows.Media.Color WhiteColor = PlatformCyveZoColors.WhiteCyveZoColor.ConvertToColor();
        
        /// <summary>
        /// ConvertToColor sets alpha like any other channel, so TransparentColor and NullColor
        /// carry whatever alpha their palette entries hold; nothing here forces a value.
        /// </summary>
        public static readonly System.Windows.Media.Color TransparentColor = PlatformCyveZoColors.TransparentCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color NullColor = PlatformCyveZoColors.NullCyveZoColor.ConvertToColor();

        /// <summary>
        /// The right-ear fields, including the base, Hover, Pressed and Dim variants, each read
        /// their own palette entry. None is computed from RightEarColor here, so changing the base
        /// shade does not shift its variants.
        /// </summary>
        public static readonly System.Windows.Media.Color RightEarColor = PlatformCyveZoColors.RightEarCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color RightEarColorHover = PlatformCyveZoColors.RightEarCyveZoColorHover.ConvertToColor();

        public static readonly System.Windows.Media.Color RightEarColorPressed = PlatformCyveZoColors.RightEarCyveZoColorPressed.ConvertToColor();

        public static readonly System.Windows.Media.Color RightEarDimColor = PlatformCyveZoColors.RightEarDimCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color RightEarSuperDimColor = PlatformCyveZoColors.RightEarSuperDimCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color RightEarSpeechBananaColor = PlatformCyveZoColors.RightEarSpeechBananaCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color RightEarUCLColor = PlatformCyveZoColors.RightEarUCLCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color RightEarInsituColor = PlatformCyveZoColors.RightEarInsituCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color RightEarCurveHighLightColor = PlatformCyveZoColors.RightEarCurveHighLightCyveZoColor.ConvertToColor();

        /// <summary>
        /// The left-ear fields mirror the right-ear set suffix for suffix, each converted from the
        /// matching LeftEar palette entry.
        /// </summary>
        public static readonly System.Windows.Media.Color LeftEarColor = PlatformCyveZoColors.LeftEarCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color LeftEarColorHover = PlatformCyveZoColors.LeftEarCyveZoColorHover.ConvertToColor();

        public static readonly System.Windows.Media.Color LeftEarColorPressed = PlatformCyveZoColors.LeftEarCyveZoColorPressed.ConvertToColor();

        public static readonly System.Windows.Media.Color LeftEarDimColor = PlatformCyveZoColors.LeftEarDimCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color LeftEarSuperDimColor = PlatformCyveZoColors.LeftEarSuperDimCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color LeftEarSpeechBananaColor = PlatformCyveZoColors.LeftEarSpeechBananaCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color LeftEarUCLColor = PlatformCyveZoColors.LeftEarUCLCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color LeftEarInsituColor = PlatformCyveZoColors.LeftEarInsituCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color LeftEarCurveHighLightColor = PlatformCyveZoColors.LeftEarCurveHighLightCyveZoColor.ConvertToColor();

        /// <summary>
        /// Here the Foreground suffix follows the CyveZoColor part in the palette name, the same
        /// pattern as the Hover and Pressed names.
        /// </summary>
        public static readonly System.Windows.Media.Color EarColorForeground = PlatformCyveZoColors.EarCyveZoColorForeground.ConvertToColor();

        public static readonly System.Windows.Media.Color BothEarsDimColor = PlatformCyveZoColors.BothEarsDimCyveZoColor.ConvertToColor();

        /// <summary>
        /// Like every field here, these hold a Color struct, so any assignment from them copies the
        /// four channels and the stored value cannot be changed through a copy.
        /// </summary>
        public static readonly System.Windows.Media.Color DFSColor = PlatformCyveZoColors.DFSCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color TSGColor = PlatformCyveZoColors.TSGCyveZoColor.ConvertToColor();

        /// <summary>
        /// Each Gain field converts its own palette entry; the frequency-lowering shade and line
        /// colours are not derived from each other here.
        /// </summary>
        public static readonly System.Windows.Media.Color GainClampingColor = PlatformCyveZoColors.GainClampingCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color GainMSGColor = PlatformCyveZoColors.GainMSGCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color GainTargetsColor = PlatformCyveZoColors.GainTargetsCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color GainFrequencyLoweringShadeColor = PlatformCyveZoColors.GainFrequencyLoweringShadeCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color GainFrequencyLoweringLineColor = PlatformCyveZoColors.GainFrequencyLoweringLineCyveZoColor.ConvertToColor();

        /// <summary>
        /// This entry is separate from the right-ear and left-ear variants above and is converted
        /// independently.
        /// </summary>
        public static readonly System.Windows.Media.Color SpeechBananaColor = PlatformCyveZoColors.SpeechBananaCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color ConventionalAudiogramColor = PlatformCyveZoColors.ConventionalAudiogramCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color CrossHairColor = PlatformCyveZoColors.CrossHairCyveZoColor.ConvertToColor();

        /// <summary>
        /// No darkening is computed for the Dim series; each step holds exactly what its palette
        /// entry holds.
        /// </summary>
        public static readonly System.Windows.Media.Color DimColor = PlatformCyveZoColors.DimCyveZoColor.ConvertToColor();
    
        public static readonly System.Windows.Media.Color DimDarkColor = PlatformCyveZoColors.DimDarkCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color DimDarkerColor = PlatformCyveZoColors.DimDarkerCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color DimDarkestColor = PlatformCyveZoColors.DimDarkestCyveZoColor.ConvertToColor();      

        /// <summary>
        /// The three input-level colours are independent conversions, with no blending between them
        /// here.
        /// </summary>
        public static readonly System.Windows.Media.Color SoftInputLevelColor = PlatformCyveZoColors.SoftInputLevelCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color MediumInputLevelColor = PlatformCyveZoColors.MediumInputLevelCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color LoudInputLevelColor = PlatformCyveZoColors.LoudInputLevelCyveZoColor.ConvertToColor();

        /// <summary>
        /// These colours are converted one by one, like the rest, and their names are kept as the
        /// palette gives them.
        /// </summary>
        public static readonly System.Windows.Media.Color MaxGainColor = PlatformCyveZoColors.MaxGainCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color PediatricMeasurementEstimatedColor = PlatformCyveZoColors.PediatricMeasurementEstimatedCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color HISideInfoColor = PlatformCyveZoColors.HISideInfoCyveZoColor.ConvertToColor();
        


        /// <summary>
        /// Success, ErrorWarning, Warning, Error and Information each come as a base, Dark and
        /// Light triple, and each member reads its own palette entry.
        /// </summary>
        public static readonly System.Windows.Media.Color SuccessColor = PlatformCyveZoColors.SuccessCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color SuccessDarkColor = PlatformCyveZoColors.SuccessDarkCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color SuccessLightColor = PlatformCyveZoColors.SuccessLightCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color ErrorWarningColor = PlatformCyveZoColors.ErrorWarningCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color ErrorWarningDarkColor = PlatformCyveZoColors.ErrorWarningDarkCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color ErrorWarningLightColor = PlatformCyveZoColors.ErrorWarningLightCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color WarningColor = PlatformCyveZoColors.WarningCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color WarningDarkColor = PlatformCyveZoColors.WarningDarkCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color WarningLightColor = PlatformCyveZoColors.WarningLightCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color ErrorColor = PlatformCyveZoColors.ErrorCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color ErrorDarkColor = PlatformCyveZoColors.ErrorDarkCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color ErrorLightColor = PlatformCyveZoColors.ErrorLightCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color InformationColor = PlatformCyveZoColors.InformationCyveZoColor.ConvertToColor();

        public static readonly System.Windows.Media.Color InformationDarkColor = PlatformCyveZoColors.InformationDarkCyveZoColor.ConvertToColor();

        /// <summary>
        /// Because these are public static fields, calling AddValuesToResourceDictionary on this
        /// type would key each one by its field name, for example 'InformationLightColor'. In safe
        /// mode, the write only happens if a Color resource with that key already exists.
        /// </summary>
        public static readonly System.Windows.Media.Color InformationLightColor = PlatformCyveZoColors.InformationLightCyveZoColor.ConvertToColor();
    }
}
