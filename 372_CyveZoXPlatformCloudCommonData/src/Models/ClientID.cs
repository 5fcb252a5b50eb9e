/*
 * Client identifiers, with Undefined as zero and the named clients numbered 1 through 9 in
 * declared order.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public enum ClientID
    {
        Undefined = 0,
        FDTS,
        Airlink2s,
        Airlink2c,
        Mobile,
        NotificationJob,
        SNR,
        ProductCatalog,
        FirmwareUpload,
        HsmClient

    }
}
