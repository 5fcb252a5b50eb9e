namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    /// <summary>
    /// Defines a type for parameters which can be stores in the Info Space of the device.
    /// </summary>
    public interface IInfoSpaceDataStorageProgramLevel
    {
        /// <summary>
        /// Specifies the state of whether the specified program is automatically 
        /// switched to or not. True indicates the program is automatically switched 
        /// to; false indicates the program is only switched to manually.
        /// </summary>
        bool IsAutoRelated { get; set; }
        /// <summary>
        /// Specifies the amount of low frequency bass boost added to the
        /// low (and middle, if LF Split is enabled) band curves in the environment.
        /// </summary>
        byte LFBassBoost { get; set; }
        /// <summary>
        /// Specifies the OMNI scan profile that the environment belongs to.
        /// </summary>
        byte TsgProfile { get; set; }
        /// <summary>
        /// Specifies whether the program is a binaural program.
        /// </summary>
        bool IsBinauralEnvironment { get; set; }
        /// <summary>
        /// True if EVFT is enabled
        /// </summary>
        bool EvftEnabled { get; set; }
    }
}
