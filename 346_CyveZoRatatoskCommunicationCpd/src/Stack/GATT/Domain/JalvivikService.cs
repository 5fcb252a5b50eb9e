/*
 * A GATT service that only adds a lazily computed display name for its UUID.
 */
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT.Domain;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack.GATT.Domain
{
    internal class JalvivikService: Service
    {
        private string _mappedName;

        protected internal JalvivikService(IGattProtocol protocol,  AttributeHandle serviceHandle, AttributeHandle serviceEndHandle, ServiceType serviceType, global::Nibelung.Domain.Uuid uuid) : base(protocol, serviceHandle, serviceEndHandle, serviceType, uuid)
        {
        }

        public override string TryGetKnownName()
        {
            // The name comes from RecognizedUuids when known, otherwise from the UUID text, and is
            // kept in _mappedName after the first call.
            return _mappedName ?? (_mappedName = RecognizedUuids.GetNameFromUuid(Uuid) ?? Uuid.ToString());
        }
    }
}
