/*
 * Declares a disposable controller exposing GAP characteristics: device name, appearance code,
 * preferred connection parameters and whether central address resolution is supported.
 */
using System;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.GAP {

    public enum CentralAddressResolution {
        None        = 0,
        NotSupported= 0x00,
        Supported   = 0x01,
    }

    public interface IGapController : IController, IDisposable {
        string GetDeviceName();
        ushort GetAppearance();
        PreferredConnectionParameters GetPreferredConnectionParameters();
        CentralAddressResolution GetCentralAddressResolution();
    }
}
