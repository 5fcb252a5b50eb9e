namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// One curve of an audiogram.
    /// </summary>
    public interface IAudiogramCurve : ICurve
    {
        AudiogramCurveType Type { get; set; }
    }
}
