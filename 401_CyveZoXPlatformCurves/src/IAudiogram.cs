using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// The audiogram of one ear.
    /// </summary>
    public interface IAudiogram
    {
        EarSide Side { get; set; }

        IAudiogramCurve AirConduction { get; set; }

        IAudiogramCurve BoneConduction { get; set; }

        IAudiogramCurve UnComfortableLevel { get; set; }

        bool UsingInSituCurves { get; set; }
    }
}
