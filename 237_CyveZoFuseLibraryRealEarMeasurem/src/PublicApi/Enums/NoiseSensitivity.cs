namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    /// <summary>
    /// 0 (No) / 1 (Low) / 2 (Normal) / 3 (High) 
    /// </summary>
    public enum NoiseSensitivity
    {
        No,
        Low,
        Normal,
        High
    }
}
