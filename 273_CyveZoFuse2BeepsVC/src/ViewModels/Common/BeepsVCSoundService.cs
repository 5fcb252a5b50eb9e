/*
 * Plays melodies on one ear through the fitting features handler and reports start and stop
 * through two events. Play stops a different sound first, records the ID, raises StartedPlaying,
 * asks the device to play, and then arms a timer. When the timer elapses, it marks playback over
 * and raises StoppedPlaying without contacting the device. Stop cancels the timer, stops the
 * device melody and raises StoppedPlaying. The current ID, the playing flag and the timer are
 * shared by these calls.
 */
using System;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.BeepsVC.ViewModels.Common
{
    public class BeepsVCSoundEventArgs : EventArgs
    {
        public string ID { get; private set; }

        public BeepsVCSoundEventArgs(string id)
        {
            ID = id;
        }
    }

    public sealed class BeepsVCSoundService : IDisposable
    {
        public event EventHandler<BeepsVCSoundEventArgs> StartedPlaying;
        public event EventHandler<BeepsVCSoundEventArgs> StoppedPlaying;

        private bool _IsPlaying;
        private IFittingAPIFeaturesHandler _Features;
        private ICyveZoLogger _Logger;
        /// <summary>
        /// Kept after a stop or timeout, so IsPlaying() still queries the device for the last ID.
        /// </summary>
        private String _CurrentPlayingID;
        private EarSide _EarSide;
        private Timer _Timer;

        public BeepsVCSoundService(EarSide side, IFittingAPIFeaturesHandler features, ICyveZoLogger logger)
        {
            _Features = features;
            _Logger = logger;
            _EarSide = side;

            // Created disabled. Play sets its interval and enables it, and each elapse disables it
            // again, so it fires once per Play.
            _Timer = new Timer();
            _Timer.Enabled = false;
            _Timer.Elapsed += OnTimedEvent;
        }

        /// <summary>
        /// A null or empty ID does nothing, and delay is in milliseconds. Example: Play("A") while
        /// "A" is current skips Stop and sets the timer again; Play("B") stops "A" first.
        /// </summary>
        public async Task Play(string soundID, int delay = 2000) 
        {
            if (!string.IsNullOrEmpty(soundID))
            {
                if (_CurrentPlayingID != soundID)
                {
                    // Stop acts only while the playing flag is set, so the first call, which has
                    // no previous ID, does nothing.
                    await Stop(_CurrentPlayingID);
                }

                _CurrentPlayingID = soundID;
                _IsPlaying = true;

                if (StartedPlaying != null)
                {
                    StartedPlaying(this, new BeepsVCSoundEventArgs(_CurrentPlayingID));
                }

                #pragma warning disable CS8602 // Dereference of a possibly null reference.
                await _Features.PlayMelodyAsync(_EarSide, soundID).ConfigureAwait(true);
                #pragma warning restore CS8602 // Dereference of a possibly null reference.
                // The timer is armed only after the device call completes, so the delay counts
                // from that point.
                _Timer.Interval = delay;
                _Timer.Enabled = true;
            }
        }

        public async Task<bool> IsPlaying(string? soundID = null) 
        {
            // Example: with "A" current, IsPlaying("B") returns false without a device call, while
            // IsPlaying("A") or IsPlaying() asks the device.
            bool result = !String.IsNullOrEmpty(_CurrentPlayingID) && (_CurrentPlayingID == soundID || String.IsNullOrEmpty(soundID));

            if (result)
            {
                #pragma warning disable CS8602 // Dereference of a possibly null reference.
                result = await _Features.IsMelodyPlayerPlayingAsync(_EarSide).ConfigureAwait(false);
                #pragma warning restore CS8602 // Dereference of a possibly null reference.
            }

            return result;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so StoppedPlaying
        /// subscribers may run off the UI thread.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            _Timer.Enabled = false;
            _IsPlaying = false;

            if (StoppedPlaying != null)
            {
                StoppedPlaying(this, new BeepsVCSoundEventArgs(_CurrentPlayingID));
            }
        }

        public async Task Stop(string? soundID = null)
        {
            // Acts only while the playing flag is set; after the timer has elapsed, the device is
            // not told to stop.
            if (_IsPlaying)
            {
                if ((_Timer != null) && _Timer.Enabled)
                {
                    _Timer.Stop();
                    _IsPlaying = false;
                }

                #pragma warning disable CS8602 // Dereference of a possibly null reference.
                await _Features.StopMelodyAsync(_EarSide);
                #pragma warning restore CS8602 // Dereference of a possibly null reference.

                if (StoppedPlaying != null)
                {
                    StoppedPlaying(this, new BeepsVCSoundEventArgs(_CurrentPlayingID));
                }
            }
        }

        public void Dispose()
        {
            _Timer?.Dispose();
        }
    }
}
