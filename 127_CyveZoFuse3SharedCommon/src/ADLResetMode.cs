namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// None is 0 and therefore the default value.
    /// </summary>
    public enum ADLResetMode
    {
        None,
        BASS,  // bass only
        All    // both levels and bass
    }
}
