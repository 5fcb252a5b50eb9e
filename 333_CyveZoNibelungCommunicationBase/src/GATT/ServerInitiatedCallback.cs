/*
 * Handler type passed to EnableNotification and EnableIndication to receive pushed values.
 */
using CyveZo.Nibelung.Communication.Base.ATT;

namespace CyveZo.Nibelung.Communication.Base.GATT {
    public delegate void ServerInitiatedCallback(ServerValueEventArgs changeArgs);
}
