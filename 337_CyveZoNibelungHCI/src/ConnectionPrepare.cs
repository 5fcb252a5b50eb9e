/*
 * Callback type that receives an IConnection, which LeCreateConnection accepts for preparing the
 * connection.
 */
using CyveZo.Nibelung.Communication.Base;

namespace CyveZo.Nibelung.HCI
{
    public delegate void ConnectionPrepare(IConnection connection);
}
