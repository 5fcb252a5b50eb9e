/*
 * Contract for an audiogram for one ear: air and bone conduction, loudness discomfort and most
 * comfortable curves. Conventional and in-situ air conduction and discomfort curves have their own
 * getters and setters, and the UsingInSituCurves and UsingHostAudiogram flags sit beside them.
 * CurveChanged lets listeners react to curve edits.
 */
using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport.Interfaces
{
    public interface IAudiogram
    {
        void AddZeroIntensityACCurve();
        SysCurve AirConduction { get; set; }
        SysCurve BoneConduction { get; set; }
        void CopyAudiogramValues(Audiogram source);
        DateTime CreationDate { get; set; }
        event EventHandler<CurveChangeEventArgs> CurveChanged;
        EarSide EarSide { get; set; }
        SysCurve GetConventionalACCurve();
        SysCurve GetInSituACCurve();
        SysCurve GetConventionalLDLCurve();
        SysCurve GetInSituLDLCurve();
        /// <summary>
        /// Checks whether the air conduction curve holds the minimum set of frequencies that the
        /// caller needs before fitting.
        /// </summary>
        bool HasThreeRequiredACFrequencies();
        AudiometerHeadPhones HeadPhone { get; }
        bool IsZeroDBAudiogram();
        SysCurve LoudnessDiscomfort { get; set; }
        SysCurve MostComfortable { get; set; }
        void RemoveZeroIntensityACCurve();
        void SetConventionalACCurve(SysCurve value);
        void SetInSituACCurve(SysCurve value);
        void SetConventionalLDLCurve(SysCurve value);
        void SetInSituLDLCurve(SysCurve value);
        Boolean UsingHostAudiogram { get; set; }
        Boolean UsingInSituCurves { get; set; }
        bool Equals(Audiogram audiogram);
        void CopyAudiogramAssignedValues(Audiogram source);
    }
}
