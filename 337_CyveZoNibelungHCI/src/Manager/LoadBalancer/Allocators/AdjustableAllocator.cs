/*
 * Sets per-connection buffer limits from the total number of connections, giving a lone connection
 * or a pair larger limits than the usual three-and-one split.
 */
using System;

namespace CyveZo.Nibelung.HCI.Manager.LoadBalancer.Allocators
{
    internal class AdjustableAllocator : IBufferAllocationStrategy
    {
        /// <summary>
        /// Fills both arrays in place; numberOfBuffers is only range-checked and does not size the
        /// result.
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

            var totalConnections = highPriority.Length + lowPriority.Length;

            // With 2 connections, high-priority ones get 4 each, low-priority ones 1
            if (totalConnections == 2)
            {
                for (var i = 0; i < highPriority.Length; i++)
                {
                    highPriority[i] = 4;
                }

                for (var i = 0; i < lowPriority.Length; i++)
                {
                    lowPriority[i] = 1;
                }

                return;
            }

            // And with just a single one, it gets 5
            if (totalConnections == 1)
            {
                (highPriority.Length > 0 ? highPriority : lowPriority)[0] = 5;
                return;
            }

            // Otherwise, we just use the old allocation
            for (var i = 0; i < highPriority.Length; i++)
            {
                // Zero connections also reach this point, where both loops do nothing; three
                // connections, for example two high and one low, get 3, 3 and 1.
                highPriority[i] = 3;
            }
            for (var i = 0; i < lowPriority.Length; i++)
            {
                lowPriority[i] = 1;
            }
        }
    }
}
