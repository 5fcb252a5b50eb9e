using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingInfrastructure
{
    /// <summary>
    /// <para>Event to notfiy gains are updated due to autorelate/in case of NAL,VC is updated due to target percent change.</para>
    /// <para>Updates should be reflected in the chart.</para>
    /// </summary>
    public class GainsUpdatedEvent : PubSubEvent<EventArgs<EarSide, uint>>
    {

    }

    /// <summary>
    /// To notify fitting notifications to be shown in UI.
    /// </summary>
    public class DisplayFittingNotificationEvent : PubSubEvent<string>
    {
        
    }
}
