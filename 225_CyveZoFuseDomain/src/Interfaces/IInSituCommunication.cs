/*
 * Contract for in-situ tone and microphone control. Frequency, amplitude, mode, duration and
 * microphone settings are properties, and playback is started, stopped and polled by methods.
 */
using System.Collections.ObjectModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Domain.Interfaces
{
    public interface IInSituCommunication
    {
        ReadOnlyCollection<double> AvailableFrequencies { get; }
        double ToneAmplitude { get; set; }
        double ToneFrequency { get; set; }
        InSituToneMode ToneMode { get; set; }
        double ToneDuration { get; set; }
        double MicGain { get; set; }
        bool MicEnable { get; set; }
        void StartProgram();
        void StartTone();
        void StopTone();
        bool IsToneDonePlaying();
        bool IsToneFrequecyAvailable(double frequency);

        /// <summary>
        /// Amplitude limits are SysCurve values, unlike the single double of ToneAmplitude.
        /// </summary>
        SysCurve MinToneAmplitude { get; }
        SysCurve MaxToneAmplitude { get; }
    }
}
