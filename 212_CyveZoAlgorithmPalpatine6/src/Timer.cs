using System;
using DataLogging = CyveZo.XPlatform.ADL.Serializer.DataLoggingConverter;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using System.Linq;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Keeps the certificate's Timer value as one int: the sign bit is the enabled flag and the
    /// lower 31 bits are the end time in TimeCoy units.
    /// </summary>
    public class Timer: CyveZo.Ratatosk.Product.BlackboardComponent
    {
        [CyveZo.Ratatosk.Product.Trigger("Timer.Enabled")]
        [CyveZo.Ratatosk.Product.Hidden]
        public void UpdateTimerEnableInSecurityLayout(bool timer_Enable)
        {
            // Read first so only the flag bit changes and the stored end time is kept.
            int timerEndTimeToWrite = ReadEndTimeFromSecurityLayoutItem();

            // Since MSB is sign bit we first remove it and then add it back again using its new value (Timer_Enable value this call)
            timerEndTimeToWrite = timerEndTimeToWrite & int.MaxValue;
            // int.MinValue is 0x8000_0000, so this sets exactly the sign bit; clearing it first
            // means a false value really turns the flag off.
            timerEndTimeToWrite = timerEndTimeToWrite | (timer_Enable ? int.MinValue : 0);

            // Write timer_enable in layout item
            WriteEndTimeToSecurityLayoutItem(timerEndTimeToWrite);
        }

        /// <summary>
        /// Recomputes end time as total use time plus the expiration period, keeping the flag bit
        /// as read.
        /// </summary>
        public void UpdateRemainingDuration()
        {
            // We still assume security layout holds updated timer and will only update the timer part
            int timerEndTimeToWrite = ReadEndTimeFromSecurityLayoutItem();
            // Zero timer portion of value but conserve enable/disable part by masking with MSB
            timerEndTimeToWrite = timerEndTimeToWrite & int.MinValue;

            // calculate timer end time according to expiration period
            // we try to be friendly and use properties rather than directly reading from shadow since this function
            // is also called as a result of changing expiration period. Reading directly from shadow would mean
            // that changes are not loaded into the layout item before this call
            double expirationPeriod = (double)Blackboard.Properties["Timer.ExpirationPeriodInHours"].Value;
            // When the timer is disabled the period is -1, so the end time becomes one hour before
            // the current use time.
            Blackboard.Properties["Timer.EndTime"].Value = (double)Blackboard.Properties["DataLogging.TotalUseTime"].Value + expirationPeriod;

            // The converted value is ORed into the low bits, so it must fit in 31 bits and not be
            // negative, or it would change the flag bit.
            int timerEndTimeInTimeCoy = DataLogging.TimeHours2TimeCoy((double)Blackboard.Properties["Timer.EndTime"].Value);

            // Example: flag set (0x8000_0000) and 100 TimeCoy give 0x8000_0064.
            timerEndTimeToWrite = timerEndTimeToWrite | timerEndTimeInTimeCoy;

            // Write timer end time in layout item
            WriteEndTimeToSecurityLayoutItem(timerEndTimeToWrite);
        }

        /// <summary>
        /// Runs after the shadow copy so it reads the value just restored from the fitting block.
        /// </summary>
        [CyveZo.Ratatosk.Product.RunAfter("Timer.ReadTimerShadow")]
        [CyveZo.Ratatosk.Product.Hidden]
        public void ReadTimerEndTimeFromLayoutIntoProperties()
        {
            // The bits are split here, so the end time property never carries the flag.
            int timerEndTimeFromLayoutItem = ReadEndTimeFromSecurityLayoutItem();

            // Get actual timer expiry value by zeroing out MSB of our info
            int timerMinusEnabled = (timerEndTimeFromLayoutItem & int.MaxValue);

            Blackboard.Properties["Timer.EndTime"].Value = DataLogging.TimeCoy2TimeHours(timerMinusEnabled);

            // get timer enabled value and assign to property "Timer.Enabled"
            uint timerEnabled = (uint)(timerEndTimeFromLayoutItem & int.MinValue);
            // True only when the sign bit is set; the other bits do not matter.
            Blackboard.Properties["Timer.Enabled"].Value = timerEnabled.Equals((uint)0x8000_0000);
        }

        /// <summary>
        /// Needs the fitting block already read, because the shadow bytes are copied out of it.
        /// </summary>
        [CyveZo.Ratatosk.Product.RunAfter("FittingBlockHandler.ReadFittingBlock")]
        [CyveZo.Ratatosk.Product.Hidden]
        public void ReadTimerShadow(Channel channel)
        {

            FixedSizeLayoutItem timerShadowLayoutItem = (FixedSizeLayoutItem)Blackboard.LayoutItems["TimerShadow"];
            Blackboard.StorageLayout.FittingBlock.CopyDataInto(timerShadowLayoutItem);
            // Little endian: RawData[0] is the low byte. Byte 3 shifted by 24 fills the sign bit,
            // so the flag comes along too.
            int timerShadowValue = timerShadowLayoutItem.RawData[3] << 24 | timerShadowLayoutItem.RawData[2] << 16 |
                            timerShadowLayoutItem.RawData[1] << 8 | timerShadowLayoutItem.RawData[0];
            WriteEndTimeToSecurityLayoutItem(timerShadowValue);
        }

        /// <summary>
        /// Both helpers cast without checks, so they throw if the item is missing or its
        /// certificate is another type.
        /// </summary>
        private int ReadEndTimeFromSecurityLayoutItem()
        {
            CertificateLayoutItem hIConfigureSecureItem = (CertificateLayoutItem)Blackboard.LayoutItems["HIConfigureSecureItem"];
            PricePointAndTimerCertificate pricePointAndTimerCertificate = (PricePointAndTimerCertificate)hIConfigureSecureItem.Certificate;
            return pricePointAndTimerCertificate.Timer;
        }
        private void WriteEndTimeToSecurityLayoutItem(int timerEndTimeToWrite)
        {
            CertificateLayoutItem hIConfigureSecureItem = (CertificateLayoutItem)Blackboard.LayoutItems["HIConfigureSecureItem"];
            PricePointAndTimerCertificate pricePointAndTimerCertificate = (PricePointAndTimerCertificate)hIConfigureSecureItem.Certificate;
            pricePointAndTimerCertificate.Timer = timerEndTimeToWrite;
            // Assigning the certificate back is the step that stores the change in the layout
            // item.
            hIConfigureSecureItem.Certificate = pricePointAndTimerCertificate;
        }
    }
}
