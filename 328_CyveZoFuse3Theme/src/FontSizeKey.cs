namespace CyveZo.Fuse3.Theme
{
    /// <summary>
    /// Holds the font sizes at the two ends of the scaling range, looked up by either resource key.
    /// </summary>
    public class FontSizeKey
    {
        private readonly string _ResourceKey;
        private readonly string _LargeResourceKey;

        #region Construction

        /// <summary>
        /// Both keys stay null here, so DynamicFontSizing never finds this instance by name.
        /// </summary>
        public FontSizeKey() { }

        /// <summary>
        /// The keys cannot be changed after construction; the sizes can be changed later through
        /// UpdateFontSizeKey.
        /// </summary>
        public FontSizeKey(string resourceKey, string largeResourceKey, double originalFontSize, double maxFontSize)
        {
            _ResourceKey = resourceKey;
            _LargeResourceKey = largeResourceKey;
            OriginalFontSize = originalFontSize;
            MaxFontSize = maxFontSize;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The resource key of the Font size you are updating. E.g. : "FontSizeSmall"
        /// </summary>
        public string ResourceKey
        {
            get { return _ResourceKey; }
        }

        /// <summary>
        /// The resource key of the large Font size you are updating. E.g. : "FontSizeSmallLarge
        /// </summary>
        public string LargeResourceKey
        {
            get { return _LargeResourceKey; }
        }

        /// <summary>
        /// The original Font size based on 1024 width or 738 height. Set accordingly to BasedOnHeight
        /// </summary>
        public double OriginalFontSize { get; set; }

        /// <summary>
        /// The maxium Font size based on 1920 width or 1080 height. Set accordingly to BasedOnHeight
        /// </summary>
        public double MaxFontSize { get; set; }

        #endregion
    }
}
