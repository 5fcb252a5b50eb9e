/*
 * Lists AutoREM initialization states, from New through Ready, Failed or Cancelled.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public enum AutoREMInitializationStates
    {
        New,
        Initializing,
        Preparing,
        Failed,
        Cancelled,
        Ready
    }
}
