/*
 * Signal strength for an I2C link, reduced to a connected flag: Strong when connected and Weak
 * otherwise. It always reports fitting mode and never times out.
 */
namespace CyveZo.Ratatosk.Communication
{
    using System;

    public class I2CSignalStrengthValue : SignalStrengthValue
    {
        readonly bool isConnected;

        public I2CSignalStrengthValue(Boolean connected)
        {
            this.isConnected = connected;
        }

        protected override NormalizedSignalStrength GetNormalizedSignalStrength()
        {
            return this.isConnected ? NormalizedSignalStrength.Strong : NormalizedSignalStrength.Weak;
        }

        public override bool IsInFittingMode => true;

        public override bool HasTimedOut => false;
    }
}
