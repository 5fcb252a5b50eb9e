using System.Windows;

using Prism.Commands;
using Prism.Mvvm;

using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Counseling.ViewModels
{
    /// <summary>
    /// Class <c>CounselingPageViewModel</c> is the base view model class for 
    /// the counseling page.
    /// </summary>
    public class CounselingPageViewModel : BindableBase
    {
        /// <summary> Class Logger </summary>
        private ICyveZoLogger _Logger;

        /// <summary>
        /// Constructor of the counseling page view model class
        /// </summary>
        public CounselingPageViewModel(ICyveZoLogger logger)
        {
            // The injected logger is kept as given. No null check is made, so a null logger is
            // stored as is.
            this._Logger = logger;           
        }
    }
}
