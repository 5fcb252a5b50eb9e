/*
 * Disposable base contract for audiogram UI services, holding the counseling audiogram and the ear
 * side they act on.
 */
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces
{
    using System;

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;

    public interface IBaseAudiogramUIService : IDisposable
    {
        CounselingAudiogram CounselingAudiogram { get; set; }
        EarSide Side { get; set; }        
    }
}
