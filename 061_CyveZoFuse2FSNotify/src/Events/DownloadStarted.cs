/*
 * Prism pub-sub event whose subscribers receive one boolean payload.
 */
namespace CyveZo.Fuse2.FSNotify.Events;
public class DownloadStarted : Prism.Events.PubSubEvent<bool>
{
}
