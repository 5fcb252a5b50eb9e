using System;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    /// <summary>
    /// Reads the low battery flag sampled by the operating system.
    /// </summary>
    public class LowBatHandler : BlackboardComponent
    {
        private const string LowBatFlagName = "osBattLowBatFlagSample";

        public bool IsBatteryOk(Channel channel)
        {
            return IsBatteryOkWithAnswer(channel).First;
        }

        /// <summary>
        /// Returns true with the sample when the flag is zero. A failed read returns false with
        /// int.MinValue.
        /// </summary>
        public Pair<bool, int> IsBatteryOkWithAnswer(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");

            var flag = Blackboard.Firmware.Variables[LowBatFlagName];
            try
            {
                flag.Read(channel);
                var sample = (short)flag.Value;
                return new Pair<bool, int>(sample == 0, sample);
            }
            catch
            {
                return new Pair<bool, int>(false, int.MinValue);
            }
        }
    }
}
