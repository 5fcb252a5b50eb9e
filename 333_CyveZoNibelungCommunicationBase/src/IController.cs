using System;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// A controller of one protocol layer on one connection (HCI, ATT, GATT, GAP, L2CAP, SMP).
    /// </summary>
    public interface IController : IDisposable
    {
    }
}
