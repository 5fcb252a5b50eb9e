using System;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Indicates view is capable of showing modal
    /// view before navigation
    /// </summary>
    public interface INavigationVetoHolder
    {
        /// <summary>
        /// Controller bit that is set to true to show the modal
        /// view before navigating away from the view
        /// if called BEFORE navigation completes, MUST return true/false synchronously
        /// if called AFTER navigation completes, will display modal view which has Yes/No/Cancel buttons
        /// </summary>
        Func<bool> IsNavigationVetoed { get; set; }
        /// <summary>
        /// Call back function to be called when navigation needs to be completed or cancelled
        /// </summary>
        Action<bool> ContinueNavigation { get; set; }
    }
}
