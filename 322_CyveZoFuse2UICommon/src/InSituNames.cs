/*
 * Names for in-situ views; all five come from nameof, so each value equals its field name, such as
 * "InSituPrepEnvView".
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class InSituNames
    {
        public const string InSituPrepInstrumentView = nameof(InSituPrepInstrumentView);
        public const string InSituPrepPhysPropView = nameof(InSituPrepPhysPropView);
        public const string InSituPrepEnvView = nameof(InSituPrepEnvView);
        public const string InSituMainPreparationView = nameof(InSituMainPreparationView);
        public const string InSituNotAvailableView = nameof(InSituNotAvailableView);
    }
}
