/*
 * Connects the guided-mode logic to the in-situ dialog. GuidedModeClient reads the current
 * frequency and intensity from InSituDialogViewModel, moves the current point through its
 * CurrentInSituController with values clamped to that controller's ranges, and passes response
 * marks on to the view model. Range queries return NaN while no controller is present. Octave
 * navigation filters two fixed frequency lists down to those the controller can test, sorts them,
 * and returns the nearest value above or below a reference, or NaN when there is none.
 * GuidedModeResponseEventArgs carries one listener answer together with the frequency and
 * intensity it applies to.
 */
namespace CyveZo.Fuse.InSitu
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.Fuse.Common;

    /// <summary>
    /// Immutable after construction: the constructor sets every value and all setters are private.
    /// </summary>
    public class GuidedModeResponseEventArgs : EventArgs
    {
        public GuidedModeResponseEventArgs(double frequency, double intensity, bool skipped, bool heard, bool missed)
        {
            this.Frequency = frequency;
            this.Intensity = intensity;
            this.Skipped = skipped;
            this.Heard = heard;
            this.Missed = missed;
        }

        public double Frequency { get; private set; }

        public double Intensity { get; private set; }

        public bool Skipped { get; private set; }

        public bool Heard { get; private set; }

        public bool Missed { get; private set; }
    }

    /// <summary>
    /// This class is a connection between the GuidedMode script and the InSituDialog user interface
    /// </summary>
    public class GuidedModeClient : IGuidedModeClient
    {
        /// <summary>
        /// Never null because the constructor rejects null; its controller, however, is checked for
        /// null on each call.
        /// </summary>
        private readonly InSituDialogViewModel _ViewModel;

        public GuidedModeClient(InSituDialogViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            this._ViewModel = viewModel;
        }

        // Returns the current frequency
        public double GetCurrentFrequency()
        {
            // Read straight from the view model with no controller involved, so it works even when
            // no controller is present.
            return this._ViewModel.CurrentFrequency;
        }

        // Returns the current intensity
        public double GetCurrentIntensity()
        {
            return this._ViewModel.CurrentIntensity;
        }

        // Set the current intensity
        public void SetIntensity(double value)
        {

            // Fetched on every call, so the controller current at that moment is used; with none,
            // the request is ignored.
            var controller = this._ViewModel.CurrentInSituController;

            if (controller != null)
            {
                var frequency = this.GetCurrentFrequency();
                var intensity = this.GetCurrentIntensity();

                // The limits depend on the current frequency, so the new intensity is clamped for
                // the frequency being tested.
                var min = controller.GetMinIntensity(frequency);
                var max = controller.GetMaxIntensity(frequency);
                // Clamps to [min, max]; for example with min 0 and max 80, 95 gives 80, -5 gives
                // 0, and 40 stays 40.
                var newIntensity = Math.Min(max, Math.Max(value, min));

                controller.SetPoint(frequency, newIntensity, true);
            }
        }

        // Set the current frequency
        public void SetFrequency(double value)
        {
            var controller = this._ViewModel.CurrentInSituController;

            if (controller != null)
            {
                var frequency = this.GetCurrentFrequency();
                var intensity = this.GetCurrentIntensity();

                // Min and Max need at least one testable frequency; an empty set makes them throw.
                var min = controller.TestableFrequencies.Min();
                var max = controller.TestableFrequencies.Max();
                // Only the range is enforced: with testable frequencies from 250 to 8000, 10000
                // becomes 8000, but 900 stays 900 even if 900 is not testable.
                var newFrequency = Math.Min(max, Math.Max(value, min));

                // The current intensity is kept and is not clamped again to the limits of the new
                // frequency.
                controller.SetPoint(newFrequency, intensity, true);
            }
        }

        // Returns the max frequency
        public double GetMaxFrequency()
        {
            // NaN signals that no controller is present; callers must test it with double.IsNaN,
            // because NaN never compares equal.
            var result = double.NaN;

            var controller = this._ViewModel.CurrentInSituController;

            if (controller != null)
            {
                result = controller.TestableFrequencies.Max();
            }

            return result;
        }

        // Returns the min frequency
        public double GetMinFrequency()
        {
            var result = double.NaN;

            var controller = this._ViewModel.CurrentInSituController;

            if (controller != null)
            {
                result = controller.TestableFrequencies.Min();
            }

            return result;
        }

        // Returns the max intensity for the current frequency
        public double GetMaxIntensity()
        {
            var result = double.NaN;

            var controller = this._ViewModel.CurrentInSituController;

            if (controller != null)
            {
                // Intensity limits are per frequency, so they follow the current frequency.
                double frequency = this.GetCurrentFrequency();
                result = controller.GetMaxIntensity(frequency);
            }

            return result;
        }

        // Returns the min intensity for the current frequency
        public double GetMinIntensity()
        {
            var result = double.NaN;

            var controller = this._ViewModel.CurrentInSituController;

            if (controller != null)
            {
                double frequency = this.GetCurrentFrequency();
                result = controller.GetMinIntensity(frequency);
            }

            return result;
        }

        // Returns an array of test octaves
        private double[] GetOctaves()
        {
            // Whole-octave frequencies; with no controller the full list is returned unfiltered.
            double[] octaves = { 250, 500, 1000, 2000, 4000, 8000 };

            var controller = this._ViewModel.CurrentInSituController;

            if (controller == null)
            {
                return octaves;
            }

            var testableOctaves = new List<double>();
            var freqs = controller.TestableFrequencies;

            for (int i = 0; i < freqs.Length; i++)
            {
                double freq = freqs[i];

                // Exact double equality: a testable frequency is kept only if it matches a list
                // value exactly.
                if (octaves.Any(p => p == freq))
                {
                    testableOctaves.Add(freq);
                }
            }

            // The ascending order is what lets the neighbour lookups below take the first or last
            // match as the nearest one.
            return testableOctaves.OrderBy(p => p).ToArray();
        }

        // Returns an array of inter octaves
        private double[] GetInterOctaves()
        {
            // Inter-octave frequencies, filtered the same way as in GetOctaves.
            double[] octaves = { 750, 1500, 3000, 6000 };

            var controller = this._ViewModel.CurrentInSituController;

            if (controller == null)
            {
                return octaves;
            }

            var testableOctaves = new List<double>();
            var freqs = controller.TestableFrequencies;

            for (int i = 0; i < freqs.Length; i++)
            {
                double freq = freqs[i];

                if (octaves.Any(p => p == freq))
                {
                    testableOctaves.Add(freq);
                }
            }

            return testableOctaves.OrderBy(p => p).ToArray();
        }

        // Returns the next octave above
        public double GetOctaveAbove(double reference)
        {
            // The first value above the reference in the ascending list is the nearest one; for
            // example, with 250, 500, 1000, 2000 and reference 700 the result is 1000.
            double result = this.GetOctaves().FirstOrDefault(p => p > reference);

            // FirstOrDefault yields 0 when nothing matches, and no list value is 0, so 0 means
            // there is no octave above and becomes NaN, as with reference 2000 in the list above.
            if (0 == result)
            {
                return double.NaN;
            }

            return result;
        }

        // Returns the octave below
        public double GetOctaveBelow(double reference)
        {
            // LastOrDefault on the ascending list finds the nearest value below: reference 700 in
            // the list above gives 500, while 250 finds none and returns NaN.
            double result = this.GetOctaves().LastOrDefault(p => p < reference);

            if (0 == result)
            {
                return double.NaN;
            }

            return result;
        }

        // Returns the next inter octave above
        public double GetInterOctaveAbove(double reference)
        {
            double result = this.GetInterOctaves().FirstOrDefault(p => p > reference);

            if (0 == result)
            {
                return double.NaN;
            }

            return result;
        }

        // Returns the inter octave below
        public double GetInterOctaveBelow(double reference)
        {
            double result = this.GetInterOctaves().LastOrDefault(p => p < reference);

            if (0 == result)
            {
                return double.NaN;
            }

            return result;
        }

        // Returns the last marked intensity at the given frequency
        public double GetMarkedIntensity(double frequency)
        {
            return this._ViewModel.GetMarkedIntensity(frequency);
        }

        // Whether the frequency is an inter octave frequency
        public bool IsInterOctave(double frequency)
        {
            // Uses the filtered list, so a frequency the controller cannot test is not reported as
            // an inter octave; with no controller the full fixed list is used.
            return this.GetInterOctaves().Any(p => p == frequency);
        }

        // Marks no response at the current frequency
        public void MarkNoResponse()
        {
            // The view model marks the point at its own current frequency; no controller check is
            // made here.
            this._ViewModel.MarkeNoResponsePoint();
        }

        // Marks response at the current frequency
        public void MarkResponse()
        {
            this._ViewModel.MarkResponsePoint();
        }

        // Returns the chart data object for the given side or null if no data is available
        private InSituChartData GetChartData(EarSide side)
        {
            switch (side)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    return null;

                case EarSide.LEFT_EAR:
                    return this._ViewModel.LeftChartData;

                case EarSide.RIGHT_EAR:
                default:
                    return this._ViewModel.RightChartData;
            }
        }
    }
}
