using CyveZo.Ratatosk.Communication.Ble.TALDERIO;
using CyveZo.Ratatosk.Communication.Core.Resources;
using CyveZo.Ratatosk.Communication.Events;
using CyveZo.Ratatosk.Communication.GenericDevice;
using CyveZo.Ratatosk.Core.Resources;
using CyveZo.Ratatosk.Framework.Logging;
using CyveZo.Ratatosk.HardwareExtensions.Rhi.Logic;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku2;
using CyveZo.Ratatosk.Product.Gns.Manager;
using CyveZo.Ratatosk.Product.Resources.Manager;
using CyveZo.Ratatosk.Product.Specialized.Firmware;
using CyveZoOpenSource.Communication.Events;
using System;
using CyveZo.OperatingSystem.Dooku3.Controls.AudioFitting;

namespace CyveZo.OperatingSystem.Dooku3.Controls.BleFitting
{
    namespace Notification
    {
        /// <summary>
        /// Main identifiers for notifications.
        /// </summary>
        public enum MainId : byte
        {
            ProximityPairing = 0x12,
            Event = 0x13
        }
    }
}
