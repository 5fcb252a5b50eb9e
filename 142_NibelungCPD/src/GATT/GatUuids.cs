/*
 * Formats a UUID for display and adds its known GATT name when GattConsts recognizes it.
 */
namespace Nibelung.CPD.GATT
{
    using System;
    using CyveZo.Nibelung.Communication.Base.GATT;
    using Nibelung.Domain;

    public static class GatUuids
    {
        public static string GetUuidName(Uuid uuid)
        {
            if (uuid == null)
            {
                throw new ArgumentNullException(nameof(uuid));
            }

            // Unknown UUIDs print as the bare UUID; known ones print as "name (uuid)".
            if (!GattConsts.IsKnownGattUuid(uuid))
            {
                return uuid.ToString();
            }

            return $"{GattConsts.GetNameFromUuid(uuid)} ({uuid})";
        }
    }
}
