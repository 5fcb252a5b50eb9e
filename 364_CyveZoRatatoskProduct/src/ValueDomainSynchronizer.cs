/*
 * Forwards value-domain changes to the blackboard. Only Update does work; the other overrides do
 * nothing or return null. The constructor allows null values and allows use outside presets.
 */
using System.Collections.Generic;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// A synchronizer for value domains anchored to blackboard properties.
    /// </summary>
    public class ValueDomainSynchronizer : BlackboardSynchronizer<IEnumerable<string>, IEnumerable<string>>
    {
        public ValueDomainSynchronizer()
        {
            AllowsNull = true;
            OnlyForPreset = false;
        }

        public override IEnumerable<string> CreateAssembledItems()
        {
            return null;
        }

        public override void DisassembleAndDecode(IEnumerable<string> assembledItems)
        {
        }

        public override void Synchronize(Channel channel, SynchronizationType synchronizationType)
        {
        }

        /// <summary>
        /// Null is ignored. Any other value must be a Pair of property name and new domain, and a
        /// value of another type throws InvalidCastException.
        /// </summary>
        public override void Update(object value, bool notForPreset)
        {
            if (value == null)
                return;

            var evt = (Pair<string, IEnumerable<string>>)value;
            Blackboard.ChangeValueDomain(evt.First, evt.Second);
        }

        // Not used for this class.
        public override IEnumerable<MemoryBlock> FormatAsMemoryBlocks(SynchronizationType synchronizationType)
        {
            return null;
        }

        // Not used for this class.
        public override void UnpackFromMemoryBlock(MemoryBlock block)
        {
        }
    }
}
