namespace CyveZo.Fuse2.EVFT
{
    /// <summary>
    /// The business texts the EVFT view model formats (no string-service id names them).
    /// </summary>
    internal static class BusinessStrings
    {
        /// <summary>{0}: the feature's name.</summary>
        internal const string TSGRestricts_DisabledDfntContent = "{0} cannot be changed in this session while the tinnitus sound generator is on.";
    }
}
