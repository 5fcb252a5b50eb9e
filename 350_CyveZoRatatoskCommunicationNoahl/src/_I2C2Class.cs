/*
 * Holds two I2C2 objects selected by Side plus one NOAHlink object. The indexer casts Side to int,
 * so only Side values 0 and 1 address an element.
 */
namespace CyveZo.Ratatosk.Communication.Noahlink.Service;

internal sealed class _I2C2Class
{
    private readonly HI_I2C2Lib.I2C2[] com;
    public readonly NOAHlinkDRVLib.NOAHlink general;

    public HI_I2C2Lib.I2C2 this[Side index] => com[(int)index];

    public _I2C2Class()
    {
        this.com = new HI_I2C2Lib.I2C2[2]
        {
            new HI_I2C2Lib.I2C2Class(),
            new HI_I2C2Lib.I2C2Class()
        };
        this.general = new NOAHlinkDRVLib.NOAHlinkClass();
    }

    public override string ToString()
    {
        return $"{nameof(com)}: {this.com.Length}";
    }
}
