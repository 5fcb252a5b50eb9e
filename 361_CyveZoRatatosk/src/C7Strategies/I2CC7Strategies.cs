/*
 * Defines two I2C communication strategies for C7 platforms, built on the MemorySpace16 and
 * MemorySpace24 base classes. Each strategy is tagged with its own space name and supplies its
 * base class with a fixed address offset.
 */
namespace CyveZo.Ratatosk.C7Strategies;


using NLog;

using CyveZo.Ratatosk.Communication;

/// <summary>
/// The attribute pairs this strategy with the I2C device, the C7 platform and the space name
/// "Xram".
/// </summary>
[ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(C7Platform), Protocols.I2C, SpaceName = "Xram")]
sealed class I2CC7XramStrategy : I2CC7MemorySpace16StrategyBase
{
    public I2CC7XramStrategy(CommunicationDevice device, Platform platform) : base(device, platform) { }
    /// <summary>
    /// The base class reads this offset. Xram uses 0x8000, and Xram24 below uses 0x080000.
    /// </summary>
    protected override int AddressOffset => 0x8000;
}

[ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(C7Platform), Protocols.I2C, SpaceName = "Xram24")]
sealed class I2CC7Xram24Strategy : I2CC7MemorySpace24StrategyBase
{
    public I2CC7Xram24Strategy(CommunicationDevice device, Platform platform) : base(device, platform) { }
    protected override int AddressOffset => 0x080000;
}
