using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Satisfy.ViewModels;
using CyveZo.Fuse.UI.Satisfy.Models;
using Xunit;
using static Fuse.Tests.TalrelioTests;

namespace Fuse.Tests
{
    /// <summary>
    /// 263's estimate of the adaptation time left: the remaining hours at the chosen daily wear as months
    /// (the fixed day counts of two to six months), weeks and days; less than a day left shows as one day.
    /// </summary>
    [Collection("Logger")]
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

        // 486.4 hours at 8 a day is 60.8 days: two months, whose fixed 61 days leave nothing for weeks.
        [Fact]
        public void JustOverTwoMonthsShowsNoNegativeWeeks()
        {
            Assert.Equal((2, 0, 0), Estimate(486.4));
        }

        // 263's ear view models, linked: a duration or on/off chosen on one ear is made on the other, its time
        // left worked out again from its own daily wear; on/off is reported as a change that weighs the sync.
        [Fact]
        public void LinkedEarsTakeTheOtherEarsChoices()
        {
            // The satisfy service reads features through ConfigMan, started as the program starts it.
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = System.AppContext.BaseDirectory;
            _ = ConfigMan.Instance;
            // A product whose instruments offer Satisfy, off.
            var product = (ActiveProduct)RuntimeHelpers.GetUninitializedObject(typeof(ActiveProduct));
            product.HIFeatures = new() { ["Satisfy.Enabled"] = new Feature { ID = "Satisfy.Enabled", Value = false } };
            var session = FakeSession.With(new() { ["GetActiveProduct"] = _ => product });
            var reports = new List<bool>();
            var right = new SatisfyEarSideViewModel(session, new StringServiceManager(), EarSide.RIGHT_EAR, reports.Add) { UILinked = true };
            var left = new SatisfyEarSideViewModel(session, new StringServiceManager(), EarSide.LEFT_EAR, reports.Add);
            right.OtherSideViewModel = left;

            right.SelectedDuration = right.Durations.First(d => d.Duration == SatisfyDurationDays.TwoWeeks);
            Assert.Equal(SatisfyDurationDays.TwoWeeks, left.SelectedDuration.Duration);
            Assert.Equal(14 * (short)left.SelectedAverageDailyWear.AverageUseTime, left.UIRemainingDuration);

            right.IsOn = true;
            Assert.True(left.IsOn);
            Assert.Equal(new[] { false, false, true, true }, reports);
        }
    }
}
