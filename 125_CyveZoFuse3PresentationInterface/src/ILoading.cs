namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Defines IsLoading (Async) state
    /// </summary>
    public interface ILoading
    {
        /// <summary>
        /// Synchronous Loading Status
        /// </summary>
        bool IsLoading { get; set; }

        /// <summary>
        /// Async Loading Status. ALWAYS SET THIS AFTER IsLoading       
        /// </summary>
        bool IsLoadingAsync { get; set; }

        /// <summary>
        /// read only property of IsLoading OR IsLoadingAsync
        /// </summary>
        bool IsLoadingOrLoadingAsync { get; }
    }
}
