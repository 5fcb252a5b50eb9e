using System.Linq;

namespace WebUpdater
{
    /// <summary>
    /// Determines the mode at which WebUpdater was opened
    /// </summary>
    public enum AppMode
    {
        /// <summary>
        /// Will download from web update service.
        /// </summary>
        Download,

        /// <summary>
        /// Will download silently 
        /// </summary>
        SilentDownload,

        /// <summary>  
        /// If Product is closed it will present the install screen, otherwise it
        /// closes product before install screen is displayed.
        /// </summary>
        Install,

        /// <summary>
        /// Will automatically install the Fitting Software if it is currently open and
        /// can close.
        /// </summary>
        AutoInstall        
    }
}
