/*
 * Animates a value from a start to a completion value over a given time. A dispatcher timer fires
 * about once per unit of change, and each tick passes the preview callback a value interpolated
 * from the stopwatch's elapsed time. When the elapsed time reaches the duration, the preview stops
 * itself and invokes the stop callback. Dispose stops both timers and detaches the tick handler.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Satisfy.Models
{
    public class SatisfyPreview : IDisposable
    {
        /// <summary>
        /// A preview shorter than 0.1 seconds, or spanning fewer than 2 units, is never started.
        /// </summary>
        const double _MIN_DURATION = 0.1;
        const double _MIN_RANGE = 2;

        #region Fields

        double _StartingValue;
        double _CompletionValue;
        double _Range;
        double _MaxTicks;
        Stopwatch _StopWatch;
        DispatcherTimer _DispatcherTimer;
        Action<double> _PreviewAction;
        Action _StopAction;

        #endregion

        #region Properties
        /// <summary>
        /// Linear interpolation capped at the completion value. With start 10, range 20 and half
        /// the ticks elapsed, Value is 20. Once the stopwatch stops, Value falls back to the start.
        /// </summary>
        double Value { get { return  (_StopWatch?.IsRunning ?? false) ? _StartingValue + _Range * Math.Min(1, _StopWatch.Elapsed.Ticks / _MaxTicks) : _StartingValue; } }

        #endregion

        #region Constructor / Dispose
        public SatisfyPreview(Action<double> previewAction, Action stopAction)
        {
            _PreviewAction = previewAction;
            _StopAction = stopAction;

            // Use a Dispatcher timer
            _DispatcherTimer = new DispatcherTimer();
            _DispatcherTimer.Tick += Timer_Tick;

            // Create StopWatch
            _StopWatch = new Stopwatch();
        }

        #endregion

        #region Methods

        public void StartPreview(double startingValue, double completionValue, double durationInSeconds)
        {
            _StartingValue = startingValue;
            _CompletionValue = completionValue;
            _Range = _CompletionValue - _StartingValue;

            if (Math.Abs(_Range) >= _MIN_RANGE && durationInSeconds >= _MIN_DURATION)
            {
                // Seconds are converted to 100-nanosecond ticks (10,000,000 per second), the unit
                // of Stopwatch.Elapsed.Ticks and TimeSpan. The interval spreads the duration over
                // |range| steps, so 2 seconds over a range of 20 gives 0.1-second intervals.
                _MaxTicks = durationInSeconds * 10000000.0;
                _DispatcherTimer.Interval = TimeSpan.FromTicks((long)(_MaxTicks / Math.Abs(_Range)));   // use timer because this will not black the dispatcher
                _DispatcherTimer.Start();

                _StopWatch.Reset();
                _StopWatch.Start();
            }
        }

        public void StopPreview()
        {
            // Stop timers
            _StopWatch?.Stop();
            _DispatcherTimer?.Stop();

            // Raise event
            _StopAction?.Invoke();
        }

        #endregion

        /// <summary>
        /// The value is reported before the end check. On the final tick the stopwatch is still
        /// running, so the capped completion value is delivered before StopPreview runs.
        /// </summary>
        private void Timer_Tick(object state, EventArgs e)
        {
            // Raise event            
            _PreviewAction?.Invoke(Value);

            // Stop if time is up?
            if(_StopWatch.Elapsed.Ticks >= _MaxTicks)
            {
                StopPreview();
            }
        }

        #region IDisposable
        /// <summary>
        /// Stops both timers without invoking the stop callback, unlike StopPreview.
        /// </summary>
        public void Dispose()
        {
            _StopWatch?.Stop();

            if (_DispatcherTimer != null)
            {
                _DispatcherTimer.Stop();
                _DispatcherTimer.Tick -= Timer_Tick;
            }
        }
        #endregion
    }
}
