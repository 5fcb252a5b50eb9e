/*
 * Tracks per-ear lock, trial and PIN state for fitted instruments and stores it in the shared
 * fitting Session's left and right fields. Initialize waits for the LoadPreferences background
 * task, then reads the lock-toggle preference and the trial-day count, which gate most of the
 * other methods. UpdateLockUnlockValues is the main entry point. It combines freshness (connection
 * plus device modified date), lock count, trial timestamp and the UI toggle to decide whether to
 * stamp a new lock, bump the count, or stamp the SoldDate() value as an unlock. The small getters
 * and setters work on one ear only and do nothing for binaural or None sides.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using static CyveZo.XPlatform.Common.DateTimeOffsetExtension;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class FittingAPILockUnlockHandler : FittingAPIBase, IFittingAPILockUnlockHandler
    {
        IPreferenceService _PreferenceService;

        #region Properties

        /// <summary>
        /// Taken from the framework's SessionProperties at construction; supplies per-side
        /// connection state and the IsInAutoFit flag used by UpdateLockUnlockValues.
        /// </summary>
        IFittingAPISessionPropertiesHandler SessionHandler { get; set; }

        public bool IsLockUnlockToggleManuallyChanged { get; set; }
        /// <summary>
        /// Read by UpdateLockUnlockValues: true takes the lock/increment branch, false writes the
        /// SoldDate() value as an unlock timestamp.
        /// </summary>
        public bool IsLockUnlockToggleLocked { get; set; }

        /// <summary>
        /// Stays false until the LoadPreferences continuation in Initialize runs, so before then
        /// every method gated on it returns null or does nothing.
        /// </summary>
        public bool IsLockUnlockSupported { get; private set; }
        /// <summary>
        /// Zero until preferences load, and also zero when the preference is absent or unparsable;
        /// with zero, TrialPeriodEndsInDays always returns 0 and IsInstrumentLocked is always
        /// false.
        /// </summary>
        public Int16 NumberOfTrialDays { get; private set; }

        #endregion Properties

        #region Constructors

        public FittingAPILockUnlockHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService)
            : base(fittingFrameworkAPI)
        {
            SessionHandler = fittingFrameworkAPI.SessionProperties;
            _PreferenceService = preferenceService;
        }

        #endregion Constructors

        #region FittingAPILockUnlockHandler Members

        public override void Initialize()
        {
            base.Initialize();
            // The continuation runs once the preference-loading task finishes, so both values are
            // read only after preferences exist; callers invoked earlier see the defaults.
            JALLERIXBackgroundService.GetTask(nameof(Fuse3.Shared.Common.Tasks.LoadPreferences))
                .ContinueWith(
                                 t =>
                                 {
                                     IsLockUnlockSupported = GetIsLockUnlockSupported();
                                     NumberOfTrialDays = NumberOfTrialDaysInPrefs();
                                     CyveZoLogger.Instance.Log($"LockUnlock:: IsLockUnlockSupported={IsLockUnlockSupported}, NumberOfTrialDays={NumberOfTrialDays}", Category.Info);
                                 }
                             );
        }

        //Method checks if Device is just connected to Noah and is it a native device. If yes then operations on PinCodeTrialSavedDate and LockCount on FittingSession are not required.
        public bool IsInstrumentFreshForLockUnlock(EarSide side)
        {
            // A disconnected side is never treated as fresh, so UpdateLockUnlockValues cannot
            // start a new lock cycle for it.
            if (!SessionHandler.GetIsConnected(side))
            {
                return false;
            }
            var infoSpace = DeviceManager.Get<IDeviceSession>();

            // A modified date equal to DateTimeOffset.MinValue is taken to mean the device has no
            // recorded modification yet, which marks it fresh.
            if (infoSpace.GetDateModified(side) == DateTimeOffset.MinValue)
            {
                CyveZoLogger.Instance.Log($"Connected ({side} product is fresh)", Category.Info);
                return true;
            }

            CyveZoLogger.Instance.Log($"({side} product is not fresh)", Category.Info);
            return false;
        }

        //Method checks if Instrument is sold to customer
        public bool IsInstrumentSold(EarSide side)
        {
            var pinCodeTrialSavedTimeStamp = GetPinCodeTrialSavedTimestamp(side);
            // Sold means the stored trial timestamp equals the SoldDate() value exactly; a null
            // timestamp (unsupported feature or no active product) counts as not sold.
            var isInstrumentSold = pinCodeTrialSavedTimeStamp != null &&
                                   (DateTimeOffset)pinCodeTrialSavedTimeStamp == SoldDate();

            CyveZoLogger.Instance.Log($"Side={side}, isInstrumentSold=({isInstrumentSold}), pinCodeTrialSavedTimeStamp={pinCodeTrialSavedTimeStamp}", Category.Info);

            return isInstrumentSold;
        }

        /// <summary>
        /// Verify, get PinCodeTrialPeriod from Session
        /// </summary>
        /// <param name="side">ProductSide</param>
        public byte? GetPinCodeTrialPeriod(EarSide side)
        {
            byte? pinCodeTrialPeriod = null;
            // Only Left or Right resolve to a session field. Unlike the timestamp methods, this
            // getter does not check IsLockUnlockSupported.
            if (side.IsMonaural())
            {
                pinCodeTrialPeriod = side == EarSide.Left ? Session.PinCodeTrialPeriodLeft : Session.PinCodeTrialPeriodRight;
                CyveZoLogger.Instance.Log($"Side={side}, result=({pinCodeTrialPeriod})", Category.Info);
            }
            return pinCodeTrialPeriod;
        }

        /// <summary>
        /// Verify, get PinCode from corresponding session.
        /// </summary>
        /// <param name="side">ProductSide</param>
        public short? GetPinCode(EarSide side)
        {
            short? pinCode = null;
            if (side.IsMonaural())
            {
                pinCode = side == EarSide.Left ? Session.PinCodeLeft : Session.PinCodeRight;
            }
            return pinCode;
        }

        /// <summary>
        /// Verify, get LockCount from Session.
        /// </summary>
        /// <param name="side">ProductSide</param>
        public sbyte? GetLockCount(EarSide side)
        {
            sbyte? lockCount = null;
            if (side.IsMonaural())
            {
                // A null result (no session or no active product on this side) leaves the count
                // null, and null fails every later > 0 or == 2 comparison.
                var product = Session?.GetActiveProduct(side);
                if (product != null)
                {
                    lockCount = side == EarSide.Left ? Session.LockCountLeft : Session.LockCountRight;
                    CyveZoLogger.Instance.Log($"Side={side}, result=({lockCount})", Category.Info);
                }
            }

            return lockCount;
        }

        /// <summary>
        /// Verify, get PinCodeTrialSavedTimestamp from Session
        /// </summary>
        /// <param name="side">ProductSide</param>
        public DateTimeOffset? GetPinCodeTrialSavedTimestamp(EarSide side)
        {
            DateTimeOffset? pinCodeTrialSavedTimestamp = null;
            // Returns null when the feature is off; TrialPeriodEndsInDays then falls back to the
            // SoldDate() value.
            if (IsLockUnlockSupported && side.IsMonaural())
            {
                var product = Session?.GetActiveProduct(side);
                if (product != null)
                {
                    pinCodeTrialSavedTimestamp =
                        side == EarSide.Left ? Session.PinCodeTrialSavedDateLeft : Session.PinCodeTrialSavedDateRight;
                    CyveZoLogger.Instance.Log($"Side={side}, result=({pinCodeTrialSavedTimestamp})", Category.Info);
                }
            }

            return pinCodeTrialSavedTimestamp;
        }

        /// <summary>
        /// Verify, set PinCodeTrialSavedTimestamp to Session as sold date to mark instrument is sold to customer
        /// </summary>
        /// <param name="side">ProductSide</param>
        public void SetPinCodeSoldTimestamp(EarSide side)
        {
            if (IsLockUnlockSupported && side.IsMonaural())
            {
                var product = Session?.GetActiveProduct(side);
                if (product != null)
                {
                    if (side == EarSide.Left)
                    {
                        Session.PinCodeTrialSavedDateLeft = SoldDate();
                    }
                    else
                    {
                        Session.PinCodeTrialSavedDateRight = SoldDate();
                    }
                }
            }
        }


        public void SetPinCodeLockedTimestamp(EarSide side)
        {
            // The current UTC time becomes the start of a new trial window measured by
            // TrialPeriodEndsInDays.
            SetPinCodeTimestamp(side, DateTimeOffset.UtcNow);
        }


        public void SetPinCodeUnlockedTimestamp(EarSide side)
        {
            // Writing the SoldDate() value makes IsInstrumentSold true for this side afterwards.
            SetPinCodeTimestamp(side, SoldDate());
        }


        public void IncreaseLockCount(EarSide side)
        {
            if (IsLockUnlockSupported && side.IsMonaural())
            {
                var product = Session?.GetActiveProduct(side);
                if (product != null)
                {
                    if (side == EarSide.Left)
                    {
                        Session.LockCountLeft++;
                        CyveZoLogger.Instance.Log($"Side={side}, LockCount=({Session.LockCountLeft})", Category.Info);
                    }
                    else
                    {
                        Session.LockCountRight++;
                        CyveZoLogger.Instance.Log($"Side={side}, LockCount=({Session.LockCountRight})", Category.Info);
                    }
                }
            }
        }


        /// <summary>
        /// Overwrites the count outright; UpdateLockUnlockValues uses it to start a fresh device at
        /// 1.
        /// </summary>
        public void SetLockCount(EarSide side, sbyte lockCount)
        {
            if (IsLockUnlockSupported && side.IsMonaural())
            {
                var product = Session?.GetActiveProduct(side);
                if (product != null)
                {
                    if (side == EarSide.Left)
                    {
                        Session.LockCountLeft = lockCount;
                    }
                    else
                    {
                        Session.LockCountRight = lockCount;
                    }
                    CyveZoLogger.Instance.Log($"Side={side}, LockCount=({lockCount})", Category.Info);
                }
            }
        }


        /// <summary>
        /// Verify, check if instrument is locked.
        /// </summary>
        /// <param name="side">ProductSide</param>
        public bool IsInstrumentLocked(EarSide side)
        {
            // Locked needs all three: native, trial days still remaining, and either a device
            // trial-period byte of 1 or a positive lock count. Null values from the getters
            // compare false, so an unknown side is never locked.
            var isInstrumentLocked =
                IsInstrumentNative(side) &&
                TrialPeriodEndsInDays(side) > 0 &&
                (GetPinCodeTrialPeriod(side) == 1 ||
                GetLockCount(side) > 0);

            CyveZoLogger.Instance.Log($"Side={side}, isInstrumentLocked=({isInstrumentLocked})", Category.Info);

            return isInstrumentLocked;
        }


        /// <summary>
        /// Verify, check if instrument is native
        /// </summary>
        /// <param name="side">ProductSide</param>
        public bool IsInstrumentNative(EarSide side)
        {
            // Native covers a device seen fresh now, or one that already carries a positive lock
            // count from an earlier cycle.
            var isInstrumentNative = IsInstrumentFreshForLockUnlock(side) || GetLockCount(side) > 0;

            CyveZoLogger.Instance.Log($"Side={side}, isInstrumentNative=({isInstrumentNative})", Category.Info);

            return isInstrumentNative;
        }


        /// <summary>
        /// Verify, check if PinCode is permanently unlocked.
        /// </summary>
        public bool IsPermanentlyUnlocked(EarSide side)
        {
            var lockCount = GetLockCount(side);
            // Two routes: count 2 with the lock no longer active (second trial expired), or count
            // 0 on a sold instrument. Example: count 2 and 0 trial days left gives true, so
            // UpdateLockUnlockValues stops touching it.
            var isPermanentlyUnlocked = lockCount != null &&
                                        ((!IsInstrumentLocked(side) && lockCount == 2) ||
                                         (IsInstrumentSold(side) && lockCount == 0));

            CyveZoLogger.Instance.Log($"isPermanentlyLocked=({isPermanentlyUnlocked})", Category.Info);

            return (bool)isPermanentlyUnlocked;
        }


        /// <summary>
        /// Verify, TrialPeriod End In Days
        /// </summary>
        /// <param name="side">ProductSide</param>
        public Int16 TrialPeriodEndsInDays(EarSide side)
        {
            // Whole days between the trial timestamp (or the SoldDate() value when null) and
            // today, both in UTC. Example: stamped 10 days ago gives 10.
            var totalDays = DateTimeOffset.UtcNow.Date.Subtract((GetPinCodeTrialSavedTimestamp(side) ?? SoldDate()).Date).Days;
            // A timestamp in the future would give a negative day count; clamping to 0 means the
            // full trial remains.
            totalDays = totalDays < 0 ? 0 : totalDays;
            var numberOfTrialDays = NumberOfTrialDays;

            CyveZoLogger.Instance.Log($"totalDays=({totalDays}), numberOfTrialDays=({numberOfTrialDays})", Category.Info);

            // Days left, never negative. Example: NumberOfTrialDays 30 and totalDays 10 gives 20;
            // totalDays 35 gives 0.
            return (Int16)(numberOfTrialDays - totalDays > 0 ? numberOfTrialDays - totalDays : 0);
        }


        /// <summary>
        /// Verify, UpdateLockUnlockValue method.
        /// </summary>
        /// <param name="side">ProductSide</param>
        public void UpdateLockUnlockValues(EarSide side)
        {
            if (!IsLockUnlockSupported)
            {
                return;
            }
            // A binaural request is split into two single-side calls; every check below works on
            // one ear only.
            if (side.IsBinaural())
            {
                UpdateLockUnlockValues(EarSide.Left);
                UpdateLockUnlockValues(EarSide.Right);
                return;
            }
            if (!SessionHandler.GetIsConnected(side))
            {
                return;
            }
            // Non-native or permanently unlocked devices are left unchanged; this check comes
            // before the freshness branch.
            if (!IsInstrumentNative(side) || IsPermanentlyUnlocked(side))
            {
                return;
            }
            // A fresh device starts its first lock cycle: the trial clock starts now and the count
            // is set to 1.
            if (IsInstrumentFreshForLockUnlock(side))
            {
                SetPinCodeLockedTimestamp(side);
                SetLockCount(side, 1);
                CyveZoLogger.Instance.Log("Instrument is fresh for lockUnlock)", Category.Info);
                return;
            }

            // Auto-fit leaves existing lock state alone; only fresh devices are initialised during
            // it.
            if (SessionHandler.IsInAutoFit)
            {
                return;
            }

            if (IsLockUnlockToggleLocked)
            {
                // A lock still in its trial window is not restamped, and count 2 is the ceiling.
                // Example: count 1 with an expired trial gets a new timestamp and moves to 2.
                if (IsInstrumentLocked(side) || GetLockCount(side) == 2)
                {
                    CyveZoLogger.Instance.Log("Instrument lock count is maxed out)", Category.Info);
                    return;
                }

                SetPinCodeLockedTimestamp(side);
                IncreaseLockCount(side);
            }
            else
            {
                CyveZoLogger.Instance.Log("Setting pin code unlocked time stamp.)", Category.Info);
                // Unlocking does not change the lock count, only the timestamp.
                SetPinCodeUnlockedTimestamp(side);
            }
        }


        /// <summary>
        /// Verify, UpdatePinCodeValues method.
        /// </summary>
        /// <param name="side">ProductSide</param>
        public void UpdatePinCodeValues(EarSide side)
        {
            // Each side in the request is copied from the device info space into the session. A
            // side whose storage is null keeps its previous session values. No
            // IsLockUnlockSupported check applies here.
            if (side.ContainsSide(EarSide.Left))
            {
                var deviceInfoSpaceLeft = DeviceManager.Get<IDeviceInfoSpace>();
                var infoSpaceDataStorageLeft = deviceInfoSpaceLeft.GetInfoSpaceDataStorage(EarSide.Left);
                if (infoSpaceDataStorageLeft != null)
                {
                    Session.PinCodeLeft = infoSpaceDataStorageLeft.PinCode;
                    Session.PinCodeTrialPeriodLeft = infoSpaceDataStorageLeft.PinCodePeriod;
                    CyveZoLogger.Instance.Log($"InfoSpacePinCodeTrialPeriodLeft=({infoSpaceDataStorageLeft.PinCodePeriod})", Category.Info);
                }
            }

            if (side.ContainsSide(EarSide.Right))
            {
                var deviceInfoSpaceRight = DeviceManager.Get<IDeviceInfoSpace>();
                var infoSpaceDataStorageRight = deviceInfoSpaceRight.GetInfoSpaceDataStorage(EarSide.Right);
                if (infoSpaceDataStorageRight != null)
                {
                    Session.PinCodeRight = infoSpaceDataStorageRight.PinCode;
                    Session.PinCodeTrialPeriodRight = infoSpaceDataStorageRight.PinCodePeriod;
                    CyveZoLogger.Instance.Log($"InfoSpacePinCodeTrialPeriodRight=({infoSpaceDataStorageRight.PinCodePeriod})", Category.Info);
                }
            }
        }


        /// <summary>
        /// Verify, GetInvalidPinSide from each side session.
        /// </summary>
        public EarSide GetInvalidPinSide()
        {
            var validationSide = EarSide.None;
            if (!Session.IsValidPinCodeOnRight)
            {
                validationSide.Include(EarSide.Right);
            }
            if (!Session.IsValidPinCodeOnLeft)
            {
                validationSide.Include(EarSide.Left);
            }

            CyveZoLogger.Instance.Log($"validationSide=({validationSide})", Category.Info);

            return validationSide;
        }


        /// <summary>
        /// Verify, SetIsPinValid for each side session.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="value"></param>
        public void SetIsPinValid(EarSide side, bool value)
        {
            // A binaural side sets both flags to the same value.
            if (side.ContainsSide(EarSide.Right))
            {
                Session.IsValidPinCodeOnRight = value;
            }
            if (side.ContainsSide(EarSide.Left))
            {
                Session.IsValidPinCodeOnLeft = value;
            }

            CyveZoLogger.Instance.Log($"side=({side}), isPinValid=({value})", Category.Info);
        }

        #endregion FittingAPILockUnlockHandler Members

        #region Internal Methods

        /// <summary>
        /// function that reads the preference value for each NOAH session
        /// </summary>
        private Boolean GetIsLockUnlockSupported()
        {
            // The ShowLockToggle preference alone decides IsLockUnlockSupported.
            var showLockTogglePreference = Session.ConfigMan.PreferenceServiceNew.GetValue<bool>("ShowLockToggle");

            CyveZoLogger.Instance.Log($"showLockTogglePreference=({showLockTogglePreference})", Category.Info);

            return showLockTogglePreference;
        }


        private Int16 NumberOfTrialDaysInPrefs()
        {
            Int16 numberOfTrialDays = 0;
            var pinCodeTrialDays = Session.ConfigMan.PreferenceServiceNew.GetPreference("PinCodeTrialDays");

            CyveZoLogger.Instance.Log($"pinCodeTrialDays=({pinCodeTrialDays})", Category.Info);

            if (pinCodeTrialDays != null)
            {
                // A failed parse leaves numberOfTrialDays at 0 through the out parameter, so bad
                // text behaves like a missing preference.
                Int16.TryParse(pinCodeTrialDays.Value, out numberOfTrialDays);
            }
            return numberOfTrialDays;
        }


        /// <summary>
        /// Verify and set PinCodeTrialSavedTimestamp to Session with timestamp.
        /// </summary>
        private void SetPinCodeTimestamp(EarSide side, DateTimeOffset timeStamp)
        {
            // Shared by the locked and unlocked setters. Both are silently skipped when the
            // feature is off, the side is not single, or no product is active on that side.
            if (IsLockUnlockSupported && side.IsMonaural())
            {
                var product = Session?.GetActiveProduct(side);
                if (product != null)
                {
                    if (side == EarSide.Left)
                    {
                        Session.PinCodeTrialSavedDateLeft = timeStamp;
                    }
                    else
                    {
                        Session.PinCodeTrialSavedDateRight = timeStamp;
                    }

                    CyveZoLogger.Instance.Log($"Side={side}, PinCodeTimeStamp=({timeStamp})", Category.Info);
                }
            }
        }

        #endregion Internal Methods
    }
}
