using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Ratatosk.Product.Tests
{
    [Property("Gain", typeof(short), DefaultValue = 3)]
    public class GainComponent : BlackboardComponent
    {
        [PropertyEncoder("Gain")]
        public static FirmwareVariable GainEncoder(short gain)
        {
            return new FirmwareVariable("gain", new short[] { gain, (short)-gain });
        }

        [PropertyDecoder("Gain")]
        public static short? GainDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            return (vars.FirstOrDefault(v => v.Name == "gain")?.Value as short[])?[0];
        }
    }

    public class CombiningComponent : BlackboardComponent
    {
        public int Combine(Channel channel, short tens, short units)
        {
            return tens * 10 + units;
        }
    }

    public class GainWatcherBase : BlackboardComponent
    {
        public short LastGain { get; private set; }

        [Trigger("Gain")]
        public virtual void OnGain(short gain)
        {
            LastGain = gain;
        }
    }

    public class GainWatcher : GainWatcherBase
    {
        public override void OnGain(short gain)
        {
            base.OnGain(gain);
        }
    }

    public class GainLimiter : BlackboardComponent
    {
        public short LastGain { get; private set; }

        [Trigger("Gain")]
        public void OnGain(short gain)
        {
            LastGain = gain;
        }

        [Adapter("Gain")]
        public short Limit(short gain)
        {
            return Math.Min(gain, (short)5);
        }
    }

    public class BlackboardTests
    {
        [Fact]
        public void BlackboardEncodesAPropertyIntoTheMemoryOfItsFirmwareVariable()
        {
            var blackboard = new Blackboard(new Firmware(FirmwareTests.WriteElf()));
            var synchronizer = new FirmwareVariableSynchronizer();
            blackboard.Add(new GainComponent());
            blackboard.Add(synchronizer);
            blackboard.Initialize();

            blackboard.Properties["Gain"].Value = (short)7;

            var block = synchronizer.FormatAsMemoryBlocks(SynchronizationType.Full).Single();
            Assert.Equal("Xram", block.MemorySpace.Name);
            Assert.Equal(0x10, block.Address);
            Assert.Equal(new short[] { 7, -7 }, (short[])block.Data);
        }

        [Fact]
        public void AnOnlineCommandInvokedWithoutAChannelGetsTheGivenParametersInOrder()
        {
            var blackboard = new Blackboard(new Firmware(FirmwareTests.WriteElf()));
            blackboard.Add(new CombiningComponent());
            blackboard.Initialize();

            Assert.Equal(12, blackboard.Commands["CombiningComponent.Combine"].Invoke((short)1, (short)2));
        }

        [Fact]
        public void APropertyAddedAfterItsTriggerAndAdapterGetsBoth()
        {
            var blackboard = new Blackboard(new Firmware(FirmwareTests.WriteElf()));
            var limiter = new GainLimiter();
            blackboard.Add(limiter);
            blackboard.Add(new GainComponent());
            blackboard.Initialize();

            blackboard.Properties["Gain"].Value = (short)7;

            Assert.Equal((short)5, blackboard.Properties["Gain"].Value);
            Assert.Equal((short)5, limiter.LastGain);
        }

        [Fact]
        public void AnOverriddenTriggerRunsWhenItsPropertyChanges()
        {
            var blackboard = new Blackboard(new Firmware(FirmwareTests.WriteElf()));
            var watcher = new GainWatcher();
            blackboard.Add(new GainComponent());
            blackboard.Add(watcher);
            blackboard.Initialize();

            blackboard.Properties["Gain"].Value = (short)7;

            Assert.Equal((short)7, watcher.LastGain);
        }
    }
}
