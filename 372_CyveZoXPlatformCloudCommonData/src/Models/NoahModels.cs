/*
 * Message type and message status enumerations. Each has Undefined at zero ahead of its named
 * members.
 */
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public enum MessageType
    {
        Undefined = 0,
        Recall
    }

    public enum MessageStatus
    {
        Undefined = 0,
        Notified,
        Received,
        Accepted,
        Rejected
    }
}
