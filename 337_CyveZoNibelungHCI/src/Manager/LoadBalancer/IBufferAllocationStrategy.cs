using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Nibelung.HCI.Manager.LoadBalancer
{
    /// <summary>
    /// Shares a total number of buffers out between high and low priority connection handles.
    /// </summary>
    public interface IBufferAllocationStrategy
    {
        /// <summary>
        /// Reallocates the number of buffers for the supplied connection handles
        /// </summary>
        /// <param name="numberOfBuffers"></param>
        /// <param name="highPriority"></param>
        /// <param name="lowPriority"></param>
        void ReallocateBuffers(int numberOfBuffers, int[] highPriority, int[] lowPriority);
    }
}
