using System;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainSupport.Interfaces;

namespace CyveZo.Fuse.Domain.DomainSupport.SessionServices.Interfaces
{
    public interface IAudiogramsService : IDisposable
    {
        /// <summary>
        /// Subscribe to this callback if you only care when the audiogram has been
        /// changed but you don't need the underlying details.
        /// 
        /// This could be the case for example with the ecsFuseGui's VA view where
        /// everything on the view changes when one of the audiograms component 
        /// values changes.
        /// </summary>
        Action AudiogramChangedCallback { get; set; }
        /// <summary>
        /// Subscribe to this callback if you want the new or old audiogram or the 
        /// audiogram event args.
        /// –New audiogram? return audiogramService.GetAudiogram();
        /// –Old audiogram? return audiogramLeftForEvent;
        /// –Audiogram event args?              audiogramChangeEventArgs.LeftAudiogram;
        /// </summary>
        Action<AudiogramChangeEventArgs> AudiogramChangedCallbackWithArgs { get; set; }

        /// <summary>
        /// Gets the current working audiogram relative to the client session.
        /// </summary>
        /// <returns></returns>
        IAudiogram GetAudiogram();

        /// <summary>
        /// Tells whether the current working audiogram is a Nordic Audiogram.
        /// This is a convenience method for the client to not have to cast the 
        /// working audiogram to a Nordic audiogram.
        /// </summary>
        /// <returns></returns>
        Boolean IsNordic();
    }
}
