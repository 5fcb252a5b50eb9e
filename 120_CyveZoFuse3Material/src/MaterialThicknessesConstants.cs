using System.Windows;

namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Helper class.
    /// </summary>
    public static class MaterialThicknessesConstants
    {
        /// <summary>
        /// MaterialCard Material thicknesses paddings.
        /// </summary>
        public static readonly MaterialThicknesses EmptyMaterialCardMaterialThicknessesPaddings = new MaterialThicknesses()
        {
            new MaterialThickness(MaterialSizes.XLarge, 0),
            new MaterialThickness(MaterialSizes.Large, 0),
            new MaterialThickness(MaterialSizes.Medium, 0),
        };

        /// <summary>
        /// MaterialCard Material thicknesses paddings.
        /// </summary>
        public static readonly MaterialThicknesses DefaultMaterialCardMaterialThicknessPaddings = new MaterialThicknesses()
        {
            new MaterialThickness(MaterialSizes.XLarge, 24),
            new MaterialThickness(MaterialSizes.Large, 16),
            new MaterialThickness(MaterialSizes.Medium, 8),
        };

        /// <summary>
        /// MaterialCard Material thicknesses paddings.
        /// </summary>
        public static readonly MaterialThicknesses DefaultSmallMaterialCardMaterialThicknessPaddings = new MaterialThicknesses()
        {
            new MaterialThickness(MaterialSizes.XLarge, 16),
            new MaterialThickness(MaterialSizes.Large, 8),
            new MaterialThickness(MaterialSizes.Medium, 4),
        };
    }   // end-class: MaterialThicknessesConstants
}
