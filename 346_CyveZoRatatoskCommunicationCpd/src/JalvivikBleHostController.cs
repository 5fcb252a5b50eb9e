/*
 * A BLE host controller that passes all of its layers to BleHostController. It also keeps its own
 * references to the Jalvivik HCI layer and the GAP layer, so it can return them under their
 * specific interface types. Both accessors run the same availability check before returning the
 * stored reference.
 */
using System;
using CyveZo.Nibelung;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.AFH;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.GAP;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Nibelung.SMP;
using CyveZo.Ratatosk.Communication.Cpd.Stack;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    /// <summary>
    /// Host controller that also exposes the Jalvivik-specific HCI layer and the GAP layer, which the
    /// base class takes but does not surface through this interface.
    /// </summary>
    internal class JalvivikBleHostController : BleHostController, IJalvivikBleHostController, IBleHostController, IDisposable
    {
        /// <summary>
        /// Keeps the reference with its Jalvivik type so Hci can return it without a cast. The same
        /// object also goes to the base constructor.
        /// </summary>
        private readonly IJalvivikHciLayer _hciLayer;
        private readonly IGapLayer _gapLayer;
        public IJalvivikHciLayer Hci
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // VerifyHciAvailable runs on every read, not once. If it throws, the field is
                // never returned.
                VerifyHciAvailable();
                return _hciLayer;
            }
        }
        public IGapLayer Gap
        {
            // Gap is guarded by the HCI availability check, not by a check on the GAP layer.
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                VerifyHciAvailable();
                return _gapLayer;
            }
        }
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The base constructor runs first with all arguments. The two fields are only assigned
        /// after the lifetime call has been logged.
        /// </summary>
        public JalvivikBleHostController(IJalvivikHciLayer hciLayer, IHciEvents hciEvents, IAttLayer attLayer, IGapLayer gapLayer, IAirLink airLink, IAdaptiveFrequencyHoppingManager afhManager, ISecurityManager securityManager, NibelungOptions options)
            : base(hciLayer, hciEvents, attLayer, gapLayer, airLink, afhManager, securityManager, options)
        {
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "JalvivikBleHostController()");
            _hciLayer = hciLayer;
            _gapLayer = gapLayer;
        }
    }
}
