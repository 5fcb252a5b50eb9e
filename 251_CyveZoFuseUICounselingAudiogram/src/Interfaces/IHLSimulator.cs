/*
 * Adds a sound set, player mode, a read-only state, playback with a completion callback, stopping,
 * and file selection reporting errors through a callback.
 */
using System;
using CyveZo.Fuse.Library.HLSimPlayer;
using CyveZo.Fuse.UI.CounselingAudiogram.Models;

namespace CyveZo.Fuse.UI.CounselingAudiogram.Interfaces
{
	public interface IHLSimulator : IBaseAudiogramUIService
	{
		SoundInfos Sounds { get; set; }
		HLSimPlayer.Modes Mode { get; set; }
		HLSimPlayer.States State { get; }
		void Play(Action endingAction);
		void Stop();
		void SetSoundToPlay(string fileName, Action<string> errorHandler);
	}
}
