/*
 * Moves the Palpatine6 hardware init settings between the stored HardwareInitDataItem and the
 * Blackboard's Os.* properties that the attributes below declare. HardwareInitRead reads the item
 * from a channel and copies each key it holds into its property, dividing thresholds by 1000 and
 * turning port masks into names. HardwareInitWrite does the reverse and then writes the item back.
 * The two static converters map port names to one-bit masks and back, and the four validators keep
 * each short threshold no larger than its long partner. Both methods do nothing when the layout
 * has no HardwareInitDataItem.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    // Each attribute declares a property with its type, default and limits; the four assignment
    // properties accept only the five port names that ButtonStringToShort and ShortToButtonString
    // understand.
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.MicrophonePreAmp", typeof(Int16), IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = 0, MinValue = 0, MaxValue = 4)]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.ButtonShortThreshold", typeof(Int32), FromConfiguration = true, DefaultValue = 100, MinValue = 10, MaxValue = 5000)]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.ButtonLongThreshold", typeof(Int32), FromConfiguration = true, DefaultValue = 1000, MinValue = 10, MaxValue = 5000)]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.VolumeUpDownShortThreshold", typeof(Int32), FromConfiguration = true, DefaultValue = 100, MinValue = 10, MaxValue = 5000)]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.VolumeUpDownLongThreshold", typeof(Int32), FromConfiguration = true, DefaultValue = 1000, MinValue = 10, MaxValue = 5000)]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.ButtonAssignment", typeof(string), FromConfiguration = true, DefaultValue = "Port3", AllowedValues = new string[] { "Unassigned", "Port0", "Port1", "Port2", "Port3" })]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.VolumeUpButtonAssignment", typeof(string), FromConfiguration = true, DefaultValue = "Port0", AllowedValues = new string[] { "Unassigned", "Port0", "Port1", "Port2", "Port3" })]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.VolumeDownButtonAssignment", typeof(string), FromConfiguration = true, DefaultValue = "Port1", AllowedValues = new string[] { "Unassigned", "Port0", "Port1", "Port2", "Port3" })]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.GmrSensorAssignment", typeof(string), FromConfiguration = true, DefaultValue = "Port2", AllowedValues = new string[] { "Unassigned", "Port0", "Port1", "Port2", "Port3" })]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.AutophoneReleaseThreshold", typeof(float), DefaultValue = (float)3.5, MinValue = (float)0.5, MaxValue = (float)20.0, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class HardwareInitHandler:BlackboardComponent
    {
        // Maps a port name to a one-bit mask, from Port0 as 0x1 up to Port3 as 0x8, with
        // Unassigned as 0. Null or empty input gives null, so callers skip the write, and any
        // other text, including another case such as port0, throws ArgumentException.
        private static Int16? ButtonStringToShort(string value)
        {
            if (String.IsNullOrEmpty(value)) return null;
            else if (value.CompareTo("Port0") == 0) return (short)0x1;
            else if (value.CompareTo("Port1") == 0) return (short)0x2;
            else if (value.CompareTo("Port2") == 0) return (short)0x4;
            else if (value.CompareTo("Port3") == 0) return (short)0x8;
            else if (value.CompareTo("Unassigned") == 0) return (short)0x0;
            else throw new ArgumentException("value");
        }
        // Inverse of ButtonStringToShort. A mask with more than one bit set, such as 0x3, or any
        // value outside the five known ones throws ArgumentException, which stops HardwareInitRead
        // after the earlier properties have already been set.
        private static string ShortToButtonString(Int16? value)
        {
            if (value == null) return null;
            else if (value.Value == 0x1) return "Port0";
            else if (value.Value == 0x2) return "Port1";
            else if (value.Value == 0x4) return "Port2";
            else if (value.Value == 0x8) return "Port3";
            else if (value.Value == 0x0) return "Unassigned";
            else throw new ArgumentException("value");
        }

        [PropertyValidator("Os.ButtonShortThreshold", "Os.ButtonLongThreshold")]
        public static void ButtonShortThresholdValidator(int shortthreshold, int longthreshold)
        {
            // Equal thresholds pass, and only a short threshold above the long one is rejected:
            // short 1200 with long 1000 throws.
            if (shortthreshold > longthreshold)
            {
                throw new CyveZo.Ratatosk.Product.PropertyValidationException("Short button threshold cannot be larger than long button threshold.");
            }
        }
        // Mirror of the check above with the parameters in the other order, so the same pair is
        // checked from the long threshold's side.
        [PropertyValidator("Os.ButtonLongThreshold", "Os.ButtonShortThreshold")]
        public static void ButtonLongThresholdValidator(int longthreshold, int shortthreshold)
        {
            if (longthreshold < shortthreshold)
            {
                throw new PropertyValidationException("Long button threshold cannot be smaller than short button threshold.");
            }
        }
        // Same short-versus-long rule as the button pair, applied to the volume up/down
        // thresholds; equal values pass.
        [PropertyValidator("Os.VolumeUpDownShortThreshold", "Os.VolumeUpDownLongThreshold")]
        public static void PushbuttonShortThresholdValidator(int volumeUpDownShortThreshold, int volumeUpDownLongThreshold)
        {
            if (volumeUpDownShortThreshold > volumeUpDownLongThreshold)
            {
                throw new CyveZo.Ratatosk.Product.PropertyValidationException("VolumeUpDownShortThreshold cannot be larger than VolumeUpDownLongThreshold");
            }
        }
        // Mirror of the volume check above, taking the long threshold first.
        [PropertyValidator("Os.VolumeUpDownLongThreshold", "Os.VolumeUpDownShortThreshold")]
        public static void PushbuttonLongThresholdValidator(int volumeUpDownLongThreshold, int volumeUpDownShortThreshold)
        {
            if (volumeUpDownLongThreshold < volumeUpDownShortThreshold)
            {
                throw new CyveZo.Ratatosk.Product.PropertyValidationException("VolumeUpDownLongThreshold cannot be smaller than VolumeUpDownShortThreshold");
            }
        }

        // Keys the item lacks leave their properties unchanged, so a partial configuration only
        // overwrites what it contains.
        public void HardwareInitRead(Channel channel)
        {
            // Takes the first HardwareInitDataItem among the layout items; when there is none,
            // nothing is read and no property changes.
            HardwareInitDataItem item = Blackboard.StorageLayout.LayoutItems.Values
                .FirstOrDefault(x => x is HardwareInitDataItem) as HardwareInitDataItem;
            if (item != null)
            {
                // Read has to come first so HardwareConfiguration holds the values from the
                // channel before the keys are checked.
                item.Read(channel);
                if (item.HardwareConfiguration.ContainsKey("osMicrophonePreAmp"))
                {
                    Int16 osMicrophonePreAmp = item.HardwareConfiguration["osMicrophonePreAmp"];
                    // Stored as a boxed Int16, which is the type HardwareInitWrite unboxes this
                    // property as.
                    Blackboard.Properties["Os.MicrophonePreAmp"].Value = osMicrophonePreAmp;
                }
                if (item.HardwareConfiguration.ContainsKey("osButtonShortThreshold"))
                {
                    Int16 osButtonShortThreshold = item.HardwareConfiguration["osButtonShortThreshold"];
                    // Integer division by 1000 drops the remainder: a stored 2500 gives 2. The
                    // Int16 is promoted to int, so the property holds a boxed Int32, matching the
                    // Int32? cast in HardwareInitWrite.
                    Blackboard.Properties["Os.ButtonShortThreshold"].Value = osButtonShortThreshold / 1000;
                }
                if (item.HardwareConfiguration.ContainsKey("osButtonLongThreshold"))
                {
                    Int16 osButtonLongThreshold = item.HardwareConfiguration["osButtonLongThreshold"];
                    Blackboard.Properties["Os.ButtonLongThreshold"].Value = osButtonLongThreshold / 1000;
                }
                if (item.HardwareConfiguration.ContainsKey("osButtonVolumeShortThreshold"))
                {
                    Int16 osButtonVolumeShortThreshold = item.HardwareConfiguration["osButtonVolumeShortThreshold"];
                    Blackboard.Properties["Os.VolumeUpDownShortThreshold"].Value = osButtonVolumeShortThreshold / 1000;
                }
                if (item.HardwareConfiguration.ContainsKey("osButtonVolumeLongThreshold"))
                {
                    Int16 osButtonVolumeLongThreshold = item.HardwareConfiguration["osButtonVolumeLongThreshold"];
                    Blackboard.Properties["Os.VolumeUpDownLongThreshold"].Value = osButtonVolumeLongThreshold / 1000;
                }
                if (item.HardwareConfiguration.ContainsKey("osButtonPresetMask"))
                {
                    Int16 osButtonPresetMask = item.HardwareConfiguration["osButtonPresetMask"];
                    // The mask must be 0, 0x1, 0x2, 0x4 or 0x8, or ShortToButtonString throws.
                    Blackboard.Properties["Os.ButtonAssignment"].Value = ShortToButtonString(osButtonPresetMask);
                }
                if (item.HardwareConfiguration.ContainsKey("osButtonVolUpMask"))
                {
                    Int16 osButtonVolUpMask = item.HardwareConfiguration["osButtonVolUpMask"];
                    Blackboard.Properties["Os.VolumeUpButtonAssignment"].Value = ShortToButtonString(osButtonVolUpMask);
                }
                if (item.HardwareConfiguration.ContainsKey("osButtonVolDownMask"))
                {
                    Int16 osButtonVolDownMask = item.HardwareConfiguration["osButtonVolDownMask"];
                    Blackboard.Properties["Os.VolumeDownButtonAssignment"].Value = ShortToButtonString(osButtonVolDownMask);
                }
                if (item.HardwareConfiguration.ContainsKey("osButtonGMRMask"))
                {
                    Int16 osButtonGMRMask = item.HardwareConfiguration["osButtonGMRMask"];
                    Blackboard.Properties["Os.GmrSensorAssignment"].Value = ShortToButtonString(osButtonGMRMask);
                }
                if (item.HardwareConfiguration.ContainsKey("osEventAutophoneTimeOut"))
                {
                    Int16 timeout = item.HardwareConfiguration["osEventAutophoneTimeOut"];
                    // Only whole numbers come back from the item: a stored 3 becomes 3.0.
                    Blackboard.Properties["Os.AutophoneReleaseThreshold"].Value = (float)timeout;
                }
            }
        }

        // Keys the item lacks are never added, and a null property leaves its stored value as it
        // was.
        public void HardwareInitWrite(Channel channel)
        {
            // Same lookup as HardwareInitRead; with no HardwareInitDataItem, nothing is written.
            HardwareInitDataItem item = Blackboard.StorageLayout.LayoutItems.Values
                .FirstOrDefault(x => x is HardwareInitDataItem) as HardwareInitDataItem;
            if (item != null)
            {
                // This cast assumes the property value is a boxed Int16 or null. A boxed Int32
                // would make the unboxing throw InvalidCastException.
                Int16? osMicrophonePreAmp = (Int16?)Blackboard.Properties["Os.MicrophonePreAmp"].Value;
                if (osMicrophonePreAmp != null && item.HardwareConfiguration.ContainsKey("osMicrophonePreAmp"))
                {
                    item.HardwareConfiguration["osMicrophonePreAmp"] = osMicrophonePreAmp.Value;
                }
                Int32? osButtonShortThreshold = (Int32?)Blackboard.Properties["Os.ButtonShortThreshold"].Value;
                if (osButtonShortThreshold != null && item.HardwareConfiguration.ContainsKey("osButtonShortThreshold"))
                {
                    // Scales back up by 1000 before narrowing to Int16, the inverse of the
                    // division in HardwareInitRead: a property of 2 is stored as 2000.
                    item.HardwareConfiguration["osButtonShortThreshold"] = (Int16)(osButtonShortThreshold * 1000);
                }
                Int32? osButtonLongThreshold = (Int32?)Blackboard.Properties["Os.ButtonLongThreshold"].Value;
                if (osButtonLongThreshold != null && item.HardwareConfiguration.ContainsKey("osButtonLongThreshold"))
                {
                    item.HardwareConfiguration["osButtonLongThreshold"] = (Int16)(osButtonLongThreshold * 1000);
                }
                Int32? osButtonVolumeShortThreshold = (Int32?)Blackboard.Properties["Os.VolumeUpDownShortThreshold"].Value;
                if (osButtonVolumeShortThreshold != null && item.HardwareConfiguration.ContainsKey("osButtonVolumeShortThreshold"))
                {
                    item.HardwareConfiguration["osButtonVolumeShortThreshold"] = (Int16)(osButtonVolumeShortThreshold * 1000);
                }
                Int32? osButtonVolumeLongThreshold = (Int32?)Blackboard.Properties["Os.VolumeUpDownLongThreshold"].Value;
                if (osButtonVolumeLongThreshold != null && item.HardwareConfiguration.ContainsKey("osButtonVolumeLongThreshold"))
                {
                    item.HardwareConfiguration["osButtonVolumeLongThreshold"] = (Int16)(osButtonVolumeLongThreshold * 1000);
                }
                string osButtonPresetMaskStr = (string)Blackboard.Properties["Os.ButtonAssignment"].Value;
                if (osButtonPresetMaskStr != null && item.HardwareConfiguration.ContainsKey("osButtonPresetMask"))
                {
                    // A null mask can only come from an empty string, which skips this key. An
                    // unknown name throws before item.Write runs, so nothing reaches the channel.
                    Int16? mask = ButtonStringToShort(osButtonPresetMaskStr);
                    if (mask != null) item.HardwareConfiguration["osButtonPresetMask"] = mask.Value;
                }

                string osButtonVolUpMaskStr = (string)Blackboard.Properties["Os.VolumeUpButtonAssignment"].Value;
                if (osButtonVolUpMaskStr != null && item.HardwareConfiguration.ContainsKey("osButtonVolUpMask"))
                {
                    Int16? mask = ButtonStringToShort(osButtonVolUpMaskStr);
                    if (mask != null) item.HardwareConfiguration["osButtonVolUpMask"] = mask.Value;
                }

                string osButtonVolDownMaskStr = (string)Blackboard.Properties["Os.VolumeDownButtonAssignment"].Value;
                if (osButtonVolDownMaskStr != null && item.HardwareConfiguration.ContainsKey("osButtonVolDownMask"))
                {
                    Int16? mask = ButtonStringToShort(osButtonVolDownMaskStr);
                    if (mask != null) item.HardwareConfiguration["osButtonVolDownMask"] = mask.Value;
                }

                string osButtonGMRMaskStr = (string)Blackboard.Properties["Os.GmrSensorAssignment"].Value;
                if (osButtonGMRMaskStr != null && item.HardwareConfiguration.ContainsKey("osButtonGMRMask"))
                {
                    Int16? mask = ButtonStringToShort(osButtonGMRMaskStr);
                    if (mask != null) item.HardwareConfiguration["osButtonGMRMask"] = mask.Value;
                }

                // The unboxing expects the property to hold a boxed float.
                float? osTimeout = (float?)Blackboard.Properties["Os.AutophoneReleaseThreshold"].Value;
                if (osTimeout != null && item.HardwareConfiguration.ContainsKey("osEventAutophoneTimeOut"))
                {
                    // Convert.ToInt16 rounds to the nearest whole number and sends halves to the
                    // even neighbour, so the default 3.5 is stored as 4 and 2.5 as 2.
                    item.HardwareConfiguration["osEventAutophoneTimeOut"] = Convert.ToInt16(osTimeout.Value);
                }
                // Runs once after all keys are updated, so an exception in any conversion above
                // leaves the channel untouched.
                item.Write(channel);
            }

        }
    }
}
