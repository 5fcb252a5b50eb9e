/*
 * Byte choice of whether connection initiation uses the white list.
 */
namespace CyveZo.Nibelung.HCI.Domain
{
    public enum ConnectFilterPolicy : byte
    {
        DoNotUseWhiteList = 0,
        UseWhiteList,
    }
}
