/*
 * Tells apart the two server-started value pushes: notifications and indications.
 */
namespace CyveZo.Nibelung.Communication.Base.ATT.Response {
    public enum ServerInitialedCommand
    {
        Notification = 0,
        Indication   = 1,
    }
}
