/*
 * Prism event whose payload holds an ear side, a string and two nullable shorts.
 */
using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingInfrastructure
{
    public class FrequencyLoweringChanged : PubSubEvent<GenericEventArgs<EarSide, string, short?, short?>>
    {
    }
}
