namespace CyveZo.Fuse3.Theme.JALLERIX.Mitano
{
    /// <summary>
    /// Border widths for Mitano. The large border is twice the small one, 2 against 1.
    /// </summary>
    public static class BrandCyveZoThicknesses
    {
        #region Lines - V4BrandThickness
        /// <summary>
        ///   1 : SmallBorder
        /// </summary>
        public static readonly CyveZoThickness SmallBorderCyveZoThickness = new CyveZoThickness(1);

        /// <summary>
        ///   2 : LargeBorder
        /// </summary>
        public static readonly CyveZoThickness LargeBorderCyveZoThickness = new CyveZoThickness(2);
        #endregion
    }
}
