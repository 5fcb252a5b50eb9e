/*
 * Fills the Name of each pediatrics preference object with the localized string found by its
 * StringID. The IPediatricsPreferences overload walks the whole tree. The audiogram inputs lead to
 * measurement methods and then to their transducers and audiometric measurements. The RECD and
 * REUG inputs lead to acoustic transform procedures. Every overload does nothing when the string
 * service is null, and null collections and null items are skipped. The receiver itself must not
 * be null, because its members are read without a check.
 */
using System.Text;

using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse2.Pediatrics.Support.ExtensionMethods
{
    public static class PediatricsPreferencesNameExtentions
    {
        #region methods

        /// <summary>
        /// Whatever GetString returns replaces the current name.
        /// </summary>
        public static void UpdateNames(this IPreferenceTransducer transducer, IStringServiceManager stringServiceManager)
        {
            if (stringServiceManager != null)
            {
                transducer.Name = stringServiceManager.GetString(transducer.StringID);
            }
        }

        public static void UpdateNames(this IPreferenceAudiometricMeasurement measurement, IStringServiceManager stringServiceManager)
        {
            if (stringServiceManager != null)
            {
                measurement.Name = stringServiceManager.GetString(measurement.StringID);
            }
        }

        /// <summary>
        /// The method's own name is set first, then each non-null child in both of its lists.
        /// </summary>
        public static void UpdateNames(this IPreferenceMeasurementMethod method, IStringServiceManager stringServiceManager)
        {
            if (stringServiceManager != null)
            {
                method.Name = stringServiceManager.GetString(method.StringID);

                if (method.Transducers != null)
                {
                    // The loops use Count and the indexer, so each collection must support indexed
                    // access.
                    for (int index = 0; index < method.Transducers.Count; index++)
                    {
                        IPreferenceTransducer transducer = method.Transducers[index];

                        if (transducer != null)
                        {
                            UpdateNames(transducer, stringServiceManager);
                        }
                    }
                }

                if (method.AudiometricMeasurements != null)
                {
                    for (int index = 0; index < method.AudiometricMeasurements.Count; index++)
                    {
                        var audiometricMeasurement = method.AudiometricMeasurements[index];

                        if (audiometricMeasurement != null)
                        {
                            UpdateNames(audiometricMeasurement, stringServiceManager);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The inputs object gets no name of its own here; only the methods inside it are renamed.
        /// </summary>
        public static void UpdateNames(this IPreferenceAudiogramInputs inputs, IStringServiceManager stringServiceManager)
        {
            if (stringServiceManager != null)
            {
                if (inputs.PreferenceMeasurementMethods != null)
                {
                    for (int index = 0; index < inputs.PreferenceMeasurementMethods.Count; index++)
                    {
                        var method = inputs.PreferenceMeasurementMethods[index];

                        if (method != null)
                        {
                            UpdateNames(method, stringServiceManager);
                        }
                    }
                }
            }
        }

        public static void UpdateNames(this IPreferenceAcousticTransformProcedures procedures, IStringServiceManager stringServiceManager)
        {
            if (stringServiceManager != null)
            {
                procedures.Name = stringServiceManager.GetString(procedures.StringID);
            }
        }

        /// <summary>
        /// The inputs' own name is set first, then each non-null procedure.
        /// </summary>
        public static void UpdateNames(this IPreferenceRealEarInputs inputs, IStringServiceManager stringServiceManager)
        {
            if (stringServiceManager != null)
            {
                inputs.Name = stringServiceManager.GetString(inputs.StringID);

                if (inputs.AcousticTransformProcedures != null)
                {
                    for (int index = 0; index < inputs.AcousticTransformProcedures.Count; index++)
                    {
                        var procedures = inputs.AcousticTransformProcedures[index];

                        if (procedures != null)
                        {
                            UpdateNames(procedures, stringServiceManager);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three branches are independent, so any missing input set is skipped while the others
        /// are still renamed.
        /// </summary>
        public static void UpdateNames(this IPediatricsPreferences preferences, IStringServiceManager stringServiceManager)
        {
            if (stringServiceManager != null)
            {
                if (preferences.PreferenceAudiogramInputs != null)
                {
                    UpdateNames(preferences.PreferenceAudiogramInputs, stringServiceManager);
                }

                if (preferences.PreferenceRECDInputs != null)
                {
                    UpdateNames(preferences.PreferenceRECDInputs, stringServiceManager);
                }

                if (preferences.PreferenceREUGInputs != null)
                {
                    UpdateNames(preferences.PreferenceREUGInputs, stringServiceManager);
                }
            }
        }

        #endregion
    }
}
