namespace CyveZo.Ratatosk.C7Strategies.I2CMaster;

/// <summary>
/// The registers of a C7 I2C master controller, as offsets from the controller's base address.
/// </summary>
public enum I2CMasterBase : short
{
    ENA = 0x00,
    LINE_SPE = 0x01,
    SLAVE_ADDR = 0x02,
    TX_DATA_8BIT = 0x03,
    TX_DATA_16BIT = 0x04,
    I2C_CMD = 0x05,
    RX_DATA = 0x06,
    STATUS = 0x07
}
