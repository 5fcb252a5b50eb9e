namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    /// <summary>
    /// Indicates the type of the fitting webProgram.
    /// </summary>
    public enum FittingSoftwareInfoSpaceProgramType : short
    {
        /// <summary>
        /// A normal fitting program.
        /// </summary>
        NormalProgram = 0,
        /// <summary>
        /// An auto fitting program.
        /// </summary>
        AutoProgram = 1
    }
}
