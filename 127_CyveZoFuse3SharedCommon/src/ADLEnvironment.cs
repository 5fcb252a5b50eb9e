/*
 * Seven sound environments, ranked from quiet through speech to loud noise.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum ADLEnvironment
    {
        Quiet,
        SpeechSoft,
        SpeechLoud,
        SpeechInNoiseModerate,
        SpeechInNoiseLoud,
        NoiseModerate,
        NoiseLoud
    }
}
