using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// API Interface that handles lock/unlock.
    /// </summary>
    public interface IFittingAPILockUnlockHandler
    {
        /// <summary>
        /// Records that the user set the lock toggle by hand, so automatic updates should leave the
        /// toggle alone.
        /// </summary>
        bool IsLockUnlockToggleManuallyChanged { get; set; }
        bool IsLockUnlockToggleLocked { get; set; }
        bool IsLockUnlockSupported { get; }
        /// <summary>
        /// Length of the trial in days; TrialPeriodEndsInDays reports the days remaining for a
        /// given side.
        /// </summary>
        short NumberOfTrialDays { get; }

        /// <summary>
        /// Gets a value indicating whether instrument is sold or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is instrument sold; otherwise, <c>false</c>.
        /// </value>
        bool IsInstrumentSold(EarSide side);

        /// <summary>
        /// Gets a value indicating whether instrument is fresh or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instrument is fresh; otherwise, <c>false</c>.
        /// </value>
        bool IsInstrumentFreshForLockUnlock(EarSide side);

        /// <summary>
        /// The PIN, trial period, lock count and trial timestamp are all nullable and are null when
        /// the device holds no value.
        /// </summary>
        byte? GetPinCodeTrialPeriod(EarSide side);
        short? GetPinCode(EarSide side);
        sbyte? GetLockCount(EarSide side);
        DateTimeOffset? GetPinCodeTrialSavedTimestamp(EarSide side);
        /// <summary>
        /// The sold, locked and unlocked timestamps are each stored per ear; setting one ear leaves
        /// the other unchanged.
        /// </summary>
        void SetPinCodeSoldTimestamp(EarSide side);
        void SetPinCodeLockedTimestamp(EarSide side);
        void SetPinCodeUnlockedTimestamp(EarSide side);
        /// <summary>
        /// Increases the lock count by one; SetLockCount instead overwrites it with the given
        /// value.
        /// </summary>
        void IncreaseLockCount(EarSide side);
        void SetLockCount(EarSide side, sbyte lockCount);
        bool IsInstrumentLocked(EarSide side);

        /// <summary>
        /// Gets a value indicating whether [is native].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is native]; otherwise, <c>false</c>.
        /// </value>
        bool IsInstrumentNative(EarSide side);

        /// <summary>
        /// Gets a value indicating whether [is permanently unlocked].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is permanently unlocked]; otherwise, <c>false</c>.
        /// </value>
        bool IsPermanentlyUnlocked(EarSide side);

        /// <summary>
        /// Refresh the cached lock and PIN values for one ear from its current state.
        /// </summary>
        void UpdateLockUnlockValues(EarSide side);
        void UpdatePinCodeValues(EarSide side);
        short TrialPeriodEndsInDays(EarSide side);
        /// <summary>
        /// Returns the side whose PIN was marked invalid through SetIsPinValid.
        /// </summary>
        EarSide GetInvalidPinSide();
        void SetIsPinValid(EarSide side, bool value);
    }
}
