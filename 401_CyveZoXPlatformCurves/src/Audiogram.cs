using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Json;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// The audiogram of one ear.
    /// </summary>
    public class Audiogram : IAudiogram, ICloneable
    {
        private IAudiogramCurve _AirConduction;
        private IAudiogramCurve _InSituAirConduction;
        private IAudiogramCurve _UnComfortableLevel;
        private IAudiogramCurve _InSituUnComfortableLevel;

        public Audiogram()
        {
        }

        /// <summary>
        /// An audiogram of the ear whose air, bone, discomfort and most comfortable curves, conventional and in-situ,
        /// hold no point yet.
        /// </summary>
        public Audiogram(EarSide side)
        {
            Side = side;
            AirConduction = new AudiogramCurve(AudiogramCurveType.AirConduction);
            _InSituAirConduction = new AudiogramCurve(AudiogramCurveType.AC_insitu);
            BoneConduction = new AudiogramCurve(AudiogramCurveType.BoneConduction);
            UnComfortableLevel = new AudiogramCurve(AudiogramCurveType.UCL);
            _InSituUnComfortableLevel = new AudiogramCurve(AudiogramCurveType.UCL_insitu);
            MostComfortable = new AudiogramCurve(AudiogramCurveType.MostComfortable);
        }

        /// <summary>
        /// An audiogram of the ear created at the given date, its curves holding no point yet.
        /// </summary>
        public Audiogram(EarSide side, DateTime creationDate) : this(side)
        {
            CreationDate = creationDate;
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

        /// <summary>
        /// The air conduction curve in use: the in-situ one when the audiogram uses in-situ curves, else the conventional one.
        /// </summary>
        [JsonConverter(typeof(ConcreteTypeJsonConverter<IAudiogramCurve, AudiogramCurve>))]
        public IAudiogramCurve AirConduction
        {
            get => UsingInSituCurves ? _InSituAirConduction : _AirConduction;
            set
            {
                if (UsingInSituCurves)
                    _InSituAirConduction = value;
                else
                    _AirConduction = value;
            }
        }

        [JsonConverter(typeof(ConcreteTypeJsonConverter<IAudiogramCurve, AudiogramCurve>))]
        public IAudiogramCurve BoneConduction { get; set; }

        /// <summary>
        /// The discomfort levels in use: the in-situ ones when the audiogram uses in-situ curves, else the conventional ones.
        /// </summary>
        [JsonConverter(typeof(ConcreteTypeJsonConverter<IAudiogramCurve, AudiogramCurve>))]
        public IAudiogramCurve UnComfortableLevel
        {
            get => UsingInSituCurves ? _InSituUnComfortableLevel : _UnComfortableLevel;
            set
            {
                if (UsingInSituCurves)
                    _InSituUnComfortableLevel = value;
                else
                    _UnComfortableLevel = value;
            }
        }

        [JsonConverter(typeof(ConcreteTypeJsonConverter<IAudiogramCurve, AudiogramCurve>))]
        public IAudiogramCurve MostComfortable { get; set; }

        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Whether the air conduction and discomfort curves in use are the in-situ ones; JSON reads it before the curves it places.
        /// </summary>
        [JsonProperty(Order = -2)]
        public bool UsingInSituCurves { get; set; }

        /// <summary>
        /// Whether the audiogram comes from the host (the patient database) rather than from the instrument.
        /// </summary>
        public bool UsingHostAudiogram { get; set; }

        /// <summary>
        /// The discomfort levels measured in-situ.
        /// </summary>
        [JsonConverter(typeof(ConcreteTypeJsonConverter<IAudiogramCurve, AudiogramCurve>))]
        public IAudiogramCurve InsituUnComfortableLevel
        {
            get => _InSituUnComfortableLevel;
            set => _InSituUnComfortableLevel = value;
        }

        /// <summary>
        /// The air conduction curve measured with an audiometer.
        /// </summary>
        public IAudiogramCurve GetConventionalACCurve() => _AirConduction;

        public void SetConventionalACCurve(IAudiogramCurve curve) => _AirConduction = curve;

        /// <summary>
        /// The air conduction curve measured in-situ.
        /// </summary>
        public IAudiogramCurve GetInSituACCurve() => _InSituAirConduction;

        public void SetInSituACCurve(IAudiogramCurve curve) => _InSituAirConduction = curve;

        /// <summary>
        /// The discomfort levels measured with an audiometer.
        /// </summary>
        public IAudiogramCurve GetConventionalLDLCurve() => _UnComfortableLevel;

        public void SetConventionalLDLCurve(IAudiogramCurve curve) => _UnComfortableLevel = curve;

        /// <summary>
        /// The discomfort levels measured in-situ.
        /// </summary>
        public IAudiogramCurve GetInSituLDLCurve() => _InSituUnComfortableLevel;

        public void SetInSituLDLCurve(IAudiogramCurve curve) => _InSituUnComfortableLevel = curve;

        /// <summary>
        /// Whether the conventional air conduction curve holds at least <paramref name="minimumPoints"/> thresholds.
        /// </summary>
        public bool HasMinimumPoints(int minimumPoints = 2)
        {
            return _AirConduction?.CurvePoints != null && _AirConduction.CurvePoints.Count(p => !double.IsNaN(p.Intensity)) >= minimumPoints;
        }

        /// <summary>
        /// Whether any conventional curve (air, bone, discomfort or most comfortable) holds a value.
        /// </summary>
        public bool HasConventionalData()
        {
            return new[] { _AirConduction, BoneConduction, _UnComfortableLevel, MostComfortable }.Any(c => c != null && c.HasData());
        }

        /// <summary>
        /// Whether the other audiogram is of the same side and holds the same points in its air, bone, discomfort and
        /// most comfortable curves; with <paramref name="includeInSitu"/>, in its in-situ curves too.
        /// </summary>
        public bool AreCurvesEqual(Audiogram audiogram, bool includeInSitu)
        {
            if (audiogram == null || Side != audiogram.Side)
            {
                return false;
            }

            var curves = new List<(IAudiogramCurve, IAudiogramCurve)>
            {
                (_AirConduction, audiogram._AirConduction), (BoneConduction, audiogram.BoneConduction),
                (_UnComfortableLevel, audiogram._UnComfortableLevel), (MostComfortable, audiogram.MostComfortable),
            };
            if (includeInSitu)
            {
                curves.Add((_InSituAirConduction, audiogram._InSituAirConduction));
                curves.Add((_InSituUnComfortableLevel, audiogram._InSituUnComfortableLevel));
            }
            return curves.All(c => AreCurvesEqual(c.Item1, c.Item2));
        }

        private static bool AreCurvesEqual(IAudiogramCurve first, IAudiogramCurve second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            return first.AllFrequencies.SequenceEqual(second.AllFrequencies) && first.GetIntensities().SequenceEqual(second.GetIntensities());
        }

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
        /// Takes the source's phone type and its values at the frequencies of this audiogram's curves; a curve this
        /// audiogram does not have yet, or that holds no point, is taken as a copy of the source's.
        /// </summary>
        public void CopyAudiogramValues(Audiogram source)
        {
            if (source == null)
            {
                return;
            }

            MeasuredPhoneType = source.MeasuredPhoneType;
            _AirConduction = CopyCurve(_AirConduction, source._AirConduction);
            _InSituAirConduction = CopyCurve(_InSituAirConduction, source._InSituAirConduction);
            BoneConduction = CopyCurve(BoneConduction, source.BoneConduction);
            _UnComfortableLevel = CopyCurve(_UnComfortableLevel, source._UnComfortableLevel);
            _InSituUnComfortableLevel = CopyCurve(_InSituUnComfortableLevel, source._InSituUnComfortableLevel);
            MostComfortable = CopyCurve(MostComfortable, source.MostComfortable);
        }

        private static IAudiogramCurve CopyCurve(IAudiogramCurve target, IAudiogramCurve source)
        {
            if (target == null || (target.CurvePoints.Count == 0 && source != null))
            {
                return source?.Clone() as IAudiogramCurve;
            }

            target.CopyValues(source);
            return target;
        }

        public object Clone()
        {
            var copy = (Audiogram)MemberwiseClone();
            copy._AirConduction = _AirConduction?.Clone() as IAudiogramCurve;
            copy._InSituAirConduction = _InSituAirConduction?.Clone() as IAudiogramCurve;
            copy.BoneConduction = BoneConduction?.Clone() as IAudiogramCurve;
            copy._UnComfortableLevel = _UnComfortableLevel?.Clone() as IAudiogramCurve;
            copy._InSituUnComfortableLevel = _InSituUnComfortableLevel?.Clone() as IAudiogramCurve;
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
