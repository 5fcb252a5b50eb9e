/*
 * Drives a guided threshold search through an IGuidedModeClient. Each listener answer (Heard,
 * Missed or Skip) moves the client's intensity down by 10 or up by 5, and once a response or
 * no-response is marked the search moves to another frequency. All reads and writes of frequency,
 * intensity and marks go through the client; this class keeps only the heard list for the current
 * frequency, the bracketing state, the sweep direction and the frequency captured on the first
 * answer. Frequencies are swept upward from that start, then downward from the octave below it,
 * with an inter-octave frequency inserted where neighbouring octave marks differ by 20 or more.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.InSitu
{
    public class GuidedModeServer : IGuidedModeServer
    {
        private readonly IGuidedModeClient _Client;
        /// <summary>
        /// Intensities at which the listener answered Heard for the current frequency, oldest
        /// first; cleared when the frequency changes or on Reset, and read by EnoughHeard.
        /// </summary>
        private readonly List<double> _HeardIntensities = new List<double>();
        /// <summary>
        /// Bracketing step for the current frequency; starts at Baseline, the default enum value,
        /// and returns there on each new frequency.
        /// </summary>
        private GuidedState _CurrentState;
        private SweepDirection _SweepDirection;
        /// <summary>
        /// True only while one of the wrapped client calls near the end of the class is running;
        /// Reset returns early while it is set.
        /// </summary>
        private bool _Changing;
        /// <summary>
        /// NaN means not yet captured. The first Skip, Heard or Missed after construction or Reset
        /// stores the client's frequency here, and sweep reversals return to it.
        /// </summary>
        private double _StartingFrequency = Double.NaN;

        public GuidedModeServer(IGuidedModeClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            _Client = client;
        }

        /// <summary>
        /// Leaves the current frequency unmarked and moves on, with the same new-frequency setup as
        /// after a marked one.
        /// </summary>
        public void Skip()
        {
            CheckStartingFrequency();

            MoveNext();
        }

        public void Heard()
        {
            CheckStartingFrequency();

            // Recorded before the checks below so that EnoughHeard counts this answer too.
            MarkHeard();

            // Heard at the lowest intensity the client allows is accepted as the threshold at
            // once, since nothing quieter can be presented.
            if (IntensityAtMin())
            {
                MarkResponse();

                MoveNext();
            }
            else
            {
                // Worked trace from 40: Heard gives 30 (FadeOut), Missed gives 35 (FadeIn), Heard
                // at 35 with no intensity heard three times gives 25 (FadeOut), Missed gives 30
                // (FadeIn).
                switch (_CurrentState)
                {
                    case GuidedState.Baseline:
                        DecreaseIntensity(10);
                        _CurrentState = GuidedState.FadeOut;
                        break;
                    case GuidedState.FadeOut:
                        DecreaseIntensity(10);
                        break;
                    case GuidedState.FadeIn:
                        // Accepts the threshold once a single intensity has been heard three times
                        // within the last six heard answers; otherwise the search descends again.
                        if (EnoughHeard())
                        {
                            MarkResponse();

                            MoveNext();
                        }
                        else
                        {
                            DecreaseIntensity(10);
                            _CurrentState = GuidedState.FadeOut;
                        }

                        break;
                }
            }
        }

        public void Missed()
        {
            CheckStartingFrequency();

            // Missed at the maximum intensity ends the frequency with a no-response mark.
            if (IntensityAtMax())
            {
                MarkNoResponse();

                MoveNext();
            }
            else
            {
                switch (_CurrentState)
                {
                    // Before the first Heard at a frequency, misses rise in steps of 10; after a
                    // descent has begun, they rise in steps of 5.
                    case GuidedState.Baseline:
                        IncreaseIntensity(10);
                        break;
                    case GuidedState.FadeOut:
                        IncreaseIntensity(5);
                        _CurrentState = GuidedState.FadeIn;
                        break;
                    case GuidedState.FadeIn:
                        IncreaseIntensity(5);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the search to its initial state: empty heard list, Baseline, increasing sweep
        /// and no starting frequency, so the next answer captures a new start.
        /// </summary>
        public void Reset()
        {
            // A Reset that reaches this object while one of its own SetFrequency, SetIntensity or
            // mark calls is running is ignored, so it cannot wipe the sweep in the middle of a
            // step.
            if (_Changing)
            {
                return;
            }

            _HeardIntensities.Clear();
            _CurrentState = GuidedState.Baseline;
            _StartingFrequency = Double.NaN;
            _SweepDirection = SweepDirection.Increasing;
        }

        /// <summary>
        /// The start is captured on the first answer rather than at construction or Reset, using
        /// whatever frequency the client reports at that moment.
        /// </summary>
        private void CheckStartingFrequency()
        {
            if (!IsValid(_StartingFrequency))
            {
                _StartingFrequency = _Client.GetCurrentFrequency();
            }
        }

        /// <summary>
        /// A frequency change starts the new frequency at Baseline, with an intensity 10 above the
        /// previous octave's mark. No change means the sweep had nowhere to go, and the whole
        /// search is Reset.
        /// </summary>
        private void MoveNext()
        {
            var previousFrequency = _Client.GetCurrentFrequency();

            NextFrequency();

            var nextFrequency = _Client.GetCurrentFrequency();

            if (previousFrequency != nextFrequency)
            {
                Increase10dBOverPreviousOctave();

                _HeardIntensities.Clear();
                _CurrentState = GuidedState.Baseline;
            }
            else
            {
                // Runs outside any wrapped client call, so _Changing is false here and the reset
                // always takes effect.
                Reset();
            }
        }

        /// <summary>
        /// Picks and sets the next frequency in this order: reverse at the range end; step back to
        /// an inter-octave when marks jump; jump two octaves from an inter-octave; else the next
        /// octave; else the next inter-octave; else reverse.
        /// </summary>
        private void NextFrequency()
        {
            // Range ends are detected by exact equality with the client's minimum and maximum
            // frequency.
            if (_SweepDirection == SweepDirection.Increasing && FrequencyAtMax())
            {
                ReverseSweepDirection();

                return;
            }

            if (_SweepDirection == SweepDirection.Decreasing && FrequencyAtMin())
            {
                ReverseSweepDirection();

                return;
            }

            var currentFrequency = _Client.GetCurrentFrequency();

            if (IsInterOctaveAvailable(currentFrequency))
            {
                var previousOctave = GetPreviousOctave(currentFrequency);

                if (IsValid(previousOctave))
                {
                    var currentIntensity = _Client.GetMarkedIntensity(currentFrequency);
                    var previousIntensity = _Client.GetMarkedIntensity(previousOctave);

                    // Example: ascending at 2000 with marks 30 at 1000 and 55 at 2000. The
                    // difference of 25 is at least 20, so the inter-octave below 2000 is tested
                    // next. With a smaller difference, or a missing mark, control falls through to
                    // the octave step at the end.
                    if (IsValid(currentIntensity, previousIntensity) && Math.Abs(currentIntensity - previousIntensity) >= 20)
                    {
                        var previousInterOctave = GetPreviousInterOctave(currentFrequency);

                        SetFrequency(previousInterOctave);

                        return;
                    }
                }
            }
            else if (_Client.IsInterOctave(currentFrequency))
            {
                // From an inter-octave the sweep jumps two octave steps ahead. If that frequency
                // is missing, it tries the inter-octave after the next octave, and reverses only
                // if neither exists.
                var nextOctave = GetOctaveAfterNextOctave(currentFrequency);

                if (IsValid(nextOctave))
                {
                    SetFrequency(nextOctave);
                }
                else
                {
                    var nextInterOctave = GetInterOctaveAfterNextOctave(currentFrequency);

                    if (IsValid(nextInterOctave))
                    {
                        SetFrequency(nextInterOctave);
                    }
                    else
                    {
                        ReverseSweepDirection();
                    }
                }

                return;
            }

            // Plain octave step; when no octave remains in this direction, the sweep falls back to
            // an inter-octave and then to reversing.
            var nextOctaveFreq = GetNextOctave(currentFrequency);

            if (IsValid(nextOctaveFreq))
            {
                SetFrequency(nextOctaveFreq);

                return;
            }

            var nextInterOctaveFreq = GetNextInterOctave(currentFrequency);

            if (IsValid(nextInterOctaveFreq))
            {
                SetFrequency(nextInterOctaveFreq);
            }
            else
            {
                ReverseSweepDirection();
            }
        }

        /// <summary>
        /// While increasing, the sweep continues downward from the octave below the start; if there
        /// is none, it sets the start again and keeps increasing. After a downward pass it sets the
        /// start and increases again. Setting a frequency that is already current makes MoveNext
        /// see no change and Reset.
        /// </summary>
        private void ReverseSweepDirection()
        {
            if (_SweepDirection == SweepDirection.Increasing)
            {
                var octaveBelow = _Client.GetOctaveBelow(_StartingFrequency);

                if (IsValid(octaveBelow))
                {
                    SetFrequency(octaveBelow);
                    _SweepDirection = SweepDirection.Decreasing;
                }
                else
                {
                    SetFrequency(_StartingFrequency);
                }
            }
            else
            {
                if (_SweepDirection == SweepDirection.Decreasing)
                {
                    SetFrequency(_StartingFrequency);
                    _SweepDirection = SweepDirection.Increasing;
                }
            }
        }

        /// <summary>
        /// True when no argument is NaN or infinite, which is how client results are tested for a
        /// missing value here; with no arguments it returns true.
        /// </summary>
        private bool IsValid(params double[] values)
        {
            return !values.Any(p => double.IsNaN(p) || double.IsInfinity(p));
        }

        /// <summary>
        /// True when the inter-octave one step back lies between the previous octave and this
        /// frequency. For example, ascending with an octave below of 1000 and an inter-octave below
        /// of 1500 gives true, because 1500 &gt; 1000. False if either value is invalid.
        /// </summary>
        private bool IsInterOctaveAvailable(double frequency)
        {
            var result = false;
            var previousOctave = GetPreviousOctave(frequency);
            var previousInterOctave = GetPreviousInterOctave(frequency);

            if (IsValid(previousOctave, previousInterOctave))
            {
                result = _SweepDirection == SweepDirection.Increasing ? previousInterOctave > previousOctave : previousInterOctave < previousOctave;
            }

            return result;
        }

        /// <summary>
        /// This helper and the three after it map "previous" and "next" onto below or above by
        /// sweep direction, so the sweep logic reads the same both ways.
        /// </summary>
        private double GetPreviousOctave(double frequency)
        {
            return _SweepDirection == SweepDirection.Increasing ? _Client.GetOctaveBelow(frequency) : _Client.GetOctaveAbove(frequency);
        }

        private double GetPreviousInterOctave(double frequency)
        {
            return _SweepDirection == SweepDirection.Increasing ? _Client.GetInterOctaveBelow(frequency) : _Client.GetInterOctaveAbove(frequency);
        }

        private double GetNextOctave(double frequency)
        {
            return _SweepDirection == SweepDirection.Increasing ? _Client.GetOctaveAbove(frequency) : _Client.GetOctaveBelow(frequency);
        }

        private double GetNextInterOctave(double frequency)
        {
            return _SweepDirection == SweepDirection.Increasing ? _Client.GetInterOctaveAbove(frequency) : _Client.GetInterOctaveBelow(frequency);
        }

        /// <summary>
        /// NaN unless both octave steps exist.
        /// </summary>
        private double GetOctaveAfterNextOctave(double frequency)
        {
            var value = double.NaN;
            var nextOctave = GetNextOctave(frequency);

            if (IsValid(nextOctave))
            {
                var octaveAfterNext = GetNextOctave(nextOctave);

                if (IsValid(octaveAfterNext))
                {
                    value = octaveAfterNext;
                }
            }

            return value;
        }

        /// <summary>
        /// NaN unless the next octave and the inter-octave after it both exist.
        /// </summary>
        private double GetInterOctaveAfterNextOctave(double frequency)
        {
            var value = double.NaN;
            var nextOctave = GetNextOctave(frequency);

            if (IsValid(nextOctave))
            {
                var interOctaveAfterNext = GetNextInterOctave(nextOctave);

                if (IsValid(interOctaveAfterNext))
                {
                    value = interOctaveAfterNext;
                }
            }

            return value;
        }

        /// <summary>
        /// Example: a mark of 35 at 1000 and a move up to 2000 starts the new frequency at 45.
        /// Without a valid octave or mark, the intensity stays as it was. After a downward
        /// reversal, "previous" is the octave above.
        /// </summary>
        private void Increase10dBOverPreviousOctave()
        {
            var currentFrequency = _Client.GetCurrentFrequency();
            var octaveBelow = GetPreviousOctave(currentFrequency);

            if (IsValid(octaveBelow))
            {
                var intensityAtOctaveBelow = _Client.GetMarkedIntensity(octaveBelow);

                if (IsValid(intensityAtOctaveBelow))
                {
                    var newIntensity = intensityAtOctaveBelow + 10;

                    SetIntensity(newIntensity);
                }
            }
        }

        private void DecreaseIntensity(double amount)
        {
            // Math.Abs makes the direction come from the method name, not from the sign of amount.
            var newIntensity = _Client.GetCurrentIntensity() - Math.Abs(amount);

            SetIntensity(newIntensity);
        }

        private void IncreaseIntensity(double amount)
        {
            var newIntensity = _Client.GetCurrentIntensity() + Math.Abs(amount);

            SetIntensity(newIntensity);
        }

        /// <summary>
        /// Exact equality, so an intensity beyond the limit does not count as being at it.
        /// </summary>
        private bool IntensityAtMin()
        {
            var currentIntensity = _Client.GetCurrentIntensity();
            var min = _Client.GetMinIntensity();

            return currentIntensity == min;
        }

        private bool IntensityAtMax()
        {
            var currentIntensity = _Client.GetCurrentIntensity();
            var max = _Client.GetMaxIntensity();

            return currentIntensity == max;
        }

        private bool FrequencyAtMin()
        {
            var currentFrequency = _Client.GetCurrentFrequency();
            var min = _Client.GetMinFrequency();

            return currentFrequency == min;
        }

        private bool FrequencyAtMax()
        {
            var currentFrequency = _Client.GetCurrentFrequency();
            var max = _Client.GetMaxFrequency();

            return currentFrequency == max;
        }

        /// <summary>
        /// This wrapper and the three after it set _Changing for the length of one client call and
        /// clear it in finally, even if the client throws.
        /// </summary>
        private void MarkResponse()
        {
            try
            {
                _Changing = true;
                _Client.MarkResponse();
            }
            finally
            {
                _Changing = false;
            }
        }

        private void MarkNoResponse()
        {
            try
            {
                _Changing = true;
                _Client.MarkNoResponse();
            }
            finally
            {
                _Changing = false;
            }
        }

        private void SetFrequency(double value)
        {
            try
            {
                _Changing = true;
                _Client.SetFrequency(value);
            }
            finally
            {
                _Changing = false;
            }
        }

        private void SetIntensity(double value)
        {
            try
            {
                _Changing = true;
                _Client.SetIntensity(value);
            }
            finally
            {
                _Changing = false;
            }
        }

        private void MarkHeard()
        {
            var currentIntensity = _Client.GetCurrentIntensity();

            _HeardIntensities.Add(currentIntensity);
        }

        private bool EnoughHeard()
        {
            // Only the last six heard intensities count, or fewer if there are not yet six. For
            // example, 40, 30, 35, 30, 35, 30 succeeds because 30 occurs three times.
            var lastSix = Math.Max(0, _HeardIntensities.Count() - 6);
            var interestingHeard = _HeardIntensities.Skip(lastSix).Take(6);
            var distinctHeard = interestingHeard.Distinct();
            var result = false;

            foreach (var intensity in distinctHeard)
            {
                if (interestingHeard.Where(p => p == intensity).Count() >= 3)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Baseline: first presentations at a frequency. FadeOut: descending after a Heard answer.
        /// FadeIn: ascending by 5 after a miss during a descent.
        /// </summary>
        private enum GuidedState
        {
            Baseline,
            FadeOut,
            FadeIn
        }

        private enum SweepDirection
        {
            Increasing,
            Decreasing
        }
    }
}
