// Stand-in for the input classes of the NAL-NL3 .NET prescription library (namespace NALNL3), which
// no registry serves: user, device, threshold and acoustics inputs with only the members that
// 376_CyveZoXPlatformFittingRulesThird calls. Predicted transforms are plain smooth curves, not
// the library's data.
using System;

namespace NALNL3
{
    public class User
    {
        public User(AgeGroup ageGroup, Gender gender, Experience experience, Language language)
        {
            AgeGroup = ageGroup;
            Gender = gender;
            Experience = experience;
            Language = language;
        }

        public User(bool isChild, Gender gender, Experience experience, Language language)
            : this(isChild ? AgeGroup.Children : AgeGroup.Adult, gender, experience, language)
        {
        }

        public User(int ageYears, int ageMonths, Gender gender, Experience experience, Language language)
            : this(ageYears < 18 ? AgeGroup.Children : AgeGroup.Adult, gender, experience, language)
        {
            AgeYears = ageYears;
            AgeMonths = ageMonths;
        }

        public User(DateTime dateOfBirth, Gender gender, Experience experience, Language language)
            : this(MonthsSince(dateOfBirth) / 12, MonthsSince(dateOfBirth) % 12, gender, experience, language)
        {
        }

        public AgeGroup AgeGroup { get; }
        public Gender Gender { get; }
        public Experience Experience { get; }
        public Language Language { get; }
        public int AgeYears { get; set; }
        public int AgeMonths { get; set; }

        private static int MonthsSince(DateTime date)
        {
            var now = DateTime.Today;
            return Math.Max(0, (now.Year - date.Year) * 12 + now.Month - date.Month - (now.Day < date.Day ? 1 : 0));
        }
    }

    public class TargetParameters
    {
        public TargetParameters(double[] levels, NL3Module module, CompressionSpeed compressionSpeed, double compressionThreshold, InputSignalType inputSignalType)
        {
            Levels = levels;
            Module = module;
            CompressionSpeed = compressionSpeed;
            CompressionThreshold = compressionThreshold;
            InputSignalType = inputSignalType;
        }

        public double[] Levels { get; }
        public NL3Module Module { get; }
        public CompressionSpeed CompressionSpeed { get; }
        public double CompressionThreshold { get; }
        public InputSignalType InputSignalType { get; set; }
    }

    public abstract class Device
    {
    }

    public class NoDevice : Device
    {
    }

    public class HearingAid : Device
    {
        public HearingAid(Limiting limiting, int channels)
        {
            Limiting = limiting;
            Channels = channels;
        }

        public Limiting Limiting { get; }
        public int Channels { get; }
    }

    public class Devices
    {
        public Devices(Device left, Device right)
        {
            Left = left;
            Right = right;
        }

        public Device Left { get; }
        public Device Right { get; }
    }

    public class AudiometricThresholds
    {
        public AudiometricThresholds(double[] airConductionFrequencies, double[] airConductionIntensities)
            : this(airConductionFrequencies, airConductionIntensities, null, null)
        {
        }

        public AudiometricThresholds(double[] airConductionFrequencies, double[] airConductionIntensities,
            double[] boneConductionFrequencies, double[] boneConductionIntensities)
        {
            AirConductionFrequencies = airConductionFrequencies ?? Array.Empty<double>();
            AirConductionIntensities = airConductionIntensities ?? Array.Empty<double>();
            BoneConductionFrequencies = boneConductionFrequencies ?? Array.Empty<double>();
            BoneConductionIntensities = boneConductionIntensities ?? Array.Empty<double>();
        }

        public double[] AirConductionFrequencies { get; }
        public double[] AirConductionIntensities { get; }
        public double[] BoneConductionFrequencies { get; }
        public double[] BoneConductionIntensities { get; }
    }

    public class AudiometricMeasures
    {
        public AudiometricMeasures(AudiometricThresholds left, AudiometricThresholds right)
        {
            Left = left;
            Right = right;
        }

        public AudiometricThresholds Left { get; }
        public AudiometricThresholds Right { get; }
    }

    public abstract class REUR
    {
        public double[] REURFrequencies { get; protected set; } = NL3.Frequencies;
        public double[] REURValues { get; protected set; }
    }

    public class PredictedREUR : REUR
    {
        public PredictedREUR(User user, MicPosition micPosition, MicDirection micDirection)
        {
            // Plain ear-canal resonance: a bell around 2.7 kHz, a little smaller for a child's ear.
            var peak = user.AgeGroup == AgeGroup.Children ? 12.0 : 15.0;
            REURValues = Array.ConvertAll(REURFrequencies, f => Math.Round(peak * Math.Exp(-Math.Pow(Math.Log2(f / 2700.0), 2)), 1));
        }
    }

    public class MeasuredREUR : REUR
    {
        public MeasuredREUR(double[] measuredValues, MicPosition micPosition, MicDirection micDirection)
        {
            REURValues = NL3.Fit(measuredValues);
        }
    }

    public abstract class RECD
    {
        public double[] RECDFrequencies { get; protected set; } = NL3.Frequencies;
        public double[] RECDValues { get; protected set; }
    }

    public class PredictedRECD : RECD
    {
        public PredictedRECD(User user, Tubing tubing, Vent vent, FittingDepth fittingDepth, AidType aidType, Earpiece earpiece)
        {
            // Plain RECD: rises with frequency from 500 Hz, larger for a child's smaller ear canal.
            var extra = user.AgeGroup == AgeGroup.Children ? 5.0 : 0.0;
            RECDValues = Array.ConvertAll(RECDFrequencies, f => Math.Round(Math.Max(0, 3 * Math.Log2(f / 500.0)) + extra, 1));
        }
    }

    public class MeasuredRECD : RECD
    {
        public MeasuredRECD(double[] measuredValues, Coupler coupler, Tubing tubing, Vent vent, FittingDepth fittingDepth, AidType aidType, Earpiece earpiece)
        {
            RECDValues = NL3.Fit(measuredValues);
        }
    }

    public class RealEarAcoustics
    {
        public RealEarAcoustics(REUR left, REUR right)
        {
            Left = left;
            Right = right;
        }

        public REUR Left { get; }
        public REUR Right { get; }
    }

    public class CouplerAcoustics
    {
        public CouplerAcoustics(RECD left, RECD right)
        {
            Left = left;
            Right = right;
        }

        public RECD Left { get; }
        public RECD Right { get; }
    }
}
