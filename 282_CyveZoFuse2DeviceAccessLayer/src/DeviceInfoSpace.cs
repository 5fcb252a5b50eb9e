/*
 * Keeps one info-space record per ear, each paired with a cloned snapshot used to detect and undo
 * edits. Reading pulls the "FittingSoftwareInfoSpace" layout item out of the instrument's fitting
 * block, decodes it into an InfoSpaceDataStorage and fills in derived defaults. Writing encodes
 * the storage, fits it to the layout's variable size and copies it back into the fitting block.
 * Both read and write then refresh the snapshot, so it matches the last data exchanged with the
 * device. Initialize runs Reset, which creates or clears storage depending on whether the session
 * has an instrument on each side.
 */
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
	internal class DeviceInfoSpace : DeviceHandler, IDeviceInfoSpace
	{
		/// <summary>
		/// Used only to read the "ShowLockToggle" preference in IsLockUnlockSupported.
		/// </summary>
		private readonly IConfigMan _ConfigMan = null;

		internal DeviceInfoSpace(DeviceManager deviceManager, IConfigMan configMan) : base(deviceManager)
		{
			_ConfigMan = configMan;
		}

		/// <summary>
		/// Snapshots are clones, so edits to the live storage Data do not change them;
		/// IsPinCodeDataDirty compares against them and ResetToCachedInfoSpaceData restores from
		/// them.
		/// </summary>
		private InfoSpaceData _RightInfoSpaceCache;
		private InfoSpaceData _LeftInfoSpaceCache;

		public InfoSpaceDataStorage RightInfoSpaceDataStorage { get; private set; }
		public InfoSpaceDataStorage LeftInfoSpaceDataStorage { get; private set; }

		public override void Initialize()
		{
			base.Initialize();
			Reset();
		}

		public void Reset(EarSide side = EarSide.Both)
		{
			if (side.ContainsSide(EarSide.Right))
				RightInfoSpaceDataStorage = Reset(EarSide.Right, RightInfoSpaceDataStorage);

			if (side.ContainsSide(EarSide.Left))
				LeftInfoSpaceDataStorage = Reset(EarSide.Left, LeftInfoSpaceDataStorage);
		}

		/// <summary>
		/// Returns null for Both or any other value that is not exactly Right or Left, and also
		/// when that side has no storage.
		/// </summary>
		public IInfoSpaceDataStorage GetInfoSpaceDataStorage(EarSide side)
		{
			if (side == EarSide.Right)
				return RightInfoSpaceDataStorage;

			if (side == EarSide.Left)
				return LeftInfoSpaceDataStorage;

			return null;
		}

		public void ReadInfoSpaceData(EarSide side = EarSide.Both)
		{
			if (side.ContainsSide(EarSide.Right))
				ReadInfoSpaceDeviceData(EarSide.Right);
			if (side.ContainsSide(EarSide.Left))
				ReadInfoSpaceDeviceData(EarSide.Left);
			UpdateInfoSpaceDataCache(side);
		}

		public void WriteInfoSpaceData(EarSide side = EarSide.Both)
		{
			if (side.ContainsSide(EarSide.Right))
				WriteInfoSpaceDeviceData(EarSide.Right);
			if (side.ContainsSide(EarSide.Left))
				WriteInfoSpaceDeviceData(EarSide.Left);
			UpdateInfoSpaceDataCache(side);
		}

		/// <summary>
		/// The snapshot is cloned again on restore, so later edits to the storage leave it intact
		/// and a second undo restores the same values.
		/// </summary>
		public void ResetToCachedInfoSpaceData(EarSide side = EarSide.Both)
		{
			if (side.ContainsSide(EarSide.Right) && RightInfoSpaceDataStorage != null)
				RightInfoSpaceDataStorage.Data = (InfoSpaceData)_RightInfoSpaceCache.Clone();

			if (side.ContainsSide(EarSide.Left) && LeftInfoSpaceDataStorage != null)
				LeftInfoSpaceDataStorage.Data = (InfoSpaceData)_LeftInfoSpaceCache.Clone();
		}

		/// <summary>
		/// A side without storage gets a default InfoSpaceData snapshot, so the dirty check and
		/// undo still have an object to work with.
		/// </summary>
		public void UpdateInfoSpaceDataCache(EarSide side)
		{
			if (side.ContainsSide(EarSide.Right))
			{
				if (RightInfoSpaceDataStorage != null)
					_RightInfoSpaceCache = (InfoSpaceData)RightInfoSpaceDataStorage.Data.Clone();
				else
					_RightInfoSpaceCache = new InfoSpaceData();
			}
			if (side.ContainsSide(EarSide.Left))
			{
				if (LeftInfoSpaceDataStorage != null)
					_LeftInfoSpaceCache = (InfoSpaceData)LeftInfoSpaceDataStorage.Data.Clone();
				else
					_LeftInfoSpaceCache = new InfoSpaceData();
			}
		}

		/// <summary>
		/// Only PinCode, PinCodePeriod and PinCodeTrialSavedDate are compared; a side without
		/// storage counts as clean. For example, a changed left PinCode alone makes the result
		/// true.
		/// </summary>
		public bool IsPinCodeDataDirty()
		{
			bool isRightDirty = false;
			bool isLeftDirty = false;

			if (RightInfoSpaceDataStorage != null)
				isRightDirty = _RightInfoSpaceCache.PinCode != RightInfoSpaceDataStorage.Data.PinCode ||
							   _RightInfoSpaceCache.PinCodePeriod != RightInfoSpaceDataStorage.Data.PinCodePeriod ||
							   _RightInfoSpaceCache.PinCodeTrialSavedDate != RightInfoSpaceDataStorage.Data.PinCodeTrialSavedDate;

			if (LeftInfoSpaceDataStorage != null)
				isLeftDirty = _LeftInfoSpaceCache.PinCode != LeftInfoSpaceDataStorage.Data.PinCode ||
							   _LeftInfoSpaceCache.PinCodePeriod != LeftInfoSpaceDataStorage.Data.PinCodePeriod ||
							   _LeftInfoSpaceCache.PinCodeTrialSavedDate != LeftInfoSpaceDataStorage.Data.PinCodeTrialSavedDate;

			return isRightDirty || isLeftDirty;
		}

		#region PrivateMethods

		/// <summary>
		/// Storage is returned unchanged when the side is not a single ear or belongs to another
		/// side. Otherwise no instrument gives null, and an instrument reuses the old object via
		/// ResetToDefault or creates a new one. The cache refresh reads the property, which still
		/// holds oldStorage at this point.
		/// </summary>
		private InfoSpaceDataStorage Reset(EarSide side, InfoSpaceDataStorage oldStorage)
		{
			if (!side.IsMonaural() ||
				(oldStorage != null && oldStorage.Side != side))
				return oldStorage;

			var newStorage = oldStorage;

			if (DeviceSession.GetHearingInstrument(side) == null)
			{
				newStorage = null;
			}
			else
			{
				if (newStorage == null)
					newStorage = new InfoSpaceDataStorage(side);
				else
					newStorage.ResetToDefault();
			}

			UpdateInfoSpaceDataCache(side);

			return newStorage;
		}

		/// <summary>
		/// Builds a fresh storage object from device bytes; a side with no instrument loses its
		/// storage.
		/// </summary>
		private void ReadInfoSpaceDeviceData(EarSide side)
		{
			if (!side.IsMonaural())
				return;

			var hi = DeviceSession.GetHearingInstrument(side);
			if (hi == null)
			{
				if (side == EarSide.Right)
					RightInfoSpaceDataStorage = null;
				if (side == EarSide.Left)
					LeftInfoSpaceDataStorage = null;
				return;
			}

			byte[] infoSpaceBytes;
			// Bytes come from offset 0 with length Size minus MinimumSize. Any failure, including
			// a missing layout item, logs a warning and decodes a zero-filled buffer instead, so
			// storage is still created.
			try
			{
				var layout = GetInfoSpaceLayoutItem(hi);
				hi.FittingBlock.CopyDataInto(layout);
				infoSpaceBytes = layout.GetRange(0, layout.Size - layout.MinimumSize);
			}
			catch (Exception ex)
			{
				CyveZoLogger.Instance.Log("Infospace invalid: " + ex.Message, Category.Warn);
				infoSpaceBytes = new byte[398];
			}

			if (side == EarSide.Right)
			{
				RightInfoSpaceDataStorage = new InfoSpaceDataStorage(EarSide.Right);
				RightInfoSpaceDataStorage.Data = infoSpaceBytes.ToInfoSpaceData();

				// Invalid decoded data gets FirstFitDate stamped with the current time.
				if (!RightInfoSpaceDataStorage.IsValid)
				{
					RightInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.FirstFitDate, DateTimeOffset.Now);
				}

				// With the lock toggle preference on and LockCount 0, LockCount is derived from
				// the trial date. A date later than SoldDate gives 1, an equal date gives 2, and
				// an earlier date leaves it at 0.
				if (IsLockUnlockSupported() && RightInfoSpaceDataStorage.LockCount == 0)
				{
					if (RightInfoSpaceDataStorage.PinCodeTrialSavedDate > DateTimeOffsetExtension.SoldDate())
					{
						RightInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.LockCount, (sbyte)1);
					}
					else if (RightInfoSpaceDataStorage.PinCodeTrialSavedDate == DateTimeOffsetExtension.SoldDate())
					{
						RightInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.LockCount, (sbyte)2);
					}
				}
			}
			else
			{
				LeftInfoSpaceDataStorage = new InfoSpaceDataStorage(EarSide.Left);
				LeftInfoSpaceDataStorage.Data = infoSpaceBytes.ToInfoSpaceData();

				if (!LeftInfoSpaceDataStorage.IsValid)
				{
					LeftInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.FirstFitDate, DateTimeOffset.Now);
				}

				if (IsLockUnlockSupported() && LeftInfoSpaceDataStorage.LockCount == 0)
				{
					if (LeftInfoSpaceDataStorage.PinCodeTrialSavedDate > DateTimeOffsetExtension.SoldDate())
					{
						LeftInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.LockCount, (sbyte)1);
					}
					else if (LeftInfoSpaceDataStorage.PinCodeTrialSavedDate == DateTimeOffsetExtension.SoldDate())
					{
						LeftInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.LockCount, (sbyte)2);
					}
				}
			}
		}

		/// <summary>
		/// Writes nothing when the instrument has no info-space layout item.
		/// </summary>
		private void WriteInfoSpaceDeviceData(EarSide side)
		{
			if (!side.IsMonaural())
				return;

			var hi = DeviceSession.GetHearingInstrument(side);
			var layout = GetInfoSpaceLayoutItem(hi);
			if (layout != null)
			{
				byte[] infoSpaceBytes;
				if (side == EarSide.Right && RightInfoSpaceDataStorage != null)
				{
					// Version is always set to 1 before encoding. A positive pin code whose trial
					// date is not after SoldDate gets the current time as its trial date.
					RightInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.Version, (byte)1);
					if (RightInfoSpaceDataStorage.PinCode > 0 && RightInfoSpaceDataStorage.PinCodeTrialSavedDate <= DateTimeOffsetExtension.SoldDate())
						RightInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.PinCodeTrialSavedDate, DateTimeOffset.Now);
					infoSpaceBytes = RightInfoSpaceDataStorage.Data.ToByteArray();
				}
				else if (side == EarSide.Left && LeftInfoSpaceDataStorage != null)
				{
					LeftInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.Version, (byte)1);
					if (LeftInfoSpaceDataStorage.PinCode > 0 && LeftInfoSpaceDataStorage.PinCodeTrialSavedDate <= DateTimeOffsetExtension.SoldDate())
						LeftInfoSpaceDataStorage.SetInfoSpaceValue(InfoSpaceParameterTypes.PinCodeTrialSavedDate, DateTimeOffset.Now);
					infoSpaceBytes = LeftInfoSpaceDataStorage.Data.ToByteArray();
				}
				else
				{
					// A side with no storage is written as default InfoSpaceData bytes.
					infoSpaceBytes = new InfoSpaceData().ToByteArray();
				}

				// The encoded bytes are fitted to Size minus MinimumSize: longer data is truncated
				// and shorter data is zero-padded. For example, Size 420 and MinimumSize 20 give
				// 400 bytes, so 398 encoded bytes get 2 padding bytes.
				var sizeofInfoSpaceArray = layout.Size - layout.MinimumSize;
				var infoSpaceArray = new byte[sizeofInfoSpaceArray];
				for (int i = 0; i < sizeofInfoSpaceArray; i++)
				{
					if (i < infoSpaceBytes.Length)
						infoSpaceArray[i] = infoSpaceBytes[i];
					else
						infoSpaceArray[i] = 0x00; //padding bytes
				}
				// An odd-length block gets one extra byte in Size. For example, 399 bytes set Size
				// to MinimumSize + 400.
				var isEven = infoSpaceArray.Length % 2 == 0;
				layout.Size = layout.MinimumSize + infoSpaceArray.Length + (isEven ? 0 : 1);
				layout.SetRange(0, infoSpaceArray);
				hi.FittingBlock.CopyDataFrom(layout);
			}
		}

		/// <summary>
		/// Returns null when the instrument, its storage layout or the key is missing. The cast
		/// throws if the item is not a VariableSizeLayoutItem.
		/// </summary>
		private VariableSizeLayoutItem GetInfoSpaceLayoutItem(HearingInstrument hi)
		{
			VariableSizeLayoutItem infoSpaceLayout = null;
			if (hi != null &&
				hi.StorageLayout != null && hi.StorageLayout.LayoutItems.ContainsKey("FittingSoftwareInfoSpace"))
				infoSpaceLayout = (VariableSizeLayoutItem)hi.StorageLayout.LayoutItems["FittingSoftwareInfoSpace"];
			return infoSpaceLayout;
		}

		private bool IsLockUnlockSupported()
		{
			return _ConfigMan.PreferenceServiceNew.GetValue<bool>("ShowLockToggle");
		}
		#endregion


		/// <summary>
		/// This class holds nothing that needs releasing.
		/// </summary>
		public override void Dispose()
		{

		}
	}
}
