namespace DRANOZA.Markets.Products
{
    /// <summary>
    /// Represents Counseling information.
    /// </summary>
    public class Counseling : BaseEntity
    {

        #region Public properties
        /// <summary>
        ///  Gets or sets the identifier for a particular localized descriptive text.
        /// </summary>
        public int NameId { get; set; }

        /// <summary>
        /// Gets or Sets the identifier for a particular localized descriptive text.
        /// </summary>
        public int HeaderId { get; set; }

        /// <summary>
        /// Gets or sets the identifier for a particular localized descriptive text.
        /// </summary>
        public int DescriptionId { get; set; }

        /// <summary>
        /// Gets or sets a description to help locate relevant files/folders / media resources.
        /// </summary>
        public string ResourceId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the path to the related media resources.
        /// </summary>
        public string MediaPath { get; set; } = string.Empty;

        #endregion Public properties
    }
}
