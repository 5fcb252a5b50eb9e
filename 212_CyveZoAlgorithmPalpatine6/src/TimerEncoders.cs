/*
 * Registers shared timer properties with their configuration ranges and derives two values from
 * them through static transformations: the expiration period from the configured weeks and hours
 * per day, and the remaining hours from the end time and total use time. When the timer is
 * disabled, both derived values are set to -1, which matches the -1 lower bound declared for them.
 */
using System;
using DataLogging = CyveZo.XPlatform.ADL.Serializer.DataLoggingConverter;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// The two derived doubles allow -1 as their minimum so that they can carry the disabled
    /// marker.
    /// </summary>
    [Property("Timer.Enabled", typeof(bool), DefaultValue = false, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Timer.DurationWeeks", typeof(short), FromConfiguration = true, IsShared = true, DefaultValue = 4, MinValue = 1, MaxValue = 10, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Timer.AssumedHoursPerDay", typeof(short), FromConfiguration = true, IsShared = true, DefaultValue = 12, MinValue = 1, MaxValue = 24)]
    [Property("Timer.WarningPeriodHours", typeof(short), FromConfiguration = true, IsShared = true, DefaultValue = 12, MinValue = 1, MaxValue = 24)]
    [Property("Timer.ExpirationMelodyName", typeof(string), FromConfiguration = true, IsShared = true, DefaultValue = "TimerExpiryWarning")]
    [Property("Timer.ExpirationMelodyRepetitionIntervalSeconds", typeof(short), FromConfiguration = true, IsShared = true, DefaultValue = 10, MinValue = 0, MaxValue = 120)]
    [Property("Timer.ExpirationPeriodInHours", typeof(double), IsShared = true, MinValue = -1d, MaxValue = 2.98242529e+06)]
    [Property("Timer.RemainingDurationHours", typeof(double), IsShared = true, MinValue = -1d, MaxValue = 2.98242529e+06, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Timer.EndTime", typeof(double), IsShared = true, MinValue = 0d, MaxValue = 2.98242529e+06, DefaultValue = 0d)]
    public class TimerEncoders : BlackboardComponent
    {

        [PropertyTransformation]
        public static void CalculateExpirationPeriodInHours(
            bool timer_Enabled,
            short timer_DurationWeeks,
            short timer_AssumedHoursPerDay,
            out double timer_ExpirationPeriodInHours)
        {
            if (timer_Enabled)
            {
                // Uses the defaults 4 weeks, 7 days and 12 hours a day to give 336 hours. The
                // product is computed in int and then widened, and the largest allowed inputs give
                // 10 * 7 * 24 = 1680.
                double TempDuration = timer_DurationWeeks * 7 * timer_AssumedHoursPerDay;
                // Round due to possible to come from TimeCoy unit
                TempDuration = DataLogging.TimeCoy2TimeHours(DataLogging.TimeHours2TimeCoy(TempDuration));
                timer_ExpirationPeriodInHours = TempDuration;
            }
            else
            {
                // -1 marks a disabled timer and cannot be mistaken for a real period.
                timer_ExpirationPeriodInHours = -1;
            }
        }
        [PropertyTransformation]
        public static void CalculateTimerRemainingDuration(
            bool timer_Enabled,
            double dataLogging_TotalUseTime,
            double timer_EndTime,
            out double timer_RemainingDurationHours
            )
        {
            if (timer_Enabled)
            {
                // Clamps the result at zero once use time passes the end time. For example, an end
                // time of 336 and use time of 400 give 0 rather than -64, keeping -1 reserved for
                // a disabled timer.
                timer_RemainingDurationHours = Math.Max(timer_EndTime - dataLogging_TotalUseTime, 0);
            }
            else
            {
                timer_RemainingDurationHours = -1;
            }
        }
    }
}
