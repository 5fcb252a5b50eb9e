/*
 * One measurement-method entry: the method with its identifier and name, a default transducer, an
 * optional default audiometric measurement, and the lists of transducer and measurement entries
 * offered under that method.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System.Collections.Generic;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPreferenceMeasurementMethod
    {
        MeasurementMethod MeasurementMethod { get; set; }
        string StringID { get; set; }
        Transducer DefaultTransducer { get; set; }
        AudiometricMeasurement? DefaultAudiometricMeasurement { get; set; }
        List<IPreferenceTransducer> Transducers { get; set; }
        List<IPreferenceAudiometricMeasurement> AudiometricMeasurements { get; set; }
        ObjectName Name { get; set; }
    }
}
