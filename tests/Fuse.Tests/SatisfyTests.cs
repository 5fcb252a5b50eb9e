using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Satisfy.Models;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// 263's estimate of the adaptation time left: the remaining hours at the chosen daily wear as months
    /// (the fixed day counts of two to six months), weeks and days; less than a day left shows as one day.
    /// </summary>
    public class SatisfyTests
    {
        private static (int, int, int) Estimate(double hours)
        {
            var time = RemainingTimeEstimator.GetRemainingTime(hours,
                new SatisfyPerDay(SatisfyPerDayHours.EightHours, new ObjectName(-1, "8")));
            return (time.Months, time.Weeks, time.Days);
        }

        [Fact]
        public void RemainingHoursAtTheDailyWearSplitIntoMonthsWeeksAndDays()
        {
            Assert.Equal((3, 1, 2), Estimate(800));
            Assert.Equal((0, 1, 5), Estimate(100));
            Assert.Equal((0, 0, 1), Estimate(4));
            Assert.Equal((0, 0, 0), Estimate(0));
        }
    }
}
