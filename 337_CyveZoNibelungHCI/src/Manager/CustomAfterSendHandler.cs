/*
 * Callback run after a send attempt, given whether the command was sent.
 */
namespace CyveZo.Nibelung.HCI.Manager
{
    public delegate void CustomAfterSendHandler(bool commandWasSend);
}
