using System.Collections.Generic;
using CyveZo.Algorithm.Palpatine6.Calibration;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class DirectionalityCalibrationProtocolTests
    {
        /// <summary>A calibration protocol stepping through its states as a caller answers it.</summary>
        private sealed class Protocol : DirectionalityCalibrationEventProtocol
        {
            public DirectionalityCalibrationStatus Status => protocolStatus;

            public void Start() => SendEvent(new DirectionalityCalibrationEventArgs { State = DirectionalityCalibrationEventState.RequiresStartConfirmation }, "Press the button");

            public void Next(string message, DirectionalityCalibrationStatusCode code)
            {
                state.State = DirectionalityCalibrationEventState.Completed;
                SetProtocolStatusAsync(message, code);
                SendEvent(message);
            }
        }

        /// <summary>The calibration firmware's handler, its steps open to the test.</summary>
        private sealed class Handler : DirectionalityCalibrationFirmwareHandlerBase
        {
            public Handler(Channel channel, Firmware firmware) { this.channel = channel; appFirmware = firmware; }

            public bool Running => IsDspRunning();
            public int Start => StartAddress;
            public void Set(string name, short value) => SetSymbol(name, value);
            public short Get(string name) => GetSymbol(name);
        }

        [Fact]
        public void EachStepRaisesTheCurrentStateAndTheLastStepSetsTheStatus()
        {
            var protocol = new Protocol();
            var events = new List<(DirectionalityCalibrationEventState, string)>();
            protocol.MessageEvent += (sender, args) => events.Add((args.State, args.Message));

            protocol.Start();
            protocol.Next("Success", DirectionalityCalibrationStatusCode.CalibrationSuccessfull);

            Assert.Equal(new[] { (DirectionalityCalibrationEventState.RequiresStartConfirmation, "Press the button"), (DirectionalityCalibrationEventState.Completed, "Success") }, events);
            Assert.Equal(DirectionalityCalibrationStatusCode.CalibrationSuccessfull, protocol.Status.Code);
        }

        [Fact]
        public void TheFirmwareHandlerSeesTheDspRunAndSetsItsSymbolsOnTheDevice()
        {
            if (RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Communication") == null)
                RatatoskConfiguration.RegisterSettings("CyveZo.Ratatosk.Communication",
                    new[] { ("RatatoskCommunicationAssemblies", "CyveZo.Ratatosk.Coyote6Platform,Algorithm.Dooku1.Tests") });

            var firmware = new Firmware(global::TestSupport.TestElf.WriteElf("VX_BootIndicator", "iadcal_enable_pc"));
            var instrument = new CalibrationInstrument();
            using (var channel = Channel.CreateChannel(instrument, Side.Left))
            {
                channel.Platform = new C7Platform();
                var handler = new Handler(channel, firmware);

                Assert.False(handler.Running);
                instrument.Xram[firmware.Variables["VX_BootIndicator"].Address] = 0x11e2;
                Assert.True(handler.Running);

                handler.Set("iadcal_enable_pc", 1);
                Assert.Equal(1, instrument.Xram[firmware.Variables["iadcal_enable_pc"].Address]);
                instrument.Xram[firmware.Variables["iadcal_enable_pc"].Address] = 0;
                Assert.Equal(0, handler.Get("iadcal_enable_pc"));

                // A firmware without an entry point, or without a symbol, cannot run the calibration.
                Assert.Equal(0, handler.Start);
                Assert.Throws<DirectionalityCalibrationException>(() => handler.Get("VX_bitshift_max"));
            }
        }
    }

    /// <summary>A wired instrument that grants direct memory access to the calibration firmware's variables.</summary>
    public sealed class CalibrationInstrument : SimulatedCommunicationDevice
    {
        public Dictionary<int, short> Xram { get; } = new Dictionary<int, short>();

        public override Protocols CurrentProtocol => Protocols.I2C;

        public override bool IsDirectMemoryAccessGranted(Side side) => true;
    }

    [ImplementsCommunicationStrategy(typeof(CalibrationInstrument), typeof(C7Platform), Protocols.I2C, SpaceName = "Xram")]
    public sealed class CalibrationInstrumentXramStrategy : MemorySpace16Strategy
    {
        private readonly CalibrationInstrument instrument;

        public CalibrationInstrumentXramStrategy(CommunicationDevice device, Platform platform) { instrument = (CalibrationInstrument)device; }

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
