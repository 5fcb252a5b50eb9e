namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// The filter coefficients of one bandwidth setting, as the modeller carries them.
    /// </summary>
    public class BandwidthCoefficients
    {
    }
}
