/*
 * Lists four call states; Terminated comes first, so it is the enum's default value.
 */
namespace CyveZo.Fuse3.TeleAudiology.Common;

public enum TeleAudiologyState
{
    Terminated,

    InitializingBrowser,

    PublisherConnected,

    SubcriberConnected,
}
