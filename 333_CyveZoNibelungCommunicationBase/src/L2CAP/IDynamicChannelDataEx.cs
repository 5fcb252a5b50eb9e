/*
 * Editor-hidden hook that looks up a reference-type object by its type.
 */
using System.ComponentModel;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IDynamicChannelDataEx
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        T GetByType<T>() where T : class;
    }
}
