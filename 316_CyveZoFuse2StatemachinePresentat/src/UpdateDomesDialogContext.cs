namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.XPlatform.Common;

    /// <summary>
    /// the class is used to maintain and share data across multiple screens for the UpdateDomesDialog.
    /// </summary>
    internal class UpdateDomesDialogContext
    {
        /// <summary>
        /// Gets the Left product
        /// </summary>
        /// <value>ProductInformation</value>
        public ProductInformation LeftProductInformation { get; private set; }
        /// <summary>
        /// Gets the right product
        /// </summary>
        /// <value>ProductInformation</value>
        public ProductInformation RightProductInformation { get; private set; }
        /// <summary>
        /// Gets a value indicating whether to load original physical properties
        /// </summary>
        public bool InitializeOriginalPhysicalProperies { get; private set; }
        /// <summary>
        /// Gets or sets a value indicating whether domes changed
        /// </summary>
        public bool DomesChanged { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether Cancel was pressed in the Footers
        /// </summary>
        public bool Canceled { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateDomesDialogContext"/> class.
        /// </summary>
        /// <param name="leftProductInformation">The left product information</param>
        /// <param name="rightProductInformation">The right product information</param>
        /// <param name="initializeOriginalPhysicalProperies">true to load original physical properties</param>
        public UpdateDomesDialogContext(ProductInformation leftProductInformation, ProductInformation rightProductInformation, bool initializeOriginalPhysicalProperies)
        {
            this.LeftProductInformation = leftProductInformation;
            this.RightProductInformation = rightProductInformation;
            this.InitializeOriginalPhysicalProperies = initializeOriginalPhysicalProperies;
            // DomesChanged and Canceled both start false. Cancel sets only Canceled, and Apply
            // sets only DomesChanged, so a caller reads one or the other depending on how the
            // dialog closed.
            this.DomesChanged = false;
        }
    }
}
