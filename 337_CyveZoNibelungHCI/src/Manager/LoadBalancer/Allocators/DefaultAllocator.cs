/*
 * Fallback buffer allocation strategy with fixed limits of 3 buffers per high-priority connection
 * and 1 per low-priority connection, logged when it is created.
 */
using NLog;
using System;

namespace CyveZo.Nibelung.HCI.Manager.LoadBalancer.Allocators
{
    internal class DefaultAllocator : IBufferAllocationStrategy
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const int HighPriorityBuffers = 3;
        private const int LowPriorityBuffers = 1;

        public DefaultAllocator()
        {
            Logger.Debug("Load Balancer (DefaultAllocator): Instantiating {0} with {1} buffers for high-priority and {2} for low-priority- connections",
                GetType().Name, HighPriorityBuffers, LowPriorityBuffers);
        }

        /// <summary>
        /// Writes the constants into the caller's arrays in place; numberOfBuffers is validated but
        /// does not affect the result. Two high and two low connections total 8, within the load
        /// balancer's limit of 10.
        /// </summary>
        public void ReallocateBuffers(int numberOfBuffers, int[] highPriority, int[] lowPriority)
        {
            if (numberOfBuffers < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfBuffers));
            }

            if (highPriority == null)
            {
                throw new ArgumentNullException(nameof(highPriority));
            }

            if (lowPriority == null)
            {
                throw new ArgumentNullException(nameof(lowPriority));
            }

            for (var i = 0; i < highPriority.Length; i++)
            {
                highPriority[i] = HighPriorityBuffers;
            }
            for (var i = 0; i < lowPriority.Length; i++)
            {
                lowPriority[i] = LowPriorityBuffers;
            }
        }
    }
}
