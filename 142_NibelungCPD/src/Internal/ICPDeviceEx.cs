/*
 * Extends ICPDevice with members that EditorBrowsable(Never) hides from editor completion: a typed
 * lookup and conversion of an IConnection into an IBleDevice. It also adds two visible members:
 * per-opcode HCI command timeouts and a firmware version requirement that carries a text for when
 * it is missing.
 */
using JetBrains.Annotations;
using Nibelung.CPD.Device;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using System;
using System.ComponentModel;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface ICPDeviceEx : ICPDevice
    {
        #region PUBLIC INTERFACE

        [EditorBrowsable(EditorBrowsableState.Never)]
        T GetByType<T>()
            where T : class;

        [EditorBrowsable(EditorBrowsableState.Never)]
        IBleDevice NibelungConnectionToBleDevice(IConnection connection);

        /// <summary>
        /// Both timeouts are nullable, so the command-status wait and the command-completed wait
        /// can each be passed without a value.
        /// </summary>
        void SetHciCommandTimeoutEx(
            CommandOpcode commandOpcode,
            TimeSpan? commandStatusTimeout,
            TimeSpan? commandCompletedTimeout);

        void NeedFirmwareVersion(Version neededVersion, string missingText);

        #endregion
    }
}
