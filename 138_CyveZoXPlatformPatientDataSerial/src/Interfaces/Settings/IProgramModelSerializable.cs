/*
 * Contract for one program in an ear's remote settings: its index, environment name, gain offsets
 * and feature list.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.PatientDataSerializable.Settings;

namespace CyveZo.XPlatform.PatientDataSerializable.Interfaces.Settings
{
    public interface IProgramModelSerializable
    {
        List<FeatureModelSerializable> Features { get; set; }

        string Environment { get; set; }

        short[] GainOffsets { get; set; }

        short ProgramIndex { get; set; }
    }
}
