namespace CyveZo.Ratatosk.NodePublishing
{
    /// <summary>
    /// Defines how nodes are published.
    /// </summary>
    public enum NodePublishingMode
    {
        /// <summary>
        /// Complete is 0, so an unset mode publishes completely.
        /// </summary>
        Complete = 0,
        Partial = 1
    }
}
