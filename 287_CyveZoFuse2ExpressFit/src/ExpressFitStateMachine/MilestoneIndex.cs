namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine
{
    /// <summary>
    /// Milestone orders named by the express-fit states; the other milestones are literals.
    /// </summary>
    public static class MilestoneIndex
    {
        /// <summary>The entry milestone, before the connection (10).</summary>
        public const int RedefineNavigation = 1;
    }
}
