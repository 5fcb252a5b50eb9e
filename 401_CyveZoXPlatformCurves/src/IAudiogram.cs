using System;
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

        IAudiogramCurve MostComfortable { get; set; }

        DateTime CreationDate { get; set; }

        IAudiogramCurve InsituUnComfortableLevel { get; set; }

        bool UsingHostAudiogram { get; set; }

        bool HasConventionalData();

        IAudiogramCurve GetConventionalACCurve();

        void SetConventionalACCurve(IAudiogramCurve curve);

        IAudiogramCurve GetInSituACCurve();

        void SetInSituACCurve(IAudiogramCurve curve);

        IAudiogramCurve GetConventionalLDLCurve();

        void SetConventionalLDLCurve(IAudiogramCurve curve);

        IAudiogramCurve GetInSituLDLCurve();

        void SetInSituLDLCurve(IAudiogramCurve curve);

        void CopyAudiogramValues(Audiogram source);

        bool AreCurvesEqual(Audiogram audiogram, bool includeInSitu);
    }
}
