using System.Windows;

namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Holds the state for a <see cref="MaterialGridLength"/>.
    /// </summary>
    public class MaterialGridLength: MaterialBindableBaseViewModel
    {
        // Material grid grid length unit type
        private MaterialGridUnitTypes _MaterialGridUnitType;

        /// <summary>
        /// Gets or sets the material grid grid length unit type.
        /// </summary>
        public MaterialGridUnitTypes MaterialGridUnitType
        {
            get => this._MaterialGridUnitType;
            set => this.SetProperty(ref this._MaterialGridUnitType, value);
        }

        /// <summary>
        /// Gets the is absolute value.
        /// </summary>
        public bool IsAbsolute
        {
            // IsAbsolute, IsAuto and IsStar are derived only from MaterialGridUnitType and raise
            // no change notification of their own. A binding will not update them when the type
            // changes.
            get => MaterialGridUnitType== MaterialGridUnitTypes.Pixel;
        }

        /// <summary>
        /// Gets the is auto value.
        /// </summary>
        public bool IsAuto
        {
            get => MaterialGridUnitType == MaterialGridUnitTypes.Auto;
        }

        /// <summary>
        /// Gets the is star value.
        /// </summary>
        public bool IsStar
        {
            get => MaterialGridUnitType == MaterialGridUnitTypes.Star;
        }

        // Value 
        private double _Value;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public double Value
        {
            get => this._Value;
            set => this.SetProperty(ref this._Value, value);
        }

        /// <summary>
        /// Constructs a material grid length with value in pixels.
        /// </summary>
        /// <param name="pixels"></param>
        public MaterialGridLength(double pixels)
            : this(pixels, MaterialGridUnitTypes.Pixel)
        {
        }

        /// <summary>
        /// Constructs a material grid length with value and type provided.
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="type"></param>
        public MaterialGridLength(double pixels, MaterialGridUnitTypes type)
        {
            // Value is set before the unit type, and both go through SetProperty during
            // construction.
            this.Value = pixels;
            this.MaterialGridUnitType = type;
        }

        /// <summary>
        /// For Auto the value 1.0 is carried along but is not meaningful. For Star, 1.0 is one
        /// proportional share.
        /// </summary>
        public static readonly MaterialGridLength AutoMaterialGridLength = new MaterialGridLength(1.0, MaterialGridUnitTypes.Auto);
        public static readonly MaterialGridLength StarMaterialGridLength = new MaterialGridLength(1.0, MaterialGridUnitTypes.Star);
        /// <summary>
        /// These shared defaults are mutable, so setting Value or the unit type on one changes it
        /// for every caller.
        /// </summary>
        public static readonly MaterialGridLength PixelMaterialGridLength = new MaterialGridLength(0.0, MaterialGridUnitTypes.Pixel);
    }   // end-class: MaterialGridLength
}
