namespace DRANOZA.Markets.Products
{
    /// <summary>
    /// Base class for all product entities.
    /// </summary>
    public abstract class BaseEntity
    {

        #region Public properties

        /// <summary>
        /// The unique Id for the entity.
        /// </summary>
        public int Id { get; set; }

        #endregion Public properties

    }

}
