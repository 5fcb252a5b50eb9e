using System;

namespace CyveZo.Ratatosk.C7Strategies.I2CMaster;

/// <summary>
/// The bits of a C7 I2C master controller's STATUS register.
/// </summary>
[Flags]
public enum Status : short
{
    None = 0,
    I2CBusy = 0x01,
    Nack = 0x02
}
