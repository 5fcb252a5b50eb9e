/*
 * Each class pairs a setting value from the common enums (hours per day, duration in days,
 * turn-off curve) with an ObjectName, and ToString returns that name's StringValue so each option
 * shows as its name.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Satisfy.Models
{
    public class SatisfyPerDay
    {
        public SatisfyPerDay(SatisfyPerDayHours averageUseTime, ObjectName name)
        {
            AverageUseTime = averageUseTime;
            Name = name;
        }

        public ObjectName Name { get; private set; }
        /// <summary>
        /// GetRemainingTime reads this enum's integer value as the hours of use per day.
        /// </summary>
        public SatisfyPerDayHours AverageUseTime { get; private set; }

        public override string ToString() => Name.StringValue;
    }

    public class SatisfyDuration
    {
        public SatisfyDuration(SatisfyDurationDays duration, ObjectName name)
        {
            Duration = duration;
            Name = name;
        }

        public ObjectName Name { get; private set; }
        public SatisfyDurationDays Duration { get; private set; }

        public override string ToString() => Name.StringValue;
    }

    public class TurnOffOption
    {
        public TurnOffOption(SatisfyCurves satisfyCurveOption, ObjectName name)
        {
            SatisfyTurnOffOption = satisfyCurveOption;
            Name = name;
        }
        /// <summary>
        /// Unlike in the other two classes, these properties stay publicly settable after
        /// construction.
        /// </summary>
        public SatisfyCurves SatisfyTurnOffOption { get; set; }
        public ObjectName Name { get; set; }

        public override string ToString() => Name.StringValue;
    }
}
