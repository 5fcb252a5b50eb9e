namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// HI is 0 and therefore the default. Members are numbered in declaration order.
    /// </summary>
    public enum ADLSourceType
    {
        HI,//ADL from HI
        Cloud,//ADL from Cloud
        Host,//ADL from Host
        Demo,
        AFU
    }
}
