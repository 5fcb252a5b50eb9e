/*
 * Callback shapes that deliver notification and indication event data to subscribers.
 */
namespace Nibelung.CPD.Device
{
    public delegate void NotificationCallback(NotificationEventArgs notificationEventArgs);
    public delegate void IndicationCallback(IndicationEventArgs indicationEventArgs);
}
