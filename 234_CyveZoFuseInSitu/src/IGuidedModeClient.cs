namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Defines a client API to use when executing guided measurement solutions.
    /// </summary>
    public interface IGuidedModeClient
    {
        #region [methods]
        /// <summary>
        /// Reads the current intensity from the server.
        /// </summary>
        /// <returns>The current intensity on the server.</returns>
        double GetCurrentIntensity();

        /// <summary>
        /// Reads the maximum intensity from the server.
        /// </summary>
        /// <returns>The maximum achievable intensity on the server.</returns>
        double GetMaxIntensity();

        /// <summary>
        /// Reads the minimum intensity from the server.
        /// </summary>
        /// <returns>The minimum intensity on the server.</returns>
        double GetMinIntensity();

        /// <summary>
        /// Reads the current frequency from the server.
        /// </summary>
        /// <returns>The current frequency on the server.</returns>
        double GetCurrentFrequency();

        /// <summary>
        /// Reads the maximum frequency from the server.
        /// </summary>
        /// <returns>Teh maximum achievable frequency on the server.</returns>
        double GetMaxFrequency();

        /// <summary>
        /// Reads the minimum frequency from the server.
        /// </summary>
        /// <returns>The minimum frequency on the server.</returns>
        double GetMinFrequency();

        /// <summary>
        /// Sets the intensity on the server.
        /// </summary>
        /// <param name="value">The intensity to set on the server.</param>
        void SetIntensity(double value);

        /// <summary>
        /// Sets the frequency on the server.
        /// </summary>
        /// <param name="value">The frequency to set on the server.</param>
        void SetFrequency(double value);

        /// <summary>
        /// Marks the server as the user has responded.
        /// </summary>
        void MarkResponse();

        /// <summary>
        /// Marks the server as the user has not responded.
        /// </summary>
        void MarkNoResponse();

        /// <summary>
        /// Gets the frequency that is one octave above the reference frequency.
        /// </summary>
        /// <param name="reference">The reference frequency.</param>
        /// <returns>The frequency one octave above the reference frequency. NaN if the frequency doesn't exist.</returns>
        double GetOctaveAbove(double reference);

        /// <summary>
        /// Gets the frequency that is one octave below the reference frequency.
        /// </summary>
        /// <param name="reference">The reference frequency.</param>
        /// <returns>The frequency one octave below the reference frequency. NaN if the frequency doesn't exist.</returns>
        double GetOctaveBelow(double reference);

        /// <summary>
        /// Gets the frequency that is one inter-octave above the reference frequency.
        /// </summary>
        /// <param name="reference">The reference frequency.</param>
        /// <returns>The frequency one inter-octave above the reference frequency. NaN if the frequency doesn't exist.</returns>
        double GetInterOctaveAbove(double reference);

        /// <summary>
        /// Gets the frequency that is one inter-octave below the reference frequency.
        /// </summary>
        /// <param name="reference">The reference frequency.</param>
        /// <returns>The frequency one inter-octave below the reference frequency. NaN if the frequency doesn't exist.</returns>
        double GetInterOctaveBelow(double reference);

        /// <summary>
        /// Determines if the frequency is an inter-octave frequency.
        /// </summary>
        /// <param name="frequency">The frequency to test for inter-octave.</param>
        /// <returns>True is the frequency is an inter-octave frequency. Returns false otherwise.</returns>
        bool IsInterOctave(double frequency);

        /// <summary>
        /// Gets the intensity that has been unanimously marked for a given frequency.
        /// </summary>
        /// <param name="frequency">The frequency for which to retrieve the unanimously marked intensity.</param>
        /// <returns>The maximum intensity for which no subject has responded when stepping the intensity in descending order. .NET double.NaN if no intensity is unanimously marked.</returns>
        double GetMarkedIntensity(double frequency);
        #endregion
    }
}
