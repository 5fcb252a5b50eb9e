/*
 * Serializable program within one ear's settings. Unlike Programs in
 * RemoteSettingModelSerializable, Features and GainOffsets stay null until they are set.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.PatientDataSerializable.Interfaces.Settings;

namespace CyveZo.XPlatform.PatientDataSerializable.Settings
{
    [Serializable]
    public class ProgramModelSerializable : IProgramModelSerializable
    {
        public short ProgramIndex { get; set; }

        public short[] GainOffsets { get; set; }

        public string Environment { get; set; }

        public List<FeatureModelSerializable> Features { get; set;  }
    }
}
