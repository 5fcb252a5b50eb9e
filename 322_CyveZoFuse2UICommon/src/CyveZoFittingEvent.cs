using Prism.Events;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// The event of the fitting flow that carries a payload of type T.
    /// </summary>
    public class CyveZoFittingEvent<T> : PubSubEvent<T>
    {
    }
}
