/*
 * Sound playback contract on top of the audiogram service. It holds sounds and a player mode,
 * exposes a read-only state, plays with a completion callback, stops, and selects a file with an
 * error callback.
 */
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces
{
    using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;
    using CyveZo.Fuse.Library.HLSimPlayer;

    public interface IHLSimulator : IBaseAudiogramUIService
    {
        SoundInfos Sounds { get; set; }
        HLSimPlayer.Modes Mode { get; set; }
        HLSimPlayer.States State { get; }
        void Play(System.Action endingAction);
        void Stop();
        void SetSoundToPlay(string fileName, System.Action<string> errorHandler);        
    }
}
