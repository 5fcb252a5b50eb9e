namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Kind of targets a fitting rule prescribes.
    /// </summary>
    public enum TargetTypes
    {
        REIG,
        REAG,
        Normal
    }
}
