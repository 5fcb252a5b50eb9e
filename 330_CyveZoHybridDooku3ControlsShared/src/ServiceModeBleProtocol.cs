namespace CyveZo.Hybrid.Dooku3.Controls.Shared
{
    /// <summary>
    /// Flash write protect commands
    /// </summary>
    public enum FlashWriteProtectCommand
    {
        /// <summary>
        /// Commands and statuses share the same values, so a status can be compared with the
        /// command that set it.
        /// </summary>
        UnLock = 0,
        Lock = 4,
        LockPermanent = 8
    }

    /// <summary>
    /// Flash write protect status
    /// </summary>
    public enum FlashWriteProtectStatus
    {
        NotLocked = 0,
        Locked = 4,
        LockedPermanent = 8
    }

    /// <summary>
    /// Service mode BLE notify types (for service mode protocol)
    /// </summary>
    public enum ServiceModeBleNotifyType : byte
    {
        /// <summary>
        /// First byte of a service mode notify over BLE.
        /// </summary>
        Waiting = 0x01,
        ServiceModeStatus = 0x20
    }

    /// <summary>
    /// Service mode status (for service mode protocol)
    /// </summary>
    public enum ServiceModeStatus : byte
    {
        /// <summary>
        /// Third byte of a service mode notify; on the wired path the same values are compared with
        /// dfuUpdateStatus as shorts.
        /// </summary>
        Ok = 0x00,
        RequestNextData = 0x01,
        AllCheckPassed = 0x0E
    }
}
