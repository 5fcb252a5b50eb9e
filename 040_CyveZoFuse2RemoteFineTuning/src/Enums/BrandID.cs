using System.Collections.Generic;

namespace CyveZo.Fuse2.RemoteFineTuning.Enums
{
    /// <summary>
    /// The brands a message's assist app version names: the base brand's own assist app versions
    /// (which name no brand of their own) and the versions that name another brand's id.
    /// No file gives these versions, so both start empty.
    /// </summary>
    public static class BrandID
    {
        public static readonly HashSet<int> BASE_BRAND_ASSIST = new HashSet<int>();

        public static readonly Dictionary<int, int> AssistAppToBrandId = new Dictionary<int, int>();
    }
}
