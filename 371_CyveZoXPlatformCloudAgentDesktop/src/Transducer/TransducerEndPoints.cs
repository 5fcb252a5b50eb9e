/*
 * Relative paths; Transducer serves both single lookup GET and save POST.
 */
namespace CyveZo.XPlatform.CloudAgentDesktop.Transducer
{
    class TransducerEndPoints
    {
        internal const string TransducerByHI = "tdc/api/hi/transducer";
        internal const string Transducer = "tdc/api/transducer";
    }
}
