/*
 * A GATT descriptor that only adds a display name, derived from its UUID and cached after first
 * use.
 */
using System.Collections.Generic;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT.Domain;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack.GATT.Domain
{
    internal class JalvivikDescriptor : Descriptor
    {
        private string _mappedName;

        protected internal JalvivikDescriptor(IGattProtocol protocol, IAttController attController, AttributeHandle handle, global::Nibelung.Domain.Uuid uuid) : base(protocol, attController, handle, uuid)
        {
        }

        public override string TryGetKnownName()
        {
            // The recognized name is used first, else the UUID text; it is computed once and then
            // reused.
            return _mappedName ?? (_mappedName = RecognizedUuids.GetNameFromUuid(Uuid) ?? Uuid.ToString());
        }
    }
}
