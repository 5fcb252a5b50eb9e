/*
 * Disposable base contract giving implementers a settable counseling audiogram model and ear side.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CounselingAudiogram.Models;

namespace CyveZo.Fuse.UI.CounselingAudiogram.Interfaces
{
	public interface IBaseAudiogramUIService : IDisposable
	{
		CounselingAudiogramModel CounselingAudiogram { get; set; }
		EarSide Side { get; set; }
	}
}
