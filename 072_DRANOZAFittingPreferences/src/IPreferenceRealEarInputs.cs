/*
 * Real-ear input settings: an identifier and name, an optional default acoustic transform
 * procedure, and the list of procedure entries to choose from.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPreferenceRealEarInputs
    {
        string StringID { get; set; }
        ObjectName Name { get; set; }
        Acoustic_Transform_Procedures? DefaultAcousticTransformProcedure { get; set; }
        List<IPreferenceAcousticTransformProcedures> AcousticTransformProcedures { get; set; }
    }
}
