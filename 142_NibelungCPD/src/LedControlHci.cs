/*
 * Forwards LED requests to an HCI layer's SetLedPattern. The single-pattern and off overloads
 * reuse the two-sided one, with off being LedPattern.None on both sides.
 */
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.NoahLink;

namespace Nibelung.CPD
{
    internal class LedControlHci : ILedControl
    {
        private readonly IHciLayer _hciLayer;

        public LedControlHci(IHciLayer hciLayer)
        {
            _hciLayer = hciLayer;
        }

        public void SetLeds(LedPattern left, LedPattern right)
        {
            _hciLayer.SetLedPattern(left, right);
        }

        /// <summary>
        /// Nullable patterns reach the HCI layer unchanged.
        /// </summary>
        public void SetLeds(LedPattern? left, LedPattern? right)
        {
            _hciLayer.SetLedPattern(left, right);
        }

        public void SetLeds(LedPattern both)
        {
            SetLeds(both, both);
        }

        public void SetLedsOff()
        {
            SetLeds(LedPattern.None, LedPattern.None);
        }
    }
}
