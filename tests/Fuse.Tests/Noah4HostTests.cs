using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Hosts;
using CyveZo.Fuse.Hosts.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using Privevex.Noah.Modules;
using Xunit;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class Noah4HostTests
    {
        // Answers every member with its type's default (the string service finds no string).
        public class Defaults<T> : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.ReturnType == typeof(IStringServiceManager) ? DispatchProxy.Create<IStringServiceManager, Defaults<IStringServiceManager>>()
                : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }

        [Fact]
        public void TheNoah4HostStoresAFittingInTheOfficeSessionAndReadsItBack()
        {
            // 242's constructor reads the Noah install from the Windows registry and its Connect shows the WPF connection
            // dialog, neither of which runs here: the host is made connected to the module-API stand-in as Connect leaves
            // it, and its own save and load steps run: the left fitting written as a module action of the save's group
            // into today's office session, and read back from the module's newest fitting group.
            Logger.Initialize("FuseTests");
            const int moduleId = 4242;
            var host = (Noah4Host.Noah4Host)RuntimeHelpers.GetUninitializedObject(typeof(Noah4Host.Noah4Host));
            var api = new ModuleAPI();
            api.Connect(moduleId, host);
            api.SetPatientByInfo(null, out _);
            void Set(string field, object value) => typeof(Noah4Host.Noah4Host).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, value);
            object Call(string method, params object[] args) => typeof(Noah4Host.Noah4Host).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(m => m.Name == method && m.GetParameters().Length == args.Length && m.GetParameters()[0].ParameterType == args[0].GetType()).Invoke(host, args);
            Set("_ModuleID", moduleId);
            Set("_ModuleAPI", api);
            Set("_ConfigMan", DispatchProxy.Create<IConfigMan, Defaults<IConfigMan>>());
            Set("_Connected", true);
            var saved = new DateTime(2026, 12, 15, 9, 30, 0);
            Set("_TimeStampSave", saved);
            var fitting = new PersistableObject { DataType = HostObjectTypes.FittingData_Left, Version = "2.0", XMLData = "<Product ID=\"L1\"><Gain>12</Gain></Product>" };

            Assert.True((bool)Call("SaveAction", HostsCommon.IPersistToString(fitting), HostObjectTypes.FittingData_Left));

            var stored = api.CurrentSession.Actions.Single();
            Assert.Equal((short)NoahStorageIndex.LeftProductData, stored.DataType.Code);
            Assert.Equal((short)100, stored.DataType.Format);
            Assert.Equal(moduleId, stored.ModuleId);
            Assert.Equal(saved, stored.ActionGroup);
            var read = (Privevex.Noah.Modules.Action)Call("GetAction", (short)NoahStorageIndex.LeftProductData, false);
            Assert.Same(stored, read);
            var objects = (System.Collections.Generic.List<IPersistableHostObject>)Call("ActionToHostObjects", read);
            Assert.Equal(fitting.XMLData, objects.Single().XMLData);
            Assert.Equal(HostObjectTypes.FittingData_Left, objects.Single().DataType);
            // A fitting of the right side is looked for in the same group and not found.
            Assert.Null(Call("GetAction", (short)NoahStorageIndex.RightProductData, false));
        }

        [Fact]
        public void ANewerFittingAudiogramOfOneEarIsKeptBesideTheNoahAudiogramOfTheOtherEar()
        {
            // The fitting holds only a right audiogram, newer than Noah's; Noah holds both ears.
            var fittingRight = new CyveZo.Fuse.DomainSupport.Audiogram(EarSide.RIGHT_EAR, new double[] { 1000 }) { CreationDate = new DateTime(2026, 12, 1) };
            fittingRight.AirConduction[1000] = 40;
            var noahLeft = new CyveZo.Fuse.DomainSupport.Audiogram(EarSide.LEFT_EAR, new double[] { 1000 });
            var noah = new System.Collections.Generic.List<CyveZo.Fuse.DomainSupport.Audiogram>
                { noahLeft, new CyveZo.Fuse.DomainSupport.Audiogram(EarSide.RIGHT_EAR, new double[] { 1000 }) };

            var audiograms = HostsCommon.ReconsileWithOthersAudiograms(new System.Collections.Generic.List<CyveZo.Fuse.DomainSupport.Audiogram> { fittingRight }, noah);

            Assert.Same(noahLeft, audiograms.Single(a => a.EarSide == EarSide.LEFT_EAR));
            Assert.Same(fittingRight, audiograms.Single(a => a.EarSide == EarSide.RIGHT_EAR));
        }

        [Fact]
        public void ANoahEventAMinuteAndASecondAfterThePreviousOneIsPassedOn()
        {
            var host = (Noah4Host.Noah4Host)RuntimeHelpers.GetUninitializedObject(typeof(Noah4Host.Noah4Host));
            typeof(Noah4Host.Noah4Host).GetField("_LastEventTime", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(host, DateTime.Now.AddSeconds(-61));

            Assert.True((bool)typeof(Noah4Host.Noah4Host).GetMethod("CanFireEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, null));
        }
    }
}
