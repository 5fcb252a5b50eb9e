/*
 * Handler type for IL2CapChannel.OnDataReceivedCallback, given the sender and the received data.
 */
namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public delegate void L2CapDataReceivedCallback( object sender, L2CapDataReceivedArgs args );

}
