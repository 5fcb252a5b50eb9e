using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController;
using CyveZo.Ratatosk.Communication;
using CyveZo.Talrelio;
using Xunit;
using static Fuse.Tests.TalrelioTests;

namespace Fuse.Tests
{
    /// <summary>
    /// Talrelio's connect on the controller App.Main builds (230). 225's session starts WPF's design-mode check in its
    /// type's start (Session.cs:45, from Session.Declarations.cs:102), so the controller is built over ISession answering as the
    /// session does; its workers (simulate, initial fit, connect, save) end through WPF's dispatcher (219
    /// AsyncManager.cs:173, UpdateCanCancel at :209), so those jobs are followed through the code. DeviceManager's
    /// programmer is process-wide: the test runs alone.
    /// </summary>
    [CollectionDefinition(nameof(TalrelioFittingTests), DisableParallelization = true)]
    public class TalrelioFittingCollection
    {
    }

    [Collection(nameof(TalrelioFittingTests))]
    public class TalrelioFittingTests
    {
        public TalrelioFittingTests()
        {
            // As App.Main starts: the logger named, the program's folder the current one (the other tests' too).
            CyveZo.Fuse.Support.Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = System.AppContext.BaseDirectory;
        }

        internal static PreferenceEnum Programmer(string id)
        {
            var devices = new PreferenceEnum();
            devices.Values.Add(new PreferenceValue { ID = id, Name = new ObjectName(0, id) });
            devices.Value = devices.DefaultValue = devices.Values[0];
            return devices;
        }

        [Fact]
        public void TheStartsControllerSeesTheShippedProgrammersAndDetectsOnTheOneItsPreferenceNames()
        {
            // The communication settings 001 ships name the programmer assemblies, so 341's scan knows each programmer
            // the CommDevices preference lists.
            Assert.Superset(new HashSet<string> { "SpeedLink", "Hipro", "NoahLink", "FittingDongle" }, new HashSet<string>(CommunicationReflector.Instance.DeviceNames));

            // Ratatosk's simulated programmer as the preference's choice, no instrument on it: the controller's start
            // selects it and detection runs on it to its end, finding none.
            new SimulatedCommunicationDevice();
            var controller = new FrameWorkController(FakeSession.With(new() { ["get_CommDevicePreference"] = _ => Programmer("SimulatedCommunicationDevice") }));
            var detected = new ManualResetEventSlim();
            FuseWorkerCompletedEventArgs result = null;
            controller.DeviceManager.DetectProcessCompleted += (sender, e) => { result = e; detected.Set(); };

            Assert.Equal(CommunicationStatusMessage.Success, controller.DeviceManager.DetectAsync(null, 1));
            Assert.True(detected.Wait(10000));
            Assert.Equal(CommunicationStatusMessage.NoDeviceAttached, result.Result);
        }

        // An initial fit takes each program's targets from the session's rule (225's FittingRuleManager over the
        // TargetRule preference's value, whose base type names the rule 229 builds).
        [Fact]
        public void TheRuleTheSessionChoosesGivesTheEarsTargets()
        {
            var audiogram = new Audiogram(EarSide.RIGHT_EAR);
            foreach (double frequency in new List<double>(audiogram.AirConduction.Pairs.Keys))
            {
                audiogram.AirConduction.Pairs[frequency] = new SysCurvePoint(frequency, 50);
            }
            // Set in place: the indexer's change notice goes through WPF's dispatcher.
            var audiograms = new Audiograms();
            typeof(Audiograms).GetField("_RightAudiogram", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(audiograms, audiogram);
            var rule = new RulePreferenceValue(SourcePreference.Platform) { ID = "NAL_NL2", Type = FittingRuleTypes.NAL_NL2 };
            var rules = new CyveZo.Fuse.Domain.FittingRuleManager(FakeSession.With(new() { ["get_TargetRule"] = _ => rule, ["get_Audiograms"] = _ => audiograms }), null);
            var levels = new List<InputLevels> { InputLevels.DB65 };

            Assert.NotNull(rules.CreateFittingRule(EarSide.RIGHT_EAR));
            SysCurve nalNl2 = Assert.Single(rules.GetTargets(EarSide.RIGHT_EAR, levels));
            rule.Type = FittingRuleTypes.DSLV5_Adult;
            Assert.NotNull(rules.CreateFittingRule(EarSide.RIGHT_EAR));
            SysCurve dslV5 = Assert.Single(rules.GetTargets(EarSide.RIGHT_EAR, levels));

            Assert.True(nalNl2.Pairs.Count > 0);
            Assert.NotEqual(nalNl2.Pairs.Values.Select(p => p.Intensity), dslV5.Pairs.Values.Select(p => p.Intensity));
        }
    }
}
