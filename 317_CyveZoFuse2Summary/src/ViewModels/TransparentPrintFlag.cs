namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// This pass a flag
    /// </summary>
    public class TransparentPrintFlag
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TransparentPrintFlag()
        {
        }
        #endregion
    }
}
