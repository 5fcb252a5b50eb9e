/*
 * Turns two millivolt settings, regulator and limiter, into 16-bit DSP register values and writes
 * them into the ConfigurationData hardware-init layout item. Each Trigger method passes its value
 * to a Calc method, which scales it and hands the result and its register name to a setter. The
 * Calc methods take the setter as a parameter, so they can run with a function other than
 * HardwareInitDataItemSetter.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
	[Property("VBatRegulator", typeof (Int32), FromConfiguration = true, DefaultValue = 1000, MinValue = 1000, MaxValue = 1500, IsVisibleOn = "GlobalPropertiesProgram", Description  = "Integer value (mV)")]
	[Property("VBatLimiter", typeof (Int32), FromConfiguration = true, DefaultValue = 1012,   MinValue = 950,   MaxValue = 1500,   IsVisibleOn = "GlobalPropertiesProgram", Description  = "Integer value (mV)")]

	public class VBatRegulator : BlackboardComponent
	{
		private const string DspRegulatorName                       = "DSP_REGULATOR_LIMITER_REGULATOR_CONFIG";
		private const string DspLimiterName                         = "DSP_REGULATOR_LIMITER_LIMITER_CONFIG";
		private const string ConfigurationDataItemName              = "ConfigurationData";

		[Trigger("VBatRegulator")]
		public void TriggerCommandRegulator(int vBatRegulatorRegulator)
		{			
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
			// Maps 1000–1500 mV linearly onto steps of 255 per volt: 1200 mV gives 200*255/1000 =
			// 51, and 1500 mV gives 127.5, which Math.Round's round-to-even rule makes 128.
			var dspRegulator = Convert.ToInt16(Math.Round((vBatRegulatorRegulator - 1000d)*255d/1000d));
			return mySetter(dspRegulator, DspRegulatorName);
		}

		[Hidden]
		public int? TriggerCommandLimiterCalc(int vBatRegulatorLimiter, Func<int, string, int?> mySetter)
		{
			// With the default 1012 mV, 112*232/1000 = 25.984 rounds to a threshold of 26, and
			// 2048/26 = 78.77 rounds to a divider of 79. At the 950 mV minimum the threshold is
			// 12, so it stays positive over the declared range; a threshold of 0 would make 2048/0
			// infinite and Convert.ToInt16 throw OverflowException.
			var dspLimiterDiv = Math.Round((vBatRegulatorLimiter - 900d)*232d/1000d);
			var dspLimiterDivint = Convert.ToInt16(Math.Round(2048d/dspLimiterDiv));
			var dspLimiterThrInt = Convert.ToInt16(dspLimiterDiv);
			// High byte holds the divider and low byte the threshold: (79<<8)+26 = 20250. Values
			// above 127 in the high byte are kept as the same 16-bit pattern.
			var dspLimiter = unchecked((short)((dspLimiterDivint << 8) + dspLimiterThrInt));
			return mySetter(dspLimiter, DspLimiterName);
		}

		private int? HardwareInitDataItemSetter(int value, string key)
		{
			// The null-conditional chain gives null, and the method returns null without writing,
			// when there is no blackboard, storage layout, layout items or ConfigurationData item;
			// a missing register key throws instead.
			var li = Blackboard?.StorageLayout?.LayoutItems?.Values.OfType<HardwareInitDataItem>().FirstOrDefault(item => item.DisplayName == ConfigurationDataItemName);
            if (li == null) return null;
            if (!li.HardwareConfiguration.ContainsKey(key)) throw new BlackboardException("Property " + key + " wasn't found in LayoutItem ConfigurationData (HardwareConfiguration-section)");
            // Convert.ToInt16 throws OverflowException outside the short range; both Calc results
            // already fit, and the limiter's unchecked cast keeps its bit pattern.
            li.HardwareConfiguration[key] = Convert.ToInt16(value);
            // Persists the changed configurable properties under the id returned by
            // HearingInstrument.GetId().
            li.SaveConfigurableProperties<HardwareInitDataItem>(Blackboard.Program.HearingInstrument.GetId());
            return value;
		}

	}
}
