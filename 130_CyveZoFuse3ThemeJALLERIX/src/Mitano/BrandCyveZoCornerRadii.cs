namespace CyveZo.Fuse3.Theme.JALLERIX.Mitano
{
    /// <summary>
    /// These are Mitano corner radii. The four-argument form lists top-left, top-right,
    /// bottom-right and bottom-left. For example, Left (4,0,0,4) rounds only the two left corners,
    /// and Top (4,4,0,0) rounds only the two top corners. The single-argument form gives the same
    /// radius to all four corners.
    /// </summary>
    public static class BrandCyveZoCornerRadii
    {
        #region Control - V4BrandCornerRadii
        /// <summary>
        ///   4 All : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius = new CyveZoCornerRadius(4);

        /// <summary>
        ///   4 Left and 0 Right  : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius = new CyveZoCornerRadius(4, 0, 0, 4);

        /// <summary>
        ///   4 Top and 0 Bottom : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius = new CyveZoCornerRadius(4, 4, 0, 0);

        /// <summary>
        ///   0 Left and 4 Right : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius = new CyveZoCornerRadius(0, 4, 4, 0);

        /// <summary>
        ///   0 Top and 4 Bottom : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius = new CyveZoCornerRadius(0, 0, 4, 4);
        #endregion
    }
}
