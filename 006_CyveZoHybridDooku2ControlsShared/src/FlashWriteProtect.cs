namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    /// <summary>
    /// The write protection of the external flash as <see cref="FlashLockControl"/> reads it back.
    /// </summary>
    public enum FlashWriteProtectStatus
    {
        NotLocked,
        Locked,
        LockedPermanent,
    }

    /// <summary>
    /// The protection <see cref="FlashLockControl.SetFlashWriteProtect"/> asks the device for.
    /// </summary>
    public enum FlashWriteProtectCommand
    {
        UnLock,
        Lock,
        LockPermanent,
    }
}
