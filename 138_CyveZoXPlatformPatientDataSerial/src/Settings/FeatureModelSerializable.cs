/*
 * Serializable feature entry of a program. All three members are strings and start null.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable.Interfaces.Settings;

namespace CyveZo.XPlatform.PatientDataSerializable.Settings
{
    [Serializable]
    public class FeatureModelSerializable : IFeatureModelSerializable
    {
        public string FeatureId { get; set; }

        public string FeatureStringId { get; set; }

        public string Value { get; set; }
    }
}
