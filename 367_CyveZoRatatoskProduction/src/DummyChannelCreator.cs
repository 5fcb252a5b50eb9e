/*
 * Builds a Channel that talks to no hardware, so code that needs a channel can run without a
 * device. Each overload first resolves a Platform and then hands it to the Platform overload. That
 * overload shares one NullCommunication device among null boot, execute, memory and register
 * strategies, and injects them into the channel through reflection.
 */
using CyveZo.Ratatosk.Communication;

using CyveZo.Ratatosk.Platforms;

namespace CyveZo.Ratatosk.Production
{
    /// <summary>
    /// Class for creating dummy channel
    /// </summary>
    internal static class DummyChannelCreator
    {
        /// <summary>
        /// Create dummy channel
        /// </summary>
        public static Channel CreateChannel()
        {
            return CreateChannel("C6");
        }

        public static Channel CreateChannel(string platformName)
        {
            Platform platform;

            // Any exception while creating the named platform falls back to Coyote6Platform, so a
            // bad or unknown name still yields a channel.
            try
            {
                platform = Configuration.CreateInstance<Platform>(platformName);
            }
            catch
            {
                platform = new Coyote6Platform();
            }

            return CreateChannel(platform);
        }

        public static Channel CreateChannel(Platform platform)
        {
           
            CommunicationDevice device = new NullCommunication();
            Channel channel = Channel.CreateChannel(device, Side.Left);

            channel.Platform = platform;

            var strategySet = new StrategySet();

            ReflectionHelper.SetProperty(strategySet, nameof(strategySet.BootStrategy), new NullBootStrategy(device));
            ReflectionHelper.SetProperty(strategySet, nameof(strategySet.ExecuteFromAddressStrategy),
                new NullExecuteFromAddressStrategy(device));

            // Keys name the memory spaces; Nvram uses an 8-bit null strategy, Xram and Yram
            // 16-bit, Xyram and Pram 32-bit.
            var memorySpaceStrategies = new
                System.Collections.Generic.Dictionary<string, CyveZo.Ratatosk.Communication.MemorySpaceStrategy>()
                {
                    { "Nvram", new NullMemory8Strategy(device, "Nvram") },
                    { "Xram", new NullMemory16Strategy(device, "Xram") },
                    { "Yram", new NullMemory16Strategy(device, "Yram") },
                    { "Xyram", new NullMemory32Strategy(device, "Xyram") },
                    { "Pram", new NullMemory32Strategy(device, "Pram") }
                };

            var registerSpaceStrategies = new
                System.Collections.Generic.Dictionary<string, CyveZo.Ratatosk.Communication.RegisterSpaceStrategy>()
                {
                    { "Peripheral", new NullRegister16Strategy(device, "Peripheral") },
                    { "AnalogChip", new NullRegister16Strategy(device, "AnalogChip") }
                };

            // These strings must match StrategySet's private field names, which the compiler
            // cannot check.
            ReflectionHelper.SetPrivateField(strategySet, "memorySpaceStrategies", memorySpaceStrategies);
            ReflectionHelper.SetPrivateField(strategySet, "registerSpaceStrategies", registerSpaceStrategies);

            // The set is attached only after it is fully populated.
            ReflectionHelper.SetPrivateField(channel, "strategySet", strategySet);

            return channel;
        }
    }
}
