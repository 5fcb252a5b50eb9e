/*
 * Extends the shared AudiogramCurve with the ear side it belongs to.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    public class PatientAudiogramCurve : AudiogramCurve
    {
        public CyveZo.XPlatform.Common.EarSide EarSide { get; set; }
    }
}
