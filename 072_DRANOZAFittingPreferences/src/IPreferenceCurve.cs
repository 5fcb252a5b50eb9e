/*
 * A preference curve: its curve type, its sound input level, and a list of frequency-intensity
 * points.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPreferenceCurve
    {
        CurveType CurveType { get; set; }
        InputLevel SoundInputLevel { get; set; }
        List<IPreferencePoint> CurvePoints { get; set; }
    }
}
