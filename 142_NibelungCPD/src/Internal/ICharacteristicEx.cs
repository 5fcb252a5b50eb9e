/*
 * Extends ICharacteristic with a connection flag, two attribute handles (Handle and ValueHandle)
 * and a typed lookup restricted to reference types. All of these except IsConnected are hidden
 * from editor completion by EditorBrowsable(Never).
 */
using JetBrains.Annotations;
using Nibelung.CPD.GATT;
using CyveZo.Nibelung.Core.Domain;
using System.ComponentModel;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface ICharacteristicEx : ICharacteristic
    {
        #region PUBLIC INTERFACE

        [EditorBrowsable(EditorBrowsableState.Never)]
        T GetByType<T>()
            where T : class;

        bool IsConnected { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        AttributeHandle Handle { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        AttributeHandle ValueHandle { get; }

        #endregion
    }
}
