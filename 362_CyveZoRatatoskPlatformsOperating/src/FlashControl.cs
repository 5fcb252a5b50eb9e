/*
 * Sets and reads the external flash write-protection setting through a firmware event and the
 * osExtFlashStatusRegister variable, caching the last value read.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class FlashControl : BlackboardComponent
    {
        FlashWriteProtectSetting _flashProtectionState;
        [SharedCommand]
        public void SetFlashWriteProtect(Channel channel, FlashWriteProtectSetting commandId)
        {
            // After the event, a 10 ms pause comes before the register is re-read; that read
            // refreshes the cached state, and its return value is discarded.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.WriteProtectFlashArea, (short)commandId, 5000);
            System.Threading.Thread.Sleep(10);
            GetWriteProtectionState(channel);
        }

        [SharedCommand]
        public FlashWriteProtectSetting GetWriteProtectionState(Channel channel)
        {
            var osExtFlashStatus = Blackboard.Firmware.Variables["osExtFlashStatusRegister"];
            osExtFlashStatus.Read(channel);
            var osExtFlashStatusValue = (short)((short[])osExtFlashStatus.Value)[0];
            // Only bits 2–5 and 7 (mask 0xBC) are kept before the cast to the enum, so a raw 0xFF
            // reads as 0xBC.
            osExtFlashStatusValue = (short)(osExtFlashStatusValue & 0xBC);
            _flashProtectionState = (FlashWriteProtectSetting)osExtFlashStatusValue;
            return _flashProtectionState;
        }
    }
}
