using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.DomainSupport.SessionServices.Interfaces;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainSupport.Interfaces;

namespace CyveZo.Fuse.Domain.DomainSupport.SessionServices
{
    /// <summary>
    /// Service class which encapsulates interaction with Audiograms
    /// </summary>
    public class AudiogramsService : IAudiogramsService, IDisposable
    {
        private bool _IsDisposed;
        private readonly ISession _Session;
        private readonly EarSide _Side;
        private readonly RecursiveSessionValidator _Validator;

        /// <summary>
        /// Returns the underlying session controlled by this service.
        /// </summary>
        protected ISession SessionReference
        {
            get { return _Session; }
        }

        /// <summary>
        /// Returns the side which this AudiogramsService instance is responsible for.
        /// this will only ever be EarSide.LEFT_EAR or EarSide.RIGHT_EAR
        /// </summary>
        protected EarSide Side
        {
            get { return _Side; }
        }

        /// <summary>
        /// Returns an instance of RecursiveSessionValidator
        /// </summary>
        /// <remarks>This is primarily provided for subclasses if more validation
        /// needs to be performed in their overridden methods</remarks>
        protected RecursiveSessionValidator Validator
        {
            get { return _Validator; }
        }

        /// <summary>
        /// delegate which is invoked whenever the audiogram changes
        /// </summary>
        public Action AudiogramChangedCallback { get; set; }
        public Action<AudiogramChangeEventArgs> AudiogramChangedCallbackWithArgs { get; set; }

        /// <summary>
        /// Creates a new AudiogramsService
        /// </summary>
        /// <param name="session">the session which is managed by this service</param>
        /// <param name="side">The side which this service resource will serve</param>
        /// <exception cref="ArgumentNullException">If session is null</exception>
        /// <exception cref="ArgumentException">If side isn't LEFT or RIGHT</exception>
        public AudiogramsService(ISession session, EarSide side)
        {
            if (session == null)
            {
                // The one-argument overload takes a parameter name, so this message is stored as
                // ParamName.
                throw new ArgumentNullException(
                    "Cannot initialize AudiogramsService with null session");
            }
            // Rejects any side other than Left or Right, so an event for any other side never
            // passes the match in OnAudiogramChanged.
            if (side != EarSide.LEFT_EAR && side != EarSide.RIGHT_EAR)
            {
                throw new ArgumentException(
                    "Ear side must be left or right for AudiogramsService");
            }

            _Side = side;
            _Session = session;
            _Validator = new RecursiveSessionValidator(_Session, _Side);
            // Listening starts only if the audiograms are valid now. If they become valid later,
            // this instance is not subscribed.
            AttachListeners();
        }
        public AudiogramsService(ISession session, EarSide side, Action callback) 
            : this(session, side)
        {          
            AudiogramChangedCallback = callback;
        }

        /// <summary>
        /// Returns the audiogram data (either left or right depending on what was
        /// initialized in the constructor)
        /// </summary>
        /// <returns>the audiogram data (could be null)</returns>
        public IAudiogram GetAudiogram()
        {
            if (!_Validator.IsAudiogramValid())
            {
                return null;
            }

            // The validator is checked first, so the audiogram collection is not read when it is
            // invalid.
            return _Session.Audiograms[_Side];
        }

        public bool IsNordic()
        {
            return _Session != null && _Session.IsNordicMarket ? true : false;
        }

        #region Private Methods

        /// <summary>
        /// delegate which responds to changes made via the audiogram control
        /// </summary>
        /// <param name="sender">the audiograms object</param>
        /// <param name="e">event information</param>
        private void OnAudiogramChanged(
            object sender, 
            AudiogramChangeEventArgs e)
        {
            // The session's audiograms raise one event for both ears. Only events for this
            // service's side reach the callbacks.
            if (sender is Audiograms && e != null && e.Side == _Side)
            {
                if (AudiogramChangedCallback != null)
                {
                    // The plain callback runs before the one with arguments. Either can be null on
                    // its own.
                    AudiogramChangedCallback();
                }
                if (AudiogramChangedCallbackWithArgs != null)
                {
                    AudiogramChangedCallbackWithArgs(e);
                }
            }
        }

        /// <summary>
        /// Attaches listeners to changes made on the audiograms
        /// </summary>
        private void AttachListeners()
        {
            // Detaching first keeps the handler from being attached twice if this runs again.
            DetachListeners();

            if (_Validator != null && _Validator.IsAudiogramsValid())
            {
                _Session.Audiograms.AudiogramChanged += OnAudiogramChanged;
            }
        }

        /// <summary>
        /// Detaches any delegates attached to the audiograms
        /// </summary>
        private void DetachListeners()
        {
            // When the audiograms are invalid, nothing is detached. A handler attached earlier
            // then stays subscribed.
            if (_Validator != null && _Validator.IsAudiogramsValid())
            {
                _Session.Audiograms.AudiogramChanged -= OnAudiogramChanged;
            }
        }

        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag makes repeat Dispose calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                _IsDisposed = true;
            }
        }

        protected virtual void ReleaseManagedResources()
        {
            DetachListeners();
            // Only the plain callback is cleared. AudiogramChangedCallbackWithArgs keeps its
            // reference.
            AudiogramChangedCallback = null;
        }
        #endregion
    }
}
