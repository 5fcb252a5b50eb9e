using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FrameWorkController;
using CyveZo.Ratatosk.Communication;
using Xunit;
using static Fuse.Tests.TalrelioTests;

namespace Fuse.Tests
{
    /// <summary>
    /// 230's controller over ISession answering as the session does (225's session needs WPF), on Ratatosk's simulated
    /// programmer with no instrument on it, as TalrelioFittingTests builds it (whose collection it shares: the
    /// programmer is process-wide). A step the controller runs from a device's event or inside a worker is called as
    /// the controller calls it: a worker's end goes through WPF's dispatcher (219 AsyncManager.cs:209).
    /// </summary>
    [Collection(nameof(TalrelioFittingTests))]
    public class FrameWorkControllerTests
    {
        public FrameWorkControllerTests()
        {
            CyveZo.Fuse.Support.Logger.Initialize("FuseTests");
            System.Environment.CurrentDirectory = System.AppContext.BaseDirectory;
        }

        private static FrameWorkController ControllerOver(Dictionary<string, Func<object[], object>> answers)
        {
            var devices = TalrelioFittingTests.Programmer("SimulatedCommunicationDevice");
            new SimulatedCommunicationDevice();
            answers["get_CommDevicePreference"] = _ => devices;
            return new FrameWorkController(FakeSession.With(answers));
        }

        private static object Call(FrameWorkController controller, string method, params object[] args)
        {
            return typeof(FrameWorkController).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controller, args);
        }

        private static ActiveProduct ProductWithPlaces(int places)
        {
            var environments = new CyveZo.Fuse.Domain.Environment[places];
            for (int i = 0; i < places; i++)
                environments[i] = ProgramCouplerTests.EnvironmentOf("P" + i);
            var product = ProgramCouplerTests.ProductOf(ProgramCouplerTests.SlotsOf(environments));
            FieldInfo features = typeof(ActiveProduct).GetField("_GlobalProgramFeatures", BindingFlags.NonPublic | BindingFlags.Instance);
            features.SetValue(product, Activator.CreateInstance(features.FieldType));
            return product;
        }

        private static ActiveProductElement BackupOf(int programs)
        {
            var backup = new ActiveProductElement();
            for (int i = 0; i < programs; i++)
                backup.Programs.Add(new ProgramData());
            return backup;
        }

        [Fact]
        public void AReconfigureSynchronizesTheProgramsOnlyWhenEachSideHoldsItsBackedUpOnes()
        {
            // Four backed-up programs a side: the right's new product has two places, the left's five.
            ActiveProduct right = ProductWithPlaces(2), left = ProductWithPlaces(5);
            int synchronized = 0;
            var controller = ControllerOver(new()
            {
                ["get_IsBinaural"] = _ => true,
                ["GetActiveProduct"] = a => (EarSide)a[0] == EarSide.RIGHT_EAR ? right : left,
                ["SynchronizePrograms"] = a => { if (a.Length == 0) synchronized++; return null; },
            });

            Call(controller, "ActivateNewProducts", "", null, null, BackupOf(4), BackupOf(4));

            Assert.Equal(0, synchronized);
        }

        [Fact]
        public void TheInstrumentsWeakSignalIsShownWeakAndItsStrongOneStrong()
        {
            // 223's instrument reports Ratatosk's normalized strength (DeviceMonitor.cs:88).
            var product = (ActiveProduct)RuntimeHelpers.GetUninitializedObject(typeof(ActiveProduct));
            var controller = ControllerOver(new() { ["GetActiveProduct"] = _ => product });

            Call(controller, "Instrument_SignalStrengthStatus", null, new SignalStrengthEventArgs(EarSide.RIGHT_EAR, (int)NormalizedSignalStrength.Weak));
            Assert.Equal(CyveZo.Fuse.Common.SignalStrength.WeakSignalStrength, product.SignalStrength);
            Call(controller, "Instrument_SignalStrengthStatus", null, new SignalStrengthEventArgs(EarSide.RIGHT_EAR, (int)NormalizedSignalStrength.Strong));
            Assert.Equal(CyveZo.Fuse.Common.SignalStrength.StrongSignalStrength, product.SignalStrength);
        }

        [Fact]
        public void ClosingWithEveryStepDoneReportsSuccess()
        {
            // The closing's worker, as HandleFittingSoftwareClosing runs it (its completion goes through WPF's dispatcher).
            var controller = ControllerOver(new());
            var work = new DoWorkEventArgs(null);

            Call(controller, "OnHandleFittingSoftwareClosing", null, work);

            Assert.Equal(CommunicationStatusMessage.Success, work.Result);
        }

        [Fact]
        public void ALoadedLifestyleAnswerIsRestoredToThePatient()
        {
            var lifestyles = new PreferenceEnum();
            lifestyles.Values.Add(new PreferenceValue { ID = "Active", Name = new ObjectName(0, "Active") });
            var patient = new Patient();
            var controller = ControllerOver(new()
            {
                ["FindPreference"] = a => (string)a[0] == "ShowPHHA" ? new PreferenceBool { Value = false } : (string)a[0] == "Lifestyle" ? lifestyles : null,
                ["get_Patient"] = _ => patient,
            });
            var questions = new Questions();
            // As 225's DataConversions saves it: the answer's ID in Value, no sides.
            questions.Question.Add(new Question("Lifestyle", "Active"));

            Call(controller, "ProcessQuestions", questions);

            Assert.Same(lifestyles.Values[0], patient.Lifestyle);
        }
    }
}
