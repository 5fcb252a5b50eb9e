using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// One explanation a presenter shows beside its asset: a header and a text, both localized.
    /// </summary>
    public class Explanation
    {
        public ObjectName Header { get; set; }

        public ObjectName Text { get; set; }
    }
}
