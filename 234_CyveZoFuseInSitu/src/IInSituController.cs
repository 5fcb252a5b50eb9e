using System;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Defines an API for controlling the frequency, and intensity
    /// on the DAL.
    /// </summary>
    public interface IInSituController
    {
        /// <summary>
        /// Event that is raised when a tone is started.
        /// </summary>
        event EventHandler<ToneEventArgs> ToneStarted;

        /// <summary>
        /// Event that is raised when a tone is stopped.
        /// </summary>
        event EventHandler<ToneEventArgs> ToneStopped;

        /// <summary>
        /// Event that is raised when the frequency is changed.
        /// </summary>
        event EventHandler<ChangeEventArgs<double>> FrequencyChanged;

        /// <summary>
        /// Event that is raised when the intensity is changed.
        /// </summary>
        event EventHandler<ChangeEventArgs<double>> IntensityChanged;

        /// <summary>
        /// Gets the complete collection of test frequencies.
        /// </summary>
        double[] TestableFrequencies { get; }

        /// <summary>
        /// Gets a collection of frequencies.
        /// </summary>
        ObservableCollection<ToneFrequency> Frequencies { get; }

        /// <summary>
        /// Gets or sets the selected frequency.
        /// </summary>
        ToneFrequency SelectedFrequency { get; set; }

        /// <summary>
        /// Gets a collection of intensities.
        /// </summary>
        ObservableCollection<ToneIntensity> Intensities { get; }

        /// <summary>
        /// Gets or sets the selected intensity.
        /// </summary>
        ToneIntensity SelectedIntensity {get; set; }

        /// <summary>
        /// Gets a collection of tone types.
        /// </summary>
        ObservableCollection<ToneType> ToneTypes { get; }

        /// <summary>
        /// Gets or sets the currently selected tone type.
        /// </summary>
        ToneType SelectedToneType { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether a tone is playing.
        /// </summary>
        bool ToneIsPlaying { get; }

        /// <summary>
        /// Sets the point to the indicated frequency and the indicated intensity.
        /// </summary>
        /// <param name="frequency">The frequency to make the point.</param>
        /// <param name="intensity">The intensity to make the point.</param>
        void SetPoint(double frequency, double intensity, bool raiseEvent = true);

        /// <summary>
        /// Plays a tone for with a duration.
        /// </summary>
        /// <param name="duration">The duration to play the tone.</param>
        void PlayTone(double duration);

        /// <summary>
        /// Determines if the tone can play.
        /// </summary>
        /// <returns>True if the tone can be played, otherwise false.</returns>
        bool CanPlayTone();

        /// <summary>
        /// Stops the tone if it is able to be stopped.
        /// </summary>
        void StopTone();

        /// <summary>
        /// Determines if the tone can be stopped.
        /// </summary>
        /// <returns>True if the tone can be stopped, otherwise false.</returns>
        bool CanStopTone();

        /// <summary>
        /// Gets the minimum intensity for the indicated frequency.
        /// </summary>
        /// <param name="frequency">The frequency to return the minimum intensity.</param>
        /// <returns>The minimum intensity at the frequency indicated.</returns>
        double GetMinIntensity(double frequency);
        
        /// <summary>
        /// Gets the maximum intensity for the indicated frequency.
        /// </summary>
        /// <param name="frequency">The frequency to return the maximum intensity.</param>
        /// <returns>The maximum intensity at the frequency indicated.</returns>
        double GetMaxIntensity(double frequency);

        /// <summary>
        /// Increments the frequency to the next valid value. This
        /// will NOT be the next item in <see cref="TestableFrequencies" />.
        /// </summary>
        void IncrementFrequency();
        
        /// <summary>
        /// Determines if the frequency can be incremented.
        /// </summary>
        /// <returns>True is the frequency can be incremented to a higher frequency. False otherwise.</returns>
        bool CanIncrementFrequency();
        
        /// <summary>
        /// Decrements the frequency to the next valid value. This 
        /// will NOT be the next item in <see cref="TestableFrequencies" />.
        /// </summary>
        void DecrementFrequency();
        
        /// <summary>
        /// Determines if the frequency can be decremented.
        /// </summary>
        /// <returns>True is the frequency can be decremented to a lower frequency. False otherwise.</returns>
        bool CanDecrementFrequency();
        
        /// <summary>
        /// Incremets the tone intensity if possible.
        /// </summary>
        void IncrementIntensity();
        
        /// <summary>
        /// Determines if the intensity can be incremented.
        /// </summary>
        /// <returns>True is the intensity can be incremented to a higher intensity. False otherwise.</returns>
        bool CanIncrementIntensity();
        
        /// <summary>
        /// Decrements the tone intensity if possible.
        /// </summary>
        void DecrementIntensity();
        
        /// <summary>
        /// Determines if the intensity can be decremented.
        /// </summary>
        /// <returns>True is the intensity can be decremented to a lower intensity. False otherwise.</returns>
        bool CanDecrementIntensity();
    }
}
