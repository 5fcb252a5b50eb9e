/*
 * Button events are numbered implicitly from zero, so EventNone is 0 and CrosVolumeDown is 13;
 * inserting a member shifts every later value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum ButtonEvents
    {
        EventNone,
        ProgramChange,
        StreamerActivation,
        VolumeUp,
        VolumeDown,
        VolumeChange,
        Mute,
        VolumenMinToggle,
        VoiceCommandActivation,
        SasMode,
        TinnitusMaskerHalfIntensity,
        VolumecontrolOnOff,
        CrosVolumeUp,
        CrosVolumeDown
    }
}
