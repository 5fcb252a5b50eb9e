/*
 * Turns remaining hours into an approximate months, weeks and days split. GetRemainingTime
 * converts hours to days using the per-day use setting, removes whole months using fixed month
 * lengths, then whole weeks, and keeps the leftover days.
 */
using System;

using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Satisfy.Models
{
    public struct EstimatedRemainingTime
    {
        public int Months { get; set; }
        public int Weeks { get; set; }
        public int Days { get; set; }
    }

    public class RemainingTimeEstimator
    {
        static readonly double _MonthDays = 30.333;
        static readonly double _WeekDays = 7;

        public static EstimatedRemainingTime GetRemainingTime(double remainingHours, SatisfyPerDay perDayHours)
        {
            EstimatedRemainingTime result = new EstimatedRemainingTime();

            if (remainingHours <= 0 || perDayHours == null)
                return result;

            // The enum's integer value serves as hours per day. For example, 200 hours at 4 gives
            // 50 days, which splits into 1 month (30 days), 2 weeks (14 days) and 6 days.
            double days = remainingHours / (int)perDayHours.AverageUseTime;

            // Estimate Months
            int months = GetNumberOfMonths(days);
            // The table can exceed months times 30.333, so 60.7 days gives 2 months minus 61 days;
            // the clamp stops this from reaching -0.3.
            days = Math.Max(0, days - GetDaysInMonths(months));

            // Estimate Weeks
            int weeks = GetNumberOfWeeks(days);
            days -= (int)Math.Round(weeks * _WeekDays);

            result.Months = months;
            result.Weeks = weeks;
            // Under one day with no months or weeks shows as 1 day, so a positive remaining time
            // is never shown as zero.
            result.Days = (months == 0 && weeks == 0) && days < 1 ? 1 : (int)Math.Floor(days);

            return result;
        }

        private static int GetNumberOfMonths(double days) => (int)Math.Floor(days / _MonthDays);
        private static int GetNumberOfWeeks(double days) => (int)Math.Floor(days / _WeekDays);

        /// <summary>
        /// Calculate the exact number of days in a month, so the calculation is done properly.
        /// </summary>
        private static int GetDaysInMonths(int months)
        {
            if (months == 2)
                return 61;
            if (months == 3)
                return 91;
            if (months == 4)
                return 122;
            if (months == 5)
                return 152;
            if (months == 6)
                return 182;

            return (int)Math.Round(months * _MonthDays);
        }
    }

}
