namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// The ear a device, setting or measurement belongs to; Both is Left | Right.
    /// </summary>
    public enum EarSide
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3,
    }
}
