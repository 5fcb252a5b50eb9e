using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.L2CAP.Signalling;
using CyveZo.Nibelung.L2CAP.Signalling.Handlers;
using Xunit;

namespace Nibelung.Tests
{
    public class L2CapSignallingTests
    {
        /// <summary>Records every call made on the interface it stands for.</summary>
        public class Recorder : DispatchProxy
        {
            public static readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();
            public static readonly ManualResetEventSlim Called = new ManualResetEventSlim();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                lock (Calls) Calls.Add((targetMethod.Name, args));
                Called.Set();
                return null;
            }
        }

        [Theory]
        [InlineData(L2CapSignallingMode.AlwaysReject, 12)]
        [InlineData(L2CapSignallingMode.On, 8)]
        public void ConnectionParameterUpdateIsRejectedInRejectModeOrWhenTooShort(L2CapSignallingMode mode, int size)
        {
            Recorder.Calls.Clear();
            Recorder.Called.Reset();
            var handler = new ConnectionParameterUpdateHandler(DispatchProxy.Create<IControllerFactory, Recorder>(), DispatchProxy.Create<IHciLayer, Recorder>(),
                DispatchProxy.Create<IRemovedConnectionCache, Recorder>(), DispatchProxy.Create<IL2CapSignallingLink, Recorder>(), mode);

            handler.HandleOpcode(L2CapSignallingOpcode.ConnectionParameterUpdateRequest, new ConnectionHandle(0x40), 7, size - 4, new byte[size]);

            Assert.True(Recorder.Called.Wait(5000));
            var call = Assert.Single(Recorder.Calls);
            Assert.Equal(nameof(IL2CapSignallingLink.SendConnectionParameterUpdateResponse), call.Name);
            Assert.Equal(false, call.Args[2]);
        }
    }
}
