using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.AFH;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Events;
using CyveZo.Nibelung.HCI.Manager.Event;
using Xunit;

namespace Nibelung.Tests
{
    public class AfhManagerTests
    {
        /// <summary>Keeps the vendor event handler the manager subscribes and the channel map it sends.</summary>
        public class Link : DispatchProxy
        {
            public static EventHandler<VendorDataEventArgs> VendorEvent;
            public static byte[] SentMap;
            public static readonly ManualResetEventSlim Sent = new ManualResetEventSlim();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == "add_" + nameof(IEventManager.OnVendorEventReceived)) VendorEvent = (EventHandler<VendorDataEventArgs>)args[0];
                if (targetMethod.Name == nameof(IHciLayer.LeSetHostChannelClassification)) { SentMap = (byte[])args[0]; Sent.Set(); }
                return null;
            }
        }

        private static void Report(byte type, params byte[] data) =>
            Link.VendorEvent(null, new VendorDataEventArgs(new byte[] { 254, type }.Concat(data).ToArray(), null));

        private static byte[] PerChannel(int value, int channel, int channelValue) =>
            Enumerable.Range(0, 37).SelectMany(i => BitConverter.GetBytes(i == channel ? channelValue : value)).ToArray();

        [Fact]
        public void NoiseReportsOfTheDongleSetTheHostChannelClassification()
        {
            var manager = new AdaptiveFrequencyHoppingManager(DispatchProxy.Create<IEventManager, Link>(), DispatchProxy.Create<IHciLayer, Link>(),
                new DefaultAdaptiveFrequencyHoppingAlgorithm(), new NibelungOptions());
            manager.Start();
            Thread.Sleep(1100); // reports within the first second after start are dropped

            Report(1, PerChannel(0, 5, 5));     // lost packets: half of channel 5's
            Report(2, PerChannel(10, -1, 0));   // connection events
            Report(3, BitConverter.GetBytes(100UL).Concat(PerChannel(0, -1, 0)).ToArray());

            Assert.True(Link.Sent.Wait(5000));
            Assert.Equal(BitConverter.GetBytes(((1UL << 37) - 1) & ~(1UL << 5)).Take(5).ToArray(), Link.SentMap);
            manager.Stop();
        }
    }
}
