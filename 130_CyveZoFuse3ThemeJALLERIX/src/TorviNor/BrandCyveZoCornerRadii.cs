namespace CyveZo.Fuse3.Theme.JALLERIX.TorviNor
{
    /// <summary>
    /// TorviNor corner radii. The four-argument order is top-left, top-right, bottom-right,
    /// bottom-left. For example, Right (0,4,4,0) rounds only the two right corners, and Bottom
    /// (0,0,4,4) rounds only the two bottom corners.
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
