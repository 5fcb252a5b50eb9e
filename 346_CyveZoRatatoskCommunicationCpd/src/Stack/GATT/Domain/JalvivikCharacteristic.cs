/*
 * A GATT characteristic whose only addition is a cached display name for its UUID.
 */
using System.Collections.Generic;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT.Domain;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack.GATT.Domain
{
    internal class JalvivikCharacteristic : Characteristic
    {
        private string _mappedName;

        protected internal JalvivikCharacteristic(IGattProtocol protocol, IAttController attController, CharProperties properties, AttributeHandle handle, AttributeHandle valueHandle, global::Nibelung.Domain.Uuid uuid) : base(protocol, attController, properties, handle, valueHandle, uuid)
        {
        }

        public override string TryGetKnownName()
        {
            // The first call looks the UUID up in RecognizedUuids and falls back to the UUID text;
            // the result is stored in _mappedName, so later calls skip the lookup.
            return _mappedName ?? (_mappedName = RecognizedUuids.GetNameFromUuid(Uuid) ?? Uuid.ToString());
        }
    }
}
