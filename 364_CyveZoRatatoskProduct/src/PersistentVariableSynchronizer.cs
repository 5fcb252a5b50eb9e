//  <summary>
//      Synchronizer for the <see cref="PersistentVariable"/>.
//  </summary>
namespace CyveZo.Ratatosk.Product
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using CyveZo.Ratatosk.Product.Properties;

    /// <summary>
    /// Persistent variables are global variables that exist across presets, but can potentially be different
    /// in different presets.
    /// </summary>
    [HasManualStateMaintenance]
    public class PersistentVariableSynchronizer : BlackboardSynchronizer<PersistentVariable, Stream>
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public PersistentVariableSynchronizer()
        {
            // Null updates are ignored in Update rather than stored, and the synchronizer only
            // takes part when a preset is formatted or parsed.
            AllowsNull = false;
            OnlyForPreset = true;
        }

        /// <summary>
        /// Creates assembled items for writing to a preset.
        /// </summary>
        /// <returns>A stream with the assembled items.</returns>
        [Hidden]
        public override Stream CreateAssembledItems()
        {
            var stream = new MemoryStream();

            // Items are sorted by name so the byte order is the same on every write; the reader
            // decodes properties in name order and relies on this.
            var orderedItems = this.AllItems.OrderBy(p => p.Name).ToList();

            // Built-in variables are written before user-defined ones, and each group stays in
            // name order. The reader must follow the same two-pass layout.
            foreach (var persistentVariable in orderedItems.Where(v => !v.IsUserDefined))
            {
                persistentVariable.Write(stream);
            }

            foreach (var persistentVariable in orderedItems.Where(v => v.IsUserDefined))
            {
                persistentVariable.Write(stream);
            }

            // Rewinds the stream so the caller can read it from the first byte without seeking.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Update method.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="notForPreset">Flag to indicate NotForPreset.</param>
        [Hidden]
        public override void Update(object value, bool notForPreset)
        {
            // A null value is silently skipped, so it can neither clear nor replace an entry.
            if (value == null)
            {
                return;
            }

            var persistentVariable = value as PersistentVariable;
            if (persistentVariable == null)
            {
                throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.UpdateOfWrongType, typeof(PersistentVariable).Name));
            }

            // Entries are keyed by name, so a second update with the same name replaces the first
            // instead of adding a duplicate.
            if (this.allItems.ContainsKey(persistentVariable.Name))
            {
                this.allItems[persistentVariable.Name] = persistentVariable;
            }
            else
            {
                this.allItems.Add(persistentVariable.Name, persistentVariable);
            }

            // The item is also recorded as updated, so an incremental format will include it.
            if (this.updatedItems.ContainsKey(persistentVariable.Name))
            {
                this.updatedItems[persistentVariable.Name] = persistentVariable;
            }
            else
            {
                this.updatedItems.Add(persistentVariable.Name, persistentVariable);
            }
        }

        /// <summary>
        /// Formats the persistent variables as an nvram block.
        /// </summary>
        /// <param name="synchronizationType">The type of synchronization includes All or Incremental.</param>
        /// <returns>Memory blocks.</returns>
        [Hidden]
        public override IEnumerable<MemoryBlock> FormatAsMemoryBlocks(SynchronizationType synchronizationType)
        {
            using (var stream = new MemoryStream())
            {
                // An incremental sync writes only the updated items; any other sync type writes
                // every item. Both use the same name order and grouping as CreateAssembledItems.
                var orderedItems = (synchronizationType == SynchronizationType.Incremental ? this.UpdatedItems : this.AllItems).OrderBy(p => p.Name).ToList();

                foreach (var persistentVariable in orderedItems.Where(v => !v.IsUserDefined))
                {
                    persistentVariable.Write(stream);
                }

                foreach (var persistentVariable in orderedItems.Where(v => v.IsUserDefined))
                {
                    persistentVariable.Write(stream);
                }

                // All variables go into a single block at offset 0 of memory space "Nvram" 1,
                // which is the only space UnpackFromMemoryBlock accepts.
                var block = new MemoryBlock8(new MemorySpace("Nvram", 1), 0, stream.ToArray());

                return new MemoryBlock[] { block };
            }
        }

        /// <summary>
        /// Decodes a preset for persistent variables.
        /// </summary>
        /// <param name="block">MemoryBlock with the assembled items.</param>
        [Hidden]
        public override void UnpackFromMemoryBlock(MemoryBlock block)
        {
            if (block == null)
            {
                throw new System.ArgumentNullException("block");
            }

            // A block from any other memory space is rejected, because its bytes would not follow
            // this layout.
            if (block.MemorySpace != new MemorySpace("Nvram", 1))
            {
                throw new System.ArgumentException();
            }

            using (var assembledItems = new MemoryStream())
            {
                foreach (byte b in block.Data)
                {
                    assembledItems.WriteByte(b);
                }

                // Rewinds the stream so that decoding starts at the first copied byte.
                assembledItems.Position = 0;

                this.DisassembleAndDecode(assembledItems);
            }
        }

        /// <summary>
        /// Splits the assembled items and initializes the properties.
        /// </summary>
        /// <param name="assembledItems">All the items for the preset.</param>
        /// <param name="properties">Collection of properties to be decoded.</param>
        private void DisassembleAndDecode(Stream assembledItems, IEnumerable<BlackboardProperty> properties)
        {
            // Properties are decoded in name order so the reads follow the order the items were
            // written in. All decoders share one stream, so each Decode call consumes the bytes of
            // the next item.
            var blackboardProperties = properties.OrderBy(p => p.Name).ToList();
            foreach (var blackboardProperty in blackboardProperties)
            {
                // This throws if a property has no registered decoder. Only decoders whose
                // assembled type matches this synchronizer are used.
                var dds = this.Blackboard.GetDecoders().ToDictionary()[blackboardProperty.Name].Where(
                    dd => dd.AssembledType == this.AssembledType).ToArray();
                foreach (var dataDecoder in dds)
                {
                    var value = dataDecoder.Decode(assembledItems);

                    if (value != null)
                    {
                        blackboardProperty.SetValue(value);
                    }
                    else
                    {
                        // A null result from a decoder resets the property to its default value,
                        // so it does not keep a stale value.
                        blackboardProperty.SetValue(blackboardProperty.DefaultValue);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the assembled items and initializes the properties.
        /// </summary>
        /// <param name="assembledItems">All the items for the preset.</param>
        [Hidden]
        public override void DisassembleAndDecode(Stream assembledItems)
        {
            // First set non UI properties
            this.DisassembleAndDecode(assembledItems, this.DecodedProperties.Where(p => !(p is UIInformationProperty)));
            // Next set UI properties to notify about changes to the UI.
            this.DisassembleAndDecode(assembledItems, this.DecodedProperties.Where(p => p is UIInformationProperty));
        }
    }
}
