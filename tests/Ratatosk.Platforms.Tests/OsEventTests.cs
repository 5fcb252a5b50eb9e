using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Ratatosk.Platforms.Tests
{
    using Dooku1 = CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1;
    using Palpatine6 = CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6;

    public class OsEventTests
    {
        static OsEventTests() => RegisterStrategyAssemblies();

        internal static void RegisterStrategyAssemblies()
        {
            // As the host program does before its first channel: the assemblies the communication
            // reflector scans for strategies (here also this one, for the instrument's memory).
            if (RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Communication") == null)
            {
                RatatoskConfiguration.RegisterSettings("CyveZo.Ratatosk.Communication", new[]
                {
                    ("RatatoskCommunicationAssemblies", "CyveZo.Ratatosk.Coyote6Platform,CyveZo.Ratatosk.BleRamStrategy,CyveZo.Ratatosk.I2CCoyote4NvramStrategy4103,Ratatosk.Platforms.Tests")
                });
            }
        }

        private static (Blackboard, Channel, Instrument) Connect(BlackboardComponent osEventHandler, bool booted, params BlackboardComponent[] others)
        {
            var firmware = new Firmware(global::TestSupport.TestElf.WriteElf("VY_MsgEvent", "osMsgEventParam", "VX_BootIndicator", "osSystemLastPanic"));
            var instrument = new Instrument(firmware, booted);
            var channel = Channel.CreateChannel(instrument, Side.Left);
            channel.Platform = new C7Platform();
            var blackboard = new Blackboard(firmware);
            blackboard.Add(osEventHandler);
            foreach (var component in others) blackboard.Add(component);
            blackboard.Initialize();
            return (blackboard, channel, instrument);
        }

        [Fact]
        public void APalpatine6InstrumentGetsTheEventWithItsParameter()
        {
            var (blackboard, channel, instrument) = Connect(new Palpatine6.OsEventHandler(), booted: true);
            using (channel)
            {
                blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(
                    channel, Palpatine6.OsEventHandler.Events.FitGoToPreset, (short)3, (short)100);

                Assert.Equal(((short)Palpatine6.OsEventHandler.Events.FitGoToPreset, (short)3), instrument.Handled.Single());
            }
        }

        [Fact]
        public void StartingADooku1ProgramGoesToItsFastLoadPresetAndSeesTheApplicationBoot()
        {
            var (blackboard, channel, instrument) = Connect(new Dooku1.OsEventHandler(), true, new Dooku1.OsConfig(), new Dooku1.StartHandler());
            using (channel)
            {
                blackboard.Commands["StartHandler.StartProgram"].Invoke(channel, ProgramType.SoundProcessing);

                Assert.Equal(((short)Dooku1.OsEventHandler.Events.GotoPreset, (short)13), instrument.Handled.Single());
                var e = Assert.Throws<BlackboardException>(() => blackboard.Commands["StartHandler.StartProgram"].Invoke(channel, ProgramType.Preset));
                Assert.IsType<CyveZo.Ratatosk.Product.Specialized.AlgorithmException>(e.GetBaseException());
                Assert.Single(instrument.Handled);
            }
        }

        [Fact]
        public void AnInstrumentThatHasNotBootedIsNotRunning()
        {
            var handler = new Palpatine6.OsEventHandler();
            var (_, channel, instrument) = Connect(handler, booted: false);
            using (channel)
            {
                Assert.False(handler.IsRunning(channel));
                Assert.Empty(instrument.Handled);
            }
        }

        [Fact]
        public void AnEventTheInstrumentRejectsIsNotTakenAsSent()
        {
            using var channel = Channel.CreateChannel(new EventRejectingInstrument(), Side.Left);
            channel.Platform = new C7Platform();
            var operation = new CyveZo.Ratatosk.HiCommandingService.HiCommandingServiceReadOperation(52, 52, new byte[2],
                default(CyveZo.XPlatform.Ble.Contracts.Uuid), new byte[] { 1, 2 }, false, data => true);

            Assert.Throws<CommunicationException>(() => operation.Execute(channel, TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void APalpatine6BatteryIsOkOnlyWhileItsLowBatteryFlagIsClear()
        {
            var firmware = new Firmware(global::TestSupport.TestElf.WriteElf("VY_MsgEvent", "osMsgEventParam", "VX_BootIndicator", "osBattLowBatFlagSample"));
            var instrument = new Instrument(firmware, booted: true);
            var handler = new Palpatine6.LowBatHandler();
            var blackboard = new Blackboard(firmware);
            blackboard.Add(handler);
            blackboard.Initialize();
            using (var channel = Channel.CreateChannel(instrument, Side.Left))
            {
                channel.Platform = new C7Platform();
                Assert.True(handler.IsBatteryOk(channel));

                instrument.Write(firmware.Variables["osBattLowBatFlagSample"].Address, 1);
                Assert.False(handler.IsBatteryOk(channel));
            }
        }
    }

    /// <summary>
    /// A wired instrument whose host buffer answers an event with a non-acknowledge and reports
    /// every awaited event as done.
    /// </summary>
    public sealed class EventRejectingInstrument : SimulatedCommunicationDevice
    {
        private byte[] reply = Array.Empty<byte>();

        protected override void SendCore(Side side, byte address, byte[] array, int offset, int count) =>
            reply = array[offset] == 0x52 ? new byte[] { 0x52, 0x15 } : new byte[] { array[offset], 0x02, 0, 0 };

        protected override void ReceiveCore(Side side, byte address, byte[] array, int offset, int count) =>
            Array.Copy(reply, 0, array, offset, Math.Min(count, reply.Length));
    }

    /// <summary>
    /// A wired instrument whose operating system, once booted, takes the event written to
    /// VY_MsgEvent together with osMsgEventParam and clears the event when it has handled it; the
    /// application it then runs marks VX_BootIndicator started (0x11E2).
    /// </summary>
    public sealed class Instrument : SimulatedCommunicationDevice
    {
        private readonly Dictionary<int, short> xram = new Dictionary<int, short>();
        private readonly int eventAddress;
        private readonly int paramAddress;
        private readonly int bootIndicatorAddress;

        public Instrument(Firmware firmware, bool booted)
        {
            eventAddress = firmware.Variables["VY_MsgEvent"].Address;
            paramAddress = firmware.Variables["osMsgEventParam"].Address;
            bootIndicatorAddress = firmware.Variables["VX_BootIndicator"].Address;
            xram[bootIndicatorAddress] = (short)(booted ? 0x1E2 : 0);
        }

        public List<(short, short)> Handled { get; } = new List<(short, short)>();

        public override Protocols CurrentProtocol => Protocols.I2C;

        internal short Read(int address) => xram.TryGetValue(address, out var value) ? value : (short)0;

        internal void Write(int address, short value)
        {
            xram[address] = value;
            if (address == eventAddress && value != 0 && (Read(bootIndicatorAddress) & 0xFFF) == 0x1E2)
            {
                Handled.Add((value, Read(paramAddress)));
                xram[address] = 0;
                xram[bootIndicatorAddress] = 0x11E2;   // the application it runs has started
            }
        }
    }

    [ImplementsCommunicationStrategy(typeof(Instrument), typeof(C7Platform), Protocols.I2C, SpaceName = "Xram")]
    public sealed class InstrumentXramStrategy : MemorySpace16Strategy
    {
        private readonly Instrument instrument;

        public InstrumentXramStrategy(CommunicationDevice device, Platform platform)
        {
            instrument = (Instrument)device;
        }

        public override void Read(Side side, int address, short[] array, int offset, int count)
        {
            for (var i = 0; i < count; i++) array[offset + i] = instrument.Read(address + i);
        }

        public override void Write(Side side, int address, short[] array, int offset, int count)
        {
            for (var i = 0; i < count; i++) instrument.Write(address + i, array[offset + i]);
        }
    }
}
