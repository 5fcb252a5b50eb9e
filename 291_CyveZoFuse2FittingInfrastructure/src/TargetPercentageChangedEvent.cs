/*
 * Prism event whose payload is a single TargetPercentage value.
 */
using Prism.Events;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.FittingInfrastructure
{
    public class TargetPercentageChangedEvent : PubSubEvent<TargetPercentage>
    {
    }
}
