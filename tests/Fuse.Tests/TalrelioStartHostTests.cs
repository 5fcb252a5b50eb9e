using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Hosts;
using CyveZo.Fuse.StandaloneDomain.Data;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using CyveZo.Talrelio;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// Talrelio's start (001's App.Main, a WPF type, followed through the code): the host it creates for its arguments,
    /// the navigation file its window builds the pages from, and the move to Fit.
    /// </summary>
    [Collection("Logger")]
    public class TalrelioStartHostTests
    {
        // App.Main makes Session.Host the host WinSession.CreateHost gives and opens it. Saving and loading through a
        // host read 225's Session (WPF): their steps are followed in StandAloneHostTests and NoahHostTests.
        [Fact]
        public void TheStartCreatesTheStandAloneHostWithoutArgumentsAndNoahsForANoahLaunch()
        {
            Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            Assert.NotNull(ConfigMan.Instance);
            string folder = Path.Combine(Path.GetTempPath(), "sa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            StandaloneManager.ResetConnectionString(folder);

            IHost host = WinSession.CreateHost(new string[0]);
            Assert.IsType<StandAloneHost>(host);
            Assert.False(host.OpenHost());
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(folder, "SADataDB.sdf")))
            {
                db.Open();
                using (var create = db.CreateCommand())
                {
                    create.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SADataDB.sql"));
                    create.ExecuteNonQuery();
                }
            }
            Assert.True(host.OpenHost());

            // 231's NoahHost opens Noah's module server through 038's COM helper, which only Windows' COM serves.
            Assert.Throws<PlatformNotSupportedException>(() => WinSession.CreateHost(new[] { "-noah;PatientID=7;Simulate;Products=;Left=P1" }));
        }

        private static IEnumerable<NavigationData> Tree(IEnumerable<NavigationData> items)
        {
            return items.SelectMany(n => new[] { n }.Concat(Tree(n.Items)));
        }

        // The shipped file read as TalrelioDataLoader.BuildNavigationTree reads it (three levels); its readers' look-ups
        // (NavigationObjects' finds over the tree it builds, a WPF type) followed over the data.
        [Fact]
        public void TheNavigationFileHoldsTheFitEntriesItsReadersLookUp()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Data", WinConst.TALRELIO_DATA_FILE);
            NavigationDataRoot root = XElement.Load(file).Element("NavigationDataRoot").FromXElement<NavigationDataRoot>();
            Assert.Empty(root.Items.SelectMany(n => n.Items).SelectMany(n => n.Items).SelectMany(n => n.Items));

            // FitPage.InitializeChildNavigation: the tools group under Fit, with the gain page CreateSubPageContent makes first.
            NavigationData fit = root.Items.Single(n => n.NavigationID == NavigationIDs.Fit);
            NavigationData tools = fit.Items.Single(n => n.NavType == NavigationType.NavDataTools);
            Assert.Equal(NavigationType.GainAdjustment, tools.Items.First(n => n.NavigationID == NavigationIDs.GainAdjustMent).NavType);
            // CreateSubPageContent's other pages and the menu's Beeps/VC entry (MenuCommands.CanNavigate).
            Assert.Subset(tools.Items.Select(n => n.NavigationID).ToHashSet(), new HashSet<NavigationIDs> { NavigationIDs.GainAdjustMent, NavigationIDs.Features, NavigationIDs.TSG, NavigationIDs.EVFT2, NavigationIDs.TextBasedSolutions, NavigationIDs.BeepsAndVC });
            // The selection page's moves (WinSession.Navigate selects the entry's parent, Fit, in the root).
            Assert.Contains(fit.Items, n => n.NavigationID == NavigationIDs.ExportLoadFitting);
            Assert.Contains(fit.Items, n => n.NavigationID == NavigationIDs.RunFitting);
            Assert.Single(Tree(root.Items), n => n.NavigationID == NavigationIDs.RunFitting);
        }

        public class RecordingController : DispatchProxy
        {
            public List<string> Calls = new();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add(method.Name);
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        // MainPage's move from Start or Selection to Fit or Summary calls it before its own simulate (which needs no job running).
        [Fact]
        public void TheFrequentEnvironmentJobStartsOnlyWhenTheSessionHasChangesToApply()
        {
            bool changes = false;
            var controller = DispatchProxy.Create<IFrameWorkController, RecordingController>();
            var winSession = new WinSession(TalrelioTests.FakeSession.With(new() { ["NeedRecalculateFrequentEnvironments"] = _ => changes }), controller);

            winSession.CheckAndApplyFrequentEnvironmentsChanges();
            Assert.DoesNotContain(nameof(IFrameWorkController.DoAdjustProgramsforFrequentEnvironmentChanges), ((RecordingController)(object)controller).Calls);
            changes = true;
            winSession.CheckAndApplyFrequentEnvironmentsChanges();
            Assert.Contains(nameof(IFrameWorkController.DoAdjustProgramsforFrequentEnvironmentChanges), ((RecordingController)(object)controller).Calls);
        }
    }
}
