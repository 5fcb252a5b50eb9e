/*
 * Prism event whose payload pairs an ear side with a double value.
 */
using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingInfrastructure
{
    public class HighlightFrequencyThicknessChanged : PubSubEvent<EventArgs<EarSide, double>>
    {

    }


}
