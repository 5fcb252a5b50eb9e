/*
 * Turns four configuration flags into one accessory whitelist bit mask and stores it as a GATT
 * variable.
 */
using CyveZo.Ratatosk.Product;
using System;

namespace CyveZo.OperatingSystem.Dooku1.Controls
{
    [Property("IsSASAllowed", typeof(bool), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("IsSpouseMicAllowed", typeof(bool), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("IsBTBAllowed", typeof(bool), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("IsRCAllowed", typeof(bool), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [HasManualStateMaintenance]
    public class BtleAccesesoryConfiguration : BlackboardComponent
    {
        /// <summary>
        /// Key under which the encoded mask is stored.
        /// </summary>
        const string GattKey = "GNAccessoryWhiteList";

        /// <summary>
        /// Each allowed flag sets its own bits: SAS 0x04, spouse microphone 0x38, BTB 0x100, remote
        /// control 0x1000. With all four true the mask is 0x113C, stored as the four bytes
        /// BitConverter gives in platform byte order.
        /// </summary>
        [PropertyEncoder("IsSASAllowed", "IsSpouseMicAllowed", "IsBTBAllowed", "IsRCAllowed")]
        public static GattVariable GNWhiteListEncoder(bool isSasAllowed, bool isSpouseMicAllowed, bool isBTBAllowed, bool isRCAllowed)
        {
            int bitMask = 0;
            if (isSasAllowed) { bitMask |= 0x04; }
            else { bitMask &= (~0x04); }

            if (isSpouseMicAllowed) { bitMask |= 0x38; }
            else { bitMask &= (~0x38); }

            if (isBTBAllowed) { bitMask |= 0x100; }
            else { bitMask &= (~0x100); }

            if (isRCAllowed) { bitMask |= 0x1000; }
            else { bitMask &= (~0x1000); }

            return new GattVariable(GattKey, BitConverter.GetBytes(bitMask));
        }
    }
}
