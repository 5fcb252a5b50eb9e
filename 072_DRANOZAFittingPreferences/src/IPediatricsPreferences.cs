/*
 * Pediatric preference settings: a version, a curve, audiogram input settings, two real-ear input
 * sets, a modified flag, and an update method that takes another instance of the same contract.
 */
using System;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPediatricsPreferences
    {
        Version Version { get; }
        IPreferenceCurve NHLToEHLCurve { get; set; }
        bool IsModified { get; set; }
        IPreferenceAudiogramInputs PreferenceAudiogramInputs { get; set; }
        IPreferenceRealEarInputs PreferenceRECDInputs { get; set; }
        IPreferenceRealEarInputs PreferenceREUGInputs { get; set; }
        void UpdatePediatricsPreferences(IPediatricsPreferences pediatricsPreferences);
    }

}
