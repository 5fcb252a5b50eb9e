/*
 * Shared by services, characteristics and descriptors: a UUID, an attribute handle, disposal.
 */
using System;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.GATT {
    public interface IGattEntityBase : IDisposable {
        Uuid Uuid { get; }
        AttributeHandle Handle { get; }
    }
}
