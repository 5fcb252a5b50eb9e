namespace CyveZo.Fuse2.RemoteFineTuning
{
    /// <summary>
    /// Only the first member has an explicit value, so Expired is 1 and OK is 2; reordering changes
    /// them.
    /// </summary>
    public enum RendesvousStatus
    {
        /// <summary>
        /// Patient not registered
        /// </summary>
        PatientNotRegistered = 0,
        /// <summary>
        /// Rendesvous has expired
        /// </summary>
        Expired,
        /// <summary>
        /// Rendesvous OK
        /// </summary>
        OK
    }
}
