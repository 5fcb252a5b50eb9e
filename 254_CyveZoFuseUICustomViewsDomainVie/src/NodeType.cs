namespace CyveZo.Fuse.UI.CustomViews.DomainViewer
{
    /// <summary>
    /// Represents the primary type of a Node.
    /// </summary>
    internal enum NodeType
    {
        /// <summary>Simple or User Created type</summary>
        Standard,
        /// <summary>List derived type</summary>
        List,
        /// <summary>DictionaryBase derived type</summary>
        Dictionary,
        /// <summary>IEnumerable derived type(s)</summary>
        Enumerable
    }
}
