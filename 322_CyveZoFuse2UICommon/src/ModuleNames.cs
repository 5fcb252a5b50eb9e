/*
 * Names for the application's modules; each value equals its field name through nameof, so
 * "FittingModule" is both the identifier and the text.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class ModuleNames
    {
        public const string PatientModule = nameof(PatientModule);
        public const string CounselingModule = nameof(CounselingModule);
        public const string InstrumentModule = nameof(InstrumentModule);
        public const string FittingModule = nameof(FittingModule);
        public const string SummaryModule = nameof(SummaryModule);
        public const string ThemingModule = nameof(ThemingModule);
        public const string InSituModule = nameof(InSituModule);
        public const string SmartLauncherModule = nameof(SmartLauncherModule);
    }
}
