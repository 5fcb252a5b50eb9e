using System;
using System.Collections.Generic;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Talrelio;
using CyveZo.Talrelio.ViewModels;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// Talrelio's window session and menu rules (001) over a session that answers from a table.
    /// </summary>
    public class TalrelioTests
    {
        public class FakeSession : DispatchProxy
        {
            public Dictionary<string, Func<object[], object>> Answers = new();

            public static ISession With(Dictionary<string, Func<object[], object>> answers) => With<ISession>(answers);

            public static T With<T>(Dictionary<string, Func<object[], object>> answers)
            {
                var fake = DispatchProxy.Create<T, FakeSession>();
                ((FakeSession)(object)fake).Answers = answers;
                return fake;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (Answers.TryGetValue(method.Name, out var answer))
                    return answer(args);
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        private static Product ProductOf(string id) => new Product { ProductID = id };

        [Fact]
        public void ASelectionIsSimulatedUntilItFollowsTheFittedProducts()
        {
            var winSession = new WinSession(FakeSession.With(new()), null);
            Assert.False(winSession.NeedsToSimulate());

            winSession.SelectedProductRight = ProductOf("B");
            Assert.True(winSession.NeedsToSimulate());

            winSession.SyncSelectedProducts(EarSide.LEFT_EAR);
            Assert.True(winSession.NeedsToSimulate());
            winSession.SyncSelectedProducts(EarSide.BOTH_EARS);
            Assert.Null(winSession.SelectedProductRight);
            Assert.False(winSession.NeedsToSimulate());
        }

        [Fact]
        public void TheCommunicationInterfaceIsChosenByIdOrNameAndAnUnknownOneChangesNothing()
        {
            var devices = new PreferenceEnum();
            devices.Values.Add(new PreferenceValue { ID = "0", Name = new ObjectName(0, "Speedlink") });
            devices.Values.Add(new PreferenceValue { ID = "1", Name = new ObjectName(0, "HiPro") });
            var winSession = new WinSession(FakeSession.With(new() { ["get_CommDevicePreference"] = _ => devices }), null);
            int changes = 0;
            winSession.CommunicationInterfaceChanged += (s, e) => changes++;

            winSession.SetCommunicationInterface("HiPro");
            Assert.Equal("1", devices.Value.ID);
            winSession.SetCommunicationInterface("0");
            Assert.Equal("0", devices.Value.ID);
            winSession.SetCommunicationInterface("Airlink");
            Assert.Equal("0", devices.Value.ID);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void InstrumentCommandsNeedAConnectedInstrumentAndReadingTheSessionsLeave()
        {
            bool connected = true, canRead = false;
            var session = FakeSession.With(new() { ["HasConnectedProducts"] = _ => connected, ["CanReadDevices"] = _ => canRead, ["IsE2EAvailable"] = _ => true });

            Assert.False(MenuCommands.CanRead(session));
            Assert.True(MenuCommands.CanUseE2E(session));
            canRead = true;
            Assert.True(MenuCommands.CanRead(session));
            connected = false;
            Assert.False(MenuCommands.CanRead(session));
            Assert.False(MenuCommands.CanUseE2E(session));
            Assert.False(MenuCommands.CanMute(session, EarSide.LEFT_EAR));
        }

        [Fact]
        public void TheSmartLaunchersProductsDifferFromTheFittedOnesOnlyWhereGivenAndNotActive()
        {
            // Built bare (its constructor reads the configuration): only the product it stands for.
            var right = (CyveZo.Fuse.Domain.ActiveProduct)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(CyveZo.Fuse.Domain.ActiveProduct));
            typeof(CyveZo.Fuse.Domain.ActiveProduct).GetField("_Product", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(right, ProductOf("R1"));
            var winSession = new WinSession(FakeSession.With(new() { ["get_ActiveProductRight"] = _ => right }), null);

            Assert.False(winSession.MismatchedProductId("R1", null));
            Assert.False(winSession.MismatchedProductId("", ""));
            Assert.True(winSession.MismatchedProductId("R2", null));
            Assert.True(winSession.MismatchedProductId("R1", "L1"));
        }

        // The summary's rows of a place share one name where its sides are the same program (HeaderBuilder over 253's
        // HeaderSide); the shorter side's rows have no slot.
        [Fact]
        public void ASummaryRowsSidesShareANameOnlyForTheSameEnvironmentAndNeverBesideAMissingProgram()
        {
            CyveZo.Fuse.Domain.Environment Named(string id, string name)
            {
                var environment = ProgramCouplerTests.EnvironmentOf(id);
                environment.Name = new ObjectName(0, name);
                return environment;
            }
            var left = ProgramCouplerTests.SlotsOf(Named("Basic", "Basic 1"), Named("Music", "Music"));
            var right = ProgramCouplerTests.SlotsOf(Named("Basic", "Basic 2"), Named("Music", "Music"));

            Assert.True(new HeaderSide(left[1]).IsEquivalentTo(new HeaderSide(right[1])));
            Assert.False(new HeaderSide(left[0]).IsEquivalentTo(new HeaderSide(right[0])));
            Assert.False(new HeaderSide(left[1]).IsEquivalentTo(new HeaderSide(null)));
        }

        public class FakeController : DispatchProxy
        {
            public List<TargetPercentage> Applied = new();
            public Dictionary<string, Delegate> Handlers = new();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == "ApplyPercentageGain")
                    Applied.Add((TargetPercentage)args[0]);
                else if (method.Name.StartsWith("add_"))
                    Handlers[method.Name.Substring(4)] = (Delegate)args[0];
                else if (method.Name.StartsWith("remove_"))
                    Handlers.Remove(method.Name.Substring(7));
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        [Fact]
        public void ATargetMultiplierChoiceScalesTheGainsAndAReadShowsTheSessionsWithoutApplyingIt()
        {
            var percentage = TargetPercentage.Eighty;
            var session = FakeSession.With(new() { ["get_TargetPercentageValue"] = _ => percentage });
            var controller = DispatchProxy.Create<IFrameWorkController, FakeController>();
            var fake = (FakeController)(object)controller;
            var multipliers = new TargetMultipliersVM(controller, session);
            Assert.Equal(80, multipliers.SelectedValue);

            multipliers.SelectedValue = 80;
            multipliers.SelectedValue = 110;
            multipliers.SelectedValue = 65;
            Assert.Equal(new[] { TargetPercentage.HunderedAnd10, TargetPercentage.Hundred }, fake.Applied);

            percentage = TargetPercentage.Sixty;
            ((FuseWorkerCompletedEventHandler)fake.Handlers["ReadProcessCompleted"])(controller, null);
            Assert.Equal(60, multipliers.SelectedValue);
            Assert.Equal(2, fake.Applied.Count);
            multipliers.UnSubscribe();
            Assert.Empty(fake.Handlers);
        }

        private static PreferenceEnum EnvironmentSlot(string id, string value)
        {
            var slot = new PreferenceEnum { ID = id, Name = new ObjectName(0, id) };
            foreach (string env in new[] { "Quiet", "Noise", "Music", "Car", "Phone" })
                slot.Values.Add(new PreferenceValue { ID = env });
            slot.Value = slot[value];
            return slot;
        }

        [Fact]
        public void PreferencesCancelBackToTheirOpeningValuesAndTheEnvironmentSlotsStayDistinct()
        {
            var slots = new[] { EnvironmentSlot("FrequentEnvironments1", "Quiet"), EnvironmentSlot("FrequentEnvironments2", "Noise"), EnvironmentSlot("FrequentEnvironments3", "Music"), EnvironmentSlot("FrequentEnvironments4", "Car") };
            var environments = new PreferenceEnum { ID = "FrequentEnvironments" };
            var preferences = new CyveZo.Fuse.Domain.Preferences();
            preferences.AddRange(slots);
            preferences.Add(environments);
            var session = FakeSession.With(new() { ["get_Preferences"] = _ => preferences, ["FindPreference"] = a => preferences.Find(p => p.ID == (string)a[0]) });
            var model = new PreferencesViewModel(session, null, null);
            Assert.False(model.IsDirty);

            slots[2].Value = slots[2]["Quiet"];
            model.ApplyFrequentEnvironmentsProgramSlotRules();
            Assert.Equal(new[] { "Music", "Noise", "Quiet", "Car" }, Array.ConvertAll(slots, s => s.Value.ID));
            Assert.True(model.IsDirty);

            model.CancelChanges();
            Assert.Equal(new[] { "Quiet", "Noise", "Music", "Car" }, Array.ConvertAll(slots, s => s.Value.ID));
            Assert.False(model.IsDirty);
        }

        private static SysCurve AudiogramOf(params double[] levels)
        {
            double[] frequencies = { 250, 500, 1000, 2000, 4000 };
            var curve = new SysCurve(frequencies, CurveTypes.AirConduction);
            for (int i = 0; i < levels.Length; i++)
                curve[frequencies[i]] = levels[i];
            return curve;
        }

        // The advanced features page's frequency-lowering recommendation: the FreqLow.Level value (by its ID) that
        // the steepest octave slope of the side's air-conduction audiogram gives.
        [Fact]
        public void TheFrequencyLoweringLevelFollowsTheSteepestSlopeAndIsOffForNotchedFlatOrSparseAudiograms()
        {
            Assert.Equal("Level6", new FrequencyLoweringLevelRecommender(AudiogramOf(20, 25, 30, 80, 85)).Recommend());
            Assert.Equal("Level4", new FrequencyLoweringLevelRecommender(AudiogramOf(20, 20, 25, 30, 80)).Recommend());
            Assert.Equal("LevelOff", new FrequencyLoweringLevelRecommender(AudiogramOf(20, 20, 25, 75, 40)).Recommend());
            Assert.Equal("LevelOff", new FrequencyLoweringLevelRecommender(AudiogramOf(20, 25, 30, 60, 65)).Recommend());
            Assert.Equal("LevelOff", new FrequencyLoweringLevelRecommender(AudiogramOf(20, 90)).Recommend());
        }

        // A balance row's role over a feature and its synchronized twin (the line-in beside the mic): a change on
        // either lands on the other, until the row is disposed.
        [Fact]
        public void ABalanceRolesFeatureAndItsSynchronizedTwinFollowEachOtherUntilDisposed()
        {
            var mic = new CyveZo.Fuse.DomainFeatures.Feature { ID = "SM.StreamingSMMicBalance", Value = 0 };
            var lineIn = new CyveZo.Fuse.DomainFeatures.Feature { ID = "SMLI.StreamingSMLineInBalance", Value = 0 };
            var role = new SynchronizedFeaturesViewModel { Feature = mic, SynchronizedFeature = lineIn };

            mic.Value = 3;
            Assert.Equal(3, lineIn.Value);
            lineIn.Value = -2;
            Assert.Equal(-2, mic.Value);

            role.Dispose();
            mic.Value = 5;
            Assert.Equal(-2, lineIn.Value);
        }

        // The media control's volume column: sounds by their average intensity, however close.
        [Fact]
        public void TheVolumeColumnSortsSoundsByTheirAverageIntensity()
        {
            var sounds = new List<MediaWrapper> { new MediaWrapper { ID = 1, AverageIntensity = 3.4f }, new MediaWrapper { ID = 2, AverageIntensity = 3.0f } };
            sounds.Sort(new AlphabeticSorter { SortId = "1538", Direction = System.ComponentModel.ListSortDirection.Ascending });
            Assert.Equal(new[] { 2, 1 }, sounds.ConvertAll(s => s.ID));
        }
    }

    [Collection("Logger")]
    public class TalrelioStartTests
    {
        // The start's window (TalrelioWin.Initialize, after App.Main) builds its data loader over the navigation file the
        // program ships in its data folder; the tree it then builds begins with MainPage (WPF): followed through the code.
        [Fact]
        public void TheStartsDataLoaderReadsTheShippedNavigationFileItsTitleOverrideAndFailsWithoutIt()
        {
            CyveZo.Fuse.Support.Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = AppContext.BaseDirectory;
            var config = CyveZo.Fuse.Config.ConfigMan.Instance;
            var session = TalrelioTests.FakeSession.With(new() { ["get_Preferences"] = _ => new CyveZo.Fuse.Domain.Preferences() });
            string navFile = System.IO.Path.Combine(config.GetAppPreference(CyveZo.Talrelio.WinConst.DATA_PATH), CyveZo.Talrelio.WinConst.TALRELIO_DATA_FILE);
            string shipped = System.IO.File.ReadAllText(navFile);

            Assert.Null(new TalrelioDataLoader(session, config).CustomTitle);
            try
            {
                System.IO.File.WriteAllText(navFile, shipped.Replace("<Talrelio>", "<Talrelio><ApplicationTitle>Fitting</ApplicationTitle>"));
                Assert.Equal("Fitting", new TalrelioDataLoader(session, config).CustomTitle);
                System.IO.File.Delete(navFile);
                Assert.Throws<System.IO.FileNotFoundException>(() => new TalrelioDataLoader(session, config));
            }
            finally
            {
                System.IO.File.WriteAllText(navFile, shipped);
            }
        }
    }
}
