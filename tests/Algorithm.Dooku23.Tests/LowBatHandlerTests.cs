using System;
using System.Collections.Generic;
using CyveZo.Hybrid.Dooku2.Controls.Shared;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    [Collection("Ratatosk communication settings")]
    public class LowBatHandlerTests
    {
        // The assemblies the communication reflector scans for strategies: the platform's and this one's instruments.
        internal static void RegisterStrategyAssemblies()
        {
            if (RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Communication") == null)
                RatatoskConfiguration.RegisterSettings("CyveZo.Ratatosk.Communication",
                    new[] { ("RatatoskCommunicationAssemblies", "CyveZo.Ratatosk.Coyote6Platform,Algorithm.Dooku23.Tests") });
        }

        [Fact]
        public void BatteryStateIsReadFromTheInstrumentsOsVariables()
        {
            RegisterStrategyAssemblies();

            var firmware = new Firmware(global::TestSupport.TestElf.WriteElf("osBatteryHealth", "osBatteryType"));
            var instrument = new BatteryInstrument();
            instrument.Xram[firmware.Variables["osBatteryHealth"].Address] = 1;
            instrument.Xram[firmware.Variables["osBatteryType"].Address] = 2;
            var handler = new LowBatHandler();
            var blackboard = new Blackboard(firmware);
            blackboard.Add(handler);
            blackboard.Initialize();

            using (var channel = Channel.CreateChannel(instrument, Side.Left))
            {
                channel.Platform = new C7Platform();
                Assert.Equal(1, handler.ReadBatteryLevel(channel));
                Assert.False(handler.IsBatteryOk(channel));
                Assert.True(handler.IsHiRechargable(channel));
            }
        }
    }

    /// <summary>A wired instrument that grants direct memory access to its OS variables.</summary>
    public sealed class BatteryInstrument : SimulatedCommunicationDevice
    {
        public Dictionary<int, short> Xram { get; } = new Dictionary<int, short>();

        public override Protocols CurrentProtocol => Protocols.I2C;

        public override bool IsDirectMemoryAccessGranted(Side side) => true;
    }

    [ImplementsCommunicationStrategy(typeof(BatteryInstrument), typeof(C7Platform), Protocols.I2C, SpaceName = "Xram")]
    public sealed class BatteryInstrumentXramStrategy : MemorySpace16Strategy
    {
        private readonly BatteryInstrument instrument;

        public BatteryInstrumentXramStrategy(CommunicationDevice device, Platform platform) { instrument = (BatteryInstrument)device; }

        public override void Read(Side side, int address, short[] array, int offset, int count)
        {
            for (var i = 0; i < count; i++) array[offset + i] = instrument.Xram.TryGetValue(address + i, out var v) ? v : (short)0;
        }

        public override void Write(Side side, int address, short[] array, int offset, int count)
        {
            for (var i = 0; i < count; i++) instrument.Xram[address + i] = array[offset + i];
        }
    }
}
