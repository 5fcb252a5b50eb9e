/*
 * Numbers the kinds of notification, with zero meaning undefined.
 */
namespace TargetAndResponseViewer
{
    public enum NotificationId
    {
        Undefined = 0,
        StartSendingCurves = 1,
        StopSendingCurves = 2,
        RequestToSendData = 3
    }
}
