/*
 * Buffer allocation strategy that gives every high-priority connection one fixed count and every
 * low-priority connection another, both chosen at construction and checked against a ceiling of
 * 10.
 */
using NLog;
using System;

namespace CyveZo.Nibelung.HCI.Manager.LoadBalancer.Allocators
{
    internal class ConfigurableAllocator : IBufferAllocationStrategy
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly int _highPriorityBuffers;
        private readonly int _lowPriorityBuffers;

        /// <summary>
        /// Each count must lie between 0 and 10 and their sum must not exceed 10, so 7 and 4 is
        /// rejected while 6 and 4 is accepted. The sum is checked per connection only; the load
        /// balancer separately rejects a combined total above 10 across all connections, so two
        /// high-priority connections at 6 each fail there.
        /// </summary>
        public ConfigurableAllocator(int highPriorityBuffers, int lowPriorityBuffers)
        {
            if (highPriorityBuffers < 0 || highPriorityBuffers > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(highPriorityBuffers));
            }

            if (lowPriorityBuffers < 0 || lowPriorityBuffers > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(highPriorityBuffers));
            }

            if (highPriorityBuffers + lowPriorityBuffers > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(highPriorityBuffers));
            }

            Logger.Debug("Load Balancer (ConfigurableAllocator): Instantiating {0} with {1} buffers for high-priority and {2} for low-priority- connections",
                GetType().Name, highPriorityBuffers, lowPriorityBuffers);

            _highPriorityBuffers = highPriorityBuffers;
            _lowPriorityBuffers = lowPriorityBuffers;
        }

        /// <summary>
        /// Validates numberOfBuffers but otherwise ignores it, and writes the two stored counts
        /// into every slot of the matching array.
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
                highPriority[i] = _highPriorityBuffers;
            }
            for (var i = 0; i < lowPriority.Length; i++)
            {
                lowPriority[i] = _lowPriorityBuffers;
            }
        }
    }
}
