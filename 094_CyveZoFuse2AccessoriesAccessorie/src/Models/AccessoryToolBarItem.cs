using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.XPlatform.Common;
using Prism.Mvvm;


namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    /// <summary>
    /// Model for toolbar items in the accessory control bar
    /// </summary>
    public class AccessoryToolBarItem : BindableBase
    {
        #region Private Fields
        private bool _IsOpened = false;
        private bool _IsEnabled;
        #endregion

        #region Public Properties

        public ObjectName ToolBarItemName

        {
            get;
            set;
        }

        /// <summary>
        /// Raises change notification only when the value differs; starts closed.
        /// </summary>
        public bool IsOpened
        {
            get
            {
                return _IsOpened;
            }
            set
            {
                SetProperty(ref _IsOpened, value);
            }
        }

        public AccessoryToolBarItemType AccessoryToolBarItemType
        {
            get; set;
        }

        /// <summary>
        /// Indicates that this menu item have sub menus
        /// </summary>
        public bool HasChildren
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates this menu item is enabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                SetProperty(ref _IsEnabled, value);
            }
        }
        #endregion
    }
}
