/*
 * Pairs one acoustic transform procedure value with a string identifier and a display name object.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPreferenceAcousticTransformProcedures
    {
        Acoustic_Transform_Procedures AcousticTransformProcedure { get; set; }
        string StringID { get; set; }
        ObjectName Name { get; set; }
    }
}
