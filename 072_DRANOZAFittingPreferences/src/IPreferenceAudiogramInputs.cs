/*
 * Audiogram input settings: an optional default measurement method plus the list of
 * measurement-method entries to choose from.
 */
using CyveZo.XPlatform.FittingRules.Interfaces;
using System.Collections.Generic;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPreferenceAudiogramInputs
    {
        MeasurementMethod? DefaultMeasurementMethod { get; set; }
        List<IPreferenceMeasurementMethod> PreferenceMeasurementMethods { get; set; }
    }
}
