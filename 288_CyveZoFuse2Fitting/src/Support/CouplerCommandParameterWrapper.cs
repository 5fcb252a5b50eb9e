using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Fitting.Support
{
    /// <summary>
    /// Used to wrap the values of coupler type and an associated menu item passed as the command parameter on the send to other ear click event.
    /// </summary>
    internal class CouplerCommandParameterWrapper
    {
        /// <summary>
        /// Both fields are assigned only in the constructor, so a wrapper never changes after
        /// creation.
        /// </summary>
        private CouplerTypes _CouplerType;

        private CyveZoMenuItem _MenuItem;

        /// <summary>
        /// Gets the coupler type.
        /// </summary>
        public CouplerTypes CouplerType
        {
            get
            {
                return _CouplerType;
            }
        }

        /// <summary>
        /// Gets the menu item.
        /// </summary>
        public CyveZoMenuItem MenuItem
        {
            get
            {
                return _MenuItem;
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="CouplerCommandParameterWrapper"/>.
        /// </summary>
        /// <param name="couplerType">The coupler type</param>
        /// <param name="menuItem">The menu item to get the icon content from</param>
        public CouplerCommandParameterWrapper(CouplerTypes couplerType, CyveZoMenuItem menuItem)
        {
            // Neither argument is checked. A null menu item is stored as given and returned by
            // MenuItem.
            _CouplerType = couplerType;
            _MenuItem = menuItem;
        }
    }
}
