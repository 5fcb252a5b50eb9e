namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// One value of a curve at one frequency.
    /// </summary>
    public interface IPoint
    {
        short Frequency { get; set; }

        double Intensity { get; set; }
    }
}
