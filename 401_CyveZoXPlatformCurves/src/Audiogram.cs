using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// The audiogram of one ear.
    /// </summary>
    public class Audiogram : IAudiogram, ICloneable
    {
        public Audiogram()
        {
        }

        /// <summary>
        /// An audiogram of the ear, with no curves yet.
        /// </summary>
        public Audiogram(EarSide side)
        {
            Side = side;
        }

        /// <summary>
        /// An audiogram of the ear whose air, bone and discomfort curves have a point, holding no value, at each frequency.
        /// </summary>
        public Audiogram(EarSide side, IEnumerable<short> frequencies)
        {
            Side = side;
            AirConduction = CreateCurve(AudiogramCurveType.AirConduction, frequencies);
            BoneConduction = CreateCurve(AudiogramCurveType.BoneConduction, frequencies);
            UnComfortableLevel = CreateCurve(AudiogramCurveType.UCL, frequencies);
        }

        public EarSide Side { get; set; }

        public AudiometerPhoneType MeasuredPhoneType { get; set; }

        public IAudiogramCurve AirConduction { get; set; }

        public IAudiogramCurve BoneConduction { get; set; }

        public IAudiogramCurve UnComfortableLevel { get; set; }

        public IAudiogramCurve MostComfortable { get; set; }

        public DateTime CreationDate { get; set; }

        public bool UsingInSituCurves { get; set; }

        /// <summary>
        /// Whether every air-conduction threshold is 0 dB (or none is given).
        /// </summary>
        /// <summary>
        /// The in-situ discomfort levels: the discomfort curve when the audiogram holds in-situ curves, else null.
        /// </summary>
        public IAudiogramCurve InsituUnComfortableLevel => UsingInSituCurves ? UnComfortableLevel : null;

        /// <summary>
        /// The air conduction curve measured with an audiometer, or null when the audiogram holds in-situ curves.
        /// </summary>
        public IAudiogramCurve GetConventionalACCurve() => UsingInSituCurves ? null : AirConduction;

        /// <summary>
        /// The air conduction curve measured in-situ, or null when the audiogram holds audiometer curves.
        /// </summary>
        public IAudiogramCurve GetInSituACCurve() => UsingInSituCurves ? AirConduction : null;

        /// <summary>
        /// The discomfort levels measured with an audiometer, or null when the audiogram holds in-situ curves.
        /// </summary>
        public IAudiogramCurve GetConventionalLDLCurve() => UsingInSituCurves ? null : UnComfortableLevel;

        /// <summary>
        /// The discomfort levels measured in-situ, or null when the audiogram holds audiometer curves.
        /// </summary>
        public IAudiogramCurve GetInSituLDLCurve() => InsituUnComfortableLevel;

        public bool IsZeroDBAudiogram()
        {
            return AirConduction == null || AirConduction.CurvePoints.All(p => double.IsNaN(p.Intensity) || p.Intensity == 0);
        }

        /// <summary>
        /// Whether no curve of the audiogram holds a value.
        /// </summary>
        public bool IsNoDataAudiogram()
        {
            return new[] { AirConduction, BoneConduction, UnComfortableLevel, MostComfortable }.All(c => c == null || !c.HasData());
        }

        /// <summary>
        /// Takes the source's phone type and its values at the frequencies of this audiogram's curves.
        /// </summary>
        public void CopyAudiogramValues(Audiogram source)
        {
            if (source == null)
            {
                return;
            }

            MeasuredPhoneType = source.MeasuredPhoneType;
            AirConduction?.CopyValues(source.AirConduction);
            BoneConduction?.CopyValues(source.BoneConduction);
            UnComfortableLevel?.CopyValues(source.UnComfortableLevel);
        }

        public object Clone()
        {
            var copy = (Audiogram)MemberwiseClone();
            copy.AirConduction = AirConduction?.Clone() as IAudiogramCurve;
            copy.BoneConduction = BoneConduction?.Clone() as IAudiogramCurve;
            copy.UnComfortableLevel = UnComfortableLevel?.Clone() as IAudiogramCurve;
            copy.MostComfortable = MostComfortable?.Clone() as IAudiogramCurve;
            return copy;
        }

        private static AudiogramCurve CreateCurve(AudiogramCurveType type, IEnumerable<short> frequencies)
        {
            var curve = new AudiogramCurve(type);
            foreach (var frequency in frequencies)
            {
                curve.CurvePoints.Add(new AudiogramPoint(frequency));
            }

            return curve;
        }
    }
}
