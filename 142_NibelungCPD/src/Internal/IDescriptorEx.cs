/*
 * Extends IDescriptor with a connection flag, a hidden attribute handle and a typed lookup; unlike
 * ICharacteristicEx it has no separate value handle.
 */
using JetBrains.Annotations;
using Nibelung.CPD.GATT;
using CyveZo.Nibelung.Core.Domain;
using System.ComponentModel;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface IDescriptorEx : IDescriptor
    {
        #region PUBLIC INTERFACE

        [EditorBrowsable(EditorBrowsableState.Never)]
        T GetByType<T>()
            where T : class;

        bool IsConnected { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        AttributeHandle Handle { get; }

        #endregion
    }
}
