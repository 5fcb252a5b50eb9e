/*
 * Sets LEDs over USB. Each call fetches the device from a delegate, opens it, sends the pattern
 * through a short-lived AirLink, and closes it again only if it was closed before.
 */
using System;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.NoahLink;

namespace Nibelung.CPD
{
    internal class LedControlConditional : ILedControl
    {
        private readonly Func<IDevice> _getUsbDevice;

        public LedControlConditional(Func<IDevice> getUsbDevice)
        {
            _getUsbDevice = getUsbDevice;
        }

        public void SetLeds(LedPattern left, LedPattern right)
        {
            // The plain overload forwards to the nullable one, so both share the open and close
            // handling.
            SetLeds(left, (LedPattern?) right);
        }

        public void SetLeds(LedPattern? left, LedPattern? right)
        {
            var device = _getUsbDevice();
            var wasInitialized = device.IsInitialized;
            device.Initialize();
            try
            {
                // ReSharper disable once PossibleNullReferenceException // never NULL... above code throws exception in such a case
                new LedControlDirect(new AirLink(new AirLinkProtocol(device))).SetLeds(left, right);
            }
            finally
            {
                if (!wasInitialized)
                {
                    device.Close();
                }
            }
        }

        public void SetLeds(LedPattern both)
        {
            SetLeds(both, both);
        }

        public void SetLedsOff()
        {
            // Uses the default value of LedPattern for both sides.
            SetLeds(default(LedPattern), default(LedPattern));
        }
    }
}
