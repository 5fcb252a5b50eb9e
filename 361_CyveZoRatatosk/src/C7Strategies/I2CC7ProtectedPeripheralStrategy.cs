using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.C7Strategies;

/// <summary>
/// The C7 peripheral registers that tape-out 2 protects. They sit on the same register bus as the
/// other peripherals and are read and written the same way; the chip enforces the protection.
/// </summary>
[ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(C7Platform), Protocols.Isi, SpaceName = "ProtectedPeripheral")]
internal sealed class I2CC7ProtectedPeripheralStrategy : RegisterSpace16Strategy
{
    private readonly I2CC7PeripheralStrategy _peripheral;

    public I2CC7ProtectedPeripheralStrategy(CommunicationDevice device, Platform platform)
    {
        _peripheral = new I2CC7PeripheralStrategy(device, platform);
    }

    public override short Read(Side side, int address) => _peripheral.Read(side, address);

    public override void Write(Side side, int address, short value) => _peripheral.Write(side, address, value);
}
