/*
 * Wraps a System.Timers.Timer so callers can restart its countdown, and re-raises each tick as
 * this object's Elapsed event with the wrapper as sender.
 */
using System;
using System.Timers;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class ResettableTimer : IDisposable
    {
        private Timer _Timer;

        public ResettableTimer(double intervalInMs)
        {
            _Timer = new Timer(intervalInMs);
            _Timer.Elapsed += OnTimerElapsed;
            
        }

        public event ElapsedEventHandler Elapsed;

        public void Start() { _Timer.Start(); }
        public void Stop() { _Timer.Stop(); }
        /// <summary>
        /// Stopping and then starting makes the next tick fire a full interval after this call, not
        /// on the old schedule.
        /// </summary>
        public void Reset() 
        {
            _Timer.Stop();
            _Timer.Start();
        }

        public void Dispose()
        {
            _Timer.Stop();
            _Timer.Elapsed -= OnTimerElapsed;
            _Timer.Dispose();
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Elapsed?.Invoke(this, e);
        }
    }
}
