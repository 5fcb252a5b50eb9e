using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Property("VBatRegulator", typeof(int), MinValue = 1000, MaxValue = 1500,
        DefaultValue = 1000, Description = "Integer value (mV)",
        FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("VBatLimiter", typeof(int), MinValue = 950, MaxValue = 1500,
        DefaultValue = 1012, Description = "Integer value (mV)",
        FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class VBatRegulator : BlackboardComponent
    {
        private const string DspRegulatorName = "DSP_REGULATOR_LIMITER_REGULATOR_CONFIG";
        private const string DspLimiterName = "DSP_REGULATOR_LIMITER_LIMITER_CONFIG";
        private const string HardwareInitDataItemName = "HardwareInitData";

        [Trigger("VBatRegulator")]
        public void TriggerCommandRegulator(int vBatRegulatorRegulator)
        {
            // The trigger writes through the HardwareInitData setter. The Calc method is public so
            // that a different setter can be passed in.
            TriggerCommandRegulatorCalc(vBatRegulatorRegulator, HardwareInitDataItemSetter);
        }

        [Trigger("VBatLimiter")]
        public void TriggerCommandLimiter(int vBatRegulatorLimiter)
        {
            TriggerCommandLimiterCalc(vBatRegulatorLimiter, HardwareInitDataItemSetter);
        }


        [Hidden]
        public int? TriggerCommandRegulatorCalc(int vBatRegulatorRegulator, Func<int, string, int?> mySetter)
        {
            // VBAT regulator value calculation:
            // 'vBatRegulatorRegulator' must be between [1000,1500] (in mV)
            // vBatRegulatorAdjusted = 'vBatRegulatorRegulator' - 1000 [0,500]
            // scale vBatRegulatorAdjusted by 255/1000
            // then round it to nearest integer (math.round)
            // conversion to 2-byte, unsigned to send in protocol to the DSP
            var value = Convert.ToInt16(Math.Round((vBatRegulatorRegulator - 1000d) * 255d / 1000d));
            return mySetter(value, DspRegulatorName);
        }

        [Hidden]
        public int? TriggerCommandLimiterCalc(int vBatRegulatorLimiter, Func<int, string, int?> mySetter)
        {
            // VBAT limiter value calculation:
            // 'vBatRegulatorLimiter' must be between [950,1500] (in mV)
            // vBatRegulatorAdjusted = 'vBatRegulatorLimiter' - 900 [50,600]
            // scale vBatRegulatorAdjusted by 232/1000
            // then round it to nearest integer (math.round)
            // conversion to 2-byte, unsigned to send in protocol to the DSP
            // every value must be presented in the following way:
            // MSB[0:7](decay part) << 8 | LSB[0:7](release part)
            var releasePart = Math.Round((vBatRegulatorLimiter - 900d) * 232d / 1000d);
            // For example, 1012 mV gives release = round(112*0.232) = 26 and decay =
            // round(2048/26) = 79. The result is (79<<8)+26 = 20250.
            var decayPart = Convert.ToInt16(Math.Round(2048 / releasePart));
            var asInt = Convert.ToInt16(releasePart);
            // The packed value is kept as an unsigned 2-byte value (up to 65535).
            var value = Convert.ToUInt16((decayPart << 8) + asInt);
            return mySetter(value, DspLimiterName);
        }

        private int? HardwareInitDataItemSetter(int value, string key)
        {
            // Returns null, and writes nothing, when the storage layout has no HardwareInitData
            // item.
            var hardwareInitDataItem = Blackboard?.StorageLayout?.LayoutItems?.Values.OfType<HardwareInitDataItem>().FirstOrDefault(li => li.DisplayName == HardwareInitDataItemName);
            if (hardwareInitDataItem == null) return null;
            // The key must already exist in HardwareConfiguration. This method only updates an
            // existing entry and never adds one.
            if (!hardwareInitDataItem.HardwareConfiguration.ContainsKey(key))
                throw new BlackboardException($"Property {key} wasn't found in LayoutItem {HardwareInitDataItemName} (HardwareConfiguration-section)");
            hardwareInitDataItem.HardwareConfiguration[key] = unchecked((short)value);
            // Saves to the device immediately on every change.
            hardwareInitDataItem.SaveConfigurableProperties<HardwareInitDataItem>(Blackboard.Program.HearingInstrument.GetId());
            return value;
        }
    }
}
