/*
 * Disposable queue of received LOLA notifications, with timed retrieval of any notification, start
 * packets or continuation packets, and a getter for any error already received.
 */
namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System;

    internal interface INotificationQueue : IDisposable
    {
        void Add(Notification notification);

        void Clear();

        Notification GetNotification(TimeSpan timeout);

        Notification GetAnyErrorReceived();

        Notification GetStartPacket(TimeSpan timeout, bool handleAllErrors);

        Notification GetContinuationPacket(TimeSpan timeout);
    }
}
