/*
 * Extends ICoChannel with a single generic GetByType lookup, constrained to reference types and
 * hidden from editor completion.
 */
using System.ComponentModel;
using JetBrains.Annotations;
using Nibelung.CPD.Device.COC;
using CyveZo.Nibelung.Core.Domain;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface ICoChannelEx : ICoChannel
    {
        #region PUBLIC INTERFACE

        [EditorBrowsable(EditorBrowsableState.Never)]
        T GetByType<T>()
            where T : class;

        #endregion
    }
}
