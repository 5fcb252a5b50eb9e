/*
 * Declares, inside a nested Notification namespace, byte codes for two notification main ids, 0x12
 * and 0x13.
 */
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku2;
using System;

namespace CyveZo.OperatingSystem.Dooku3.Controls.BleFitting
{
    namespace Notification
    {
        public enum MainId : byte
        {
            ProximityPairing = 0x12,
            Event = 0x13
        }
    }
}
