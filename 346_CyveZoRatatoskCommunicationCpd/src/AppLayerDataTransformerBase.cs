/*
 * Keeps a set of attribute handles that decides which attributes a concrete transformer works on,
 * and leaves the actual outgoing and incoming byte transformations to subclasses. Handles are
 * added, removed or cleared one by one. CopyHandles pours this instance's handles into another
 * transformer's set.
 */
using System;
using System.Collections.Generic;
using NLog;
using Nibelung.Domain;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.Nibelung.Core.Domain;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    /// <summary>
    /// An app layer data transformer base class.
    /// </summary>
    internal abstract class AppLayerDataTransformerBase : IAppLayerDataTransformer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly HashSet<AttributeHandle> _handles;

        protected AppLayerDataTransformerBase()
        {
            _handles = new HashSet<AttributeHandle>();
        }

        /// <summary>
        /// Merges into the target's set rather than replacing it, so handles the target already has
        /// stay registered; a handle present in both is kept once by the HashSet.
        /// </summary>
        public void CopyHandles(AppLayerDataTransformerBase target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            foreach (var handle in _handles)
            {
                Logger.Debug("Copying registered encryption/decryption handle {0}", handle);
                target._handles.Add(handle);
            }
        }

        public void AddHandle(AttributeHandle handle) => _handles.Add(handle);

        public void RemoveHandle(AttributeHandle handle) => _handles.Remove(handle);

        public void ClearHandles()
        {
            _handles.Clear();
        }

        public abstract byte[] TransformOutgoingData(AttributeHandle handle, byte[] data);

        public abstract byte[] TransformIncomingData(AttributeHandle handle, byte[] data);

        public abstract byte[] TransformOutgoingData(byte[] data);

        public abstract byte[] TransformIncomingData(byte[] data);

        /// <summary>
        /// The default check ignores the direction flag and only tests set membership; subclasses
        /// can override it to treat incoming and outgoing data differently.
        /// </summary>
        protected virtual bool TransformThisHandle(AttributeHandle handle, bool incomingData) => _handles.Contains(handle);
    }
}
