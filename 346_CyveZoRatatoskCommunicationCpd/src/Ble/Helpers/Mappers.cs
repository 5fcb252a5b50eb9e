/*
 * Translates characteristic property flags from the CPD GATT enum to the cross-platform enum, one
 * flag at a time.
 */
using CyveZo.XPlatform.Ble.Contracts;
using CpdGattCharProperties = Nibelung.CPD.GATT.CharProperties;
using System;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers
{
    internal class Mappers
    {
        /// <summary>
        /// Convert CPD char properties to cross platform char properties.
        /// Can be used for gatdb builder.
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        public CharProperties CharPropertiesToCrossPlatform( CpdGattCharProperties properties ) {
            // Starts with no flags set, so properties with none of the checked flags map to an
            // empty value.
            var result = (CharProperties)0;
            // Each check is independent and ORs in the matching flag, so combinations carry over:
            // Read plus Notify maps to Read plus Notify. Source flags not tested here are dropped,
            // and nothing is copied by numeric value.
            if ( properties.HasFlag( CpdGattCharProperties.Broadcast ) ) {
                result |= CharProperties.Broadcast;
            }
            if ( properties.HasFlag( CpdGattCharProperties.Read ) ) {
                result |= CharProperties.Read;
            }
            if ( properties.HasFlag( CpdGattCharProperties.Write ) ) {
                result |= CharProperties.Write;
            }
            if ( properties.HasFlag( CpdGattCharProperties.Notify ) ) {
                result |= CharProperties.Notify;
            }
            if ( properties.HasFlag( CpdGattCharProperties.Indicate ) ) {
                result |= CharProperties.Indicate;
            }
            if ( properties.HasFlag( CpdGattCharProperties.AuthenticatedSignedWrites ) ) {
                result |= CharProperties.AuthenticatedSignedWrites;
            }
            if ( properties.HasFlag( CpdGattCharProperties.ExtendedProperties ) ) {
                result |= CharProperties.ExtendedProperties;
            }
            if ( properties.HasFlag( CpdGattCharProperties.WriteWithoutResponse ) ) {
                result |= CharProperties.WriteWithoutResponse;
            }
            return result;
        }
    }
}
