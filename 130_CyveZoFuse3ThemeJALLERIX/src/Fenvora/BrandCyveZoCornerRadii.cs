namespace CyveZo.Fuse3.Theme.JALLERIX.Fenvora
{
    /// <summary>
    /// Fenvora corner radii. Every field uses the single-argument form with 0, so all corners on
    /// every side are square. The Left, Top, Right and Bottom fields are currently identical to the
    /// All field.
    /// </summary>
    public static class BrandCyveZoCornerRadii
    {
        #region Control - V4BrandCornerRadii
        /// <summary>
        ///   0 All : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius = new CyveZoCornerRadius(0);

        /// <summary>
        ///   0 Left and 0 Right  : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius = new CyveZoCornerRadius(0);

        /// <summary>
        ///   0 Top and 0 Bottom : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius = new CyveZoCornerRadius(0);

        /// <summary>
        ///   0 Left and 0 Right : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius = new CyveZoCornerRadius(0);

        /// <summary>
        ///   0 Top and 0 Bottom : Control
        /// </summary>
        public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius = new CyveZoCornerRadius(0);
        #endregion
    }
}
