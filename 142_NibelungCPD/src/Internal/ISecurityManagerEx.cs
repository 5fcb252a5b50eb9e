/*
 * Stand-alone interface that derives from nothing else. It offers a typed lookup and
 * RefreshEncryption, both hidden from editor completion.
 */
using JetBrains.Annotations;
using System.ComponentModel;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface ISecurityManagerEx
    {
        #region PUBLIC INTERFACE

        [EditorBrowsable(EditorBrowsableState.Never)]
        T GetByType<T>()
            where T : class;

        [EditorBrowsable(EditorBrowsableState.Never)]
        void RefreshEncryption();

        #endregion
    }
}
