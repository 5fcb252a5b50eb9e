/*
 * Defines event argument types that pass values from an edit run, a tone and a value change to
 * their subscribers. Each constructor stores its arguments in properties that outside code can
 * only read, except ChangeEventArgs.NewValue.
 */
using System;
using System.Timers;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// MapEdit completion event argument.
    /// </summary>
    public class CompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Pairs the duration reached when the run ended with its final status; no unit is fixed
        /// here, so it is whatever the raiser passes.
        /// </summary>
        public CompletedEventArgs(double duration, CompletionStatus status)
        {
            this.ProgressedDuration = duration;
            this.Status = status;
        }

        public double ProgressedDuration { get; private set; }

        public CompletionStatus Status { get; private set; }
    }

    /// <summary>
    /// MapEdit progress event argument.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the duration reached so far, without a status.
        /// </summary>
        public ProgressEventArgs(double duration)
        {
            this.ProgressedDuration = duration;
        }

        public double ProgressedDuration { get; private set; }
    }

    /// <summary>
    /// Tone event argument.
    /// </summary>
    public class ToneEventArgs : EventArgs
    {
        public ToneEventArgs(double frequency, double intensity)
        {
            this.Frequency = frequency;
            this.Intensity = intensity;
        }

        public double Frequency { get; private set; }
        public double Intensity { get; private set; }
    }

    /// <summary>
    /// Value change event argument.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ChangeEventArgs<T> : EventArgs
    {
        /// <summary>
        /// For reference types, both properties hold the caller's objects rather than copies.
        /// </summary>
        public ChangeEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; private set; }
        /// <summary>
        /// Unlike OldValue, this setter is public, so a handler can replace the new value after
        /// construction.
        /// </summary>
        public T NewValue { get; set; }
    }

    /// <summary>
    /// Tone response event argument.
    /// </summary>
    public class ToneResponseEventArgs : EventArgs
    {
        public ToneResponseEventArgs(double frequency, double intensity, bool noResponse)
        {
            this.Frequency = frequency;
            this.Intensity = intensity;
            // Stored as given; frequency and intensity are kept even when this flag is true.
            this.NoResponse = noResponse;
        }

        public double Frequency { get; private set; }
        public double Intensity { get; private set; }
        public bool NoResponse { get; private set; }
    }
}
