namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// An audiogram threshold with its response and masking data.
    /// </summary>
    public interface IAudiogramPoint : IPoint
    {
        bool IsNoResponse { get; set; }

        bool IsMasked { get; set; }

        double MaskingIntensity { get; set; }
    }
}
