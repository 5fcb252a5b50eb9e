namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Abstract presentation factory to create various view models
    /// </summary>
    public interface IPresentationFactory
    {
        
        /// <summary>
        /// Create IStringServiceViewModel instance
        /// </summary>
        /// <returns></returns>
        IStringServiceViewModel CreateStringServiceViewModel();

        /// <summary>
        /// Creates CreateFooterButtonViewModel instance
        /// </summary>
        /// <returns></returns>
        IFooterButtonViewModel CreateFooterButtonViewModel();

        /// <summary>
        /// Creates CreateFooterButtonViewModel instance
        /// </summary>
        /// <returns></returns>
        IFooterButtonViewModel<T> CreateFooterButtonViewModel<T>();

        /// <summary>
        /// Creates CreateHyperlinkViewModel instance
        /// </summary>
        /// <returns></returns>
        IHyperlinkViewModel CreateHyperlinkViewModel();

        /// <summary>
        /// Creates ITextRunViewModel instance
        /// </summary>
        /// <returns></returns>
        IRunViewModel CreateRunViewModel();

        /// <summary>
        /// Creates Space Seperator instance
        /// </summary>
        /// <returns></returns>
        IRunViewModel CreateSpaceBindableRunViewModel();

        /// <summary>
        /// Creates New Line Separator instance
        /// </summary>
        /// <returns></returns>
        IRunViewModel CreateNewLineBindableRunViewModel();

        /// <summary>
        /// Creates BindableSeparatorViewModel instance
        /// </summary>
        /// <returns></returns>
        ISeparatorViewModel CreateSeparatorViewModel();

        /// <summary>
        /// Creates Text instance
        /// </summary>
        /// <returns></returns>
        ITextViewModel CreateTextViewModel();

        /// <summary>
        /// Creates TextSpan Instance
        /// </summary>
        /// <returns></returns>
        ISpanViewModel CreateSpanViewModel();
    }
}
