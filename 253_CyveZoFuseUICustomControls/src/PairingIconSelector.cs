using CyveZo.Fuse.Common;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class PairingIconSelector : DataTemplateSelector
    {
        public DataTemplate RemoteIcon { get; set; }
        public DataTemplate BTBIcon { get; set; }
        public DataTemplate StreamerIcon { get; set; }

        /// <summary>
        /// Only the listed accessory types have icons; any other type or item gets no template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && item is FuseAccessoryType)
            {
                FuseAccessoryType accessoryType = (FuseAccessoryType)item;
                switch (accessoryType)
                {
                    case FuseAccessoryType.BTBridge:
                        return BTBIcon;
                    case FuseAccessoryType.RCU:
                        return RemoteIcon;
                    case FuseAccessoryType.TV:
                    // TV and spouse microphone accessories both use the streamer icon.
                    case FuseAccessoryType.SpouseMic:
                        return StreamerIcon;
                }
            }

            return null;
        }
    }
}
