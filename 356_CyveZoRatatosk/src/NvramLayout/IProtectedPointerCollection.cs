using System.Collections.Generic;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// A table of protected pointers, one entry for each layout item it points at.
    /// </summary>
    public interface IProtectedPointerCollection
    {
        void Add(LayoutItem layoutItem, Dictionary<string, string> customData = null);

        bool Update(LayoutItem layoutItem, Dictionary<string, string> customData);

        bool Remove(LayoutItem layoutItem);
    }
}
