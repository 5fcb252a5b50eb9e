/*
 * Forwards LED requests to a supplied IAirLink; opening and closing the device stay with the
 * caller.
 */
using CyveZo.Nibelung.NoahLink;

namespace Nibelung.CPD
{
    internal class LedControlDirect : ILedControl
    {
        private readonly IAirLink _airLink;

        public LedControlDirect(IAirLink airLink)
        {
            _airLink = airLink;
        }

        public void SetLeds(LedPattern left, LedPattern right)
        {
            _airLink.SetLeds(left, right);
        }

        public void SetLeds(LedPattern? left, LedPattern? right)
        {
            _airLink.SetLeds(left, right);
        }

        public void SetLeds(LedPattern both)
        {
            SetLeds(both, both);
        }

        public void SetLedsOff()
        {
            // Off means LedPattern.None on both sides.
            SetLeds(LedPattern.None, LedPattern.None);
        }
    }
}
