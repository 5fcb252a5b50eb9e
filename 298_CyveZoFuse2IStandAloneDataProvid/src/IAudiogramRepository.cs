using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    /// <summary>
    /// Audiograms of the stand-alone database, each stored for a session.
    /// </summary>
    public interface IAudiogramRepository
    {
        Task<long> CreateAudiogram(Audiogram audiogram, DateTime creationDate);
        Task<Audiogram> GetAudiogram(long sessionId);
        Task<Audiogram> GetLatestAudiogram(long patientId);
        Task<List<Audiogram>> GetHostAudiograms(long patientId);
    }
}
