/*
 * Builds lookup keys for a BLE device, service, characteristic or descriptor. Each key folds the
 * GUIDs on the path from the device down to the element into one int. Equality and hashing both
 * read only that int. The class also serves as its own IEqualityComparer, so it can be handed to
 * dictionaries directly. The order of the GUIDs matters, so service and characteristic ids must
 * always follow the device id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyveZo.XPlatform.Ble.Contracts;
using Encoding = System.Text.Encoding;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Utility
{
	public class CombinedGuidKey : IEqualityComparer<CombinedGuidKey>
	{
		private readonly int _hashCode;

		private CombinedGuidKey(params Guid[] guids)
		{
			// Starts from a fixed seed. For each GUID it multiplies by 643 and XORs in that GUID's
			// hash. For one GUID with hash h, the result is (352114184 * 643) ^ h. Swapping two
			// GUIDs generally changes the result.
			_hashCode = 352114184;
			foreach (var guid in guids)
			{
				_hashCode = (_hashCode * 643) ^ guid.GetHashCode();
			}
		}

		/// <summary>
		/// The object overloads walk up from the element to its device and pass the ids from device
		/// down. So a key built from an object equals the raw-id overload built with the same ids.
		/// </summary>
		public static CombinedGuidKey DeviceKey(IBleDevice device)
		{
			return new CombinedGuidKey(
				device.DeviceId);
		}

		public static CombinedGuidKey ServiceKey(IBleService service)
		{
			return new CombinedGuidKey(
				service.Device.DeviceId,
				service.Uuid.Value);
		}

		public static CombinedGuidKey CharacteristicKey(IBleCharacteristic characteristic)
		{
			return new CombinedGuidKey(
				characteristic.Service.Device.DeviceId,
				characteristic.Service.Uuid.Value,
				characteristic.Uuid.Value);
		}

		public static CombinedGuidKey DescriptorKey(IBleDescriptor descriptor)
		{
			return new CombinedGuidKey(
				descriptor.Characteristic.Service.Device.DeviceId,
				descriptor.Characteristic.Service.Uuid.Value,
				descriptor.Characteristic.Uuid.Value,
				descriptor.Uuid.Value);
		}

		/// <summary>
		/// Raw-id overloads for callers that hold only ids. They follow the same device-first order
		/// as the object overloads.
		/// </summary>
		public static CombinedGuidKey DeviceKey(Guid deviceId)
		{
			return new CombinedGuidKey(deviceId);
		}

		public static CombinedGuidKey CharacteristicKey(Guid deviceId, Uuid serviceId, Uuid characteristicId)
		{
			return new CombinedGuidKey(
				deviceId,
				serviceId.Value,
				characteristicId.Value);
		}

		public static CombinedGuidKey ServiceKey(Guid deviceId, Uuid serviceId)
		{
			return new CombinedGuidKey(
				deviceId,
				serviceId.Value);
		}

		public static CombinedGuidKey DescriptorKey(Guid deviceId, Uuid serviceId, Uuid characteristicId, Uuid descriptorId)
		{
			return new CombinedGuidKey(
				deviceId,
				serviceId.Value,
				characteristicId.Value,
				descriptorId.Value);
		}

		/// <summary>
		/// Keys are equal when their folded ints match. The exact type check makes an instance of a
		/// derived type unequal to a base instance.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return ((CombinedGuidKey)obj)._hashCode == _hashCode;
		}

		public override int GetHashCode()
		{
			return _hashCode;
		}

		/// <summary>
		/// Prints the folded int, not the GUIDs.
		/// </summary>
		public override string ToString()
		{
			return _hashCode.ToString();
		}

		/// <summary>
		/// Comparer form: two nulls are equal, and a null against a non-null is unequal.
		/// </summary>
		public bool Equals(CombinedGuidKey x, CombinedGuidKey y)
		{
			if (x == null && y == null) return true;
			if (x == null || y == null) return false;

			return x._hashCode == y._hashCode;
		}

		/// <summary>
		/// A null key hashes to 0.
		/// </summary>
		public int GetHashCode(CombinedGuidKey obj)
		{
			return obj?._hashCode ?? 0;
		}
	}
}
