/*
 * Prism pub-sub event whose payload pairs an ear side with a bool.
 */
using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    public class TSGNaturalSoundsEnabledEvent : PubSubEvent<EventArgs<EarSide, bool>>
    {
    }
}
