/*
 * Maps a boxed FuseAccessoryType to an icon template. BTB, remote control and spouse microphone
 * each have one, and any other value, or an item that isn't an accessory type, gets null.
 */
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

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item arrives as a boxed enum, so its type is tested before the unboxing cast,
            // which would otherwise throw for other item types.
            if (item != null && item is FuseAccessoryType)
            {
                FuseAccessoryType accessoryType = (FuseAccessoryType)item;
                switch (accessoryType)
                {
                    case FuseAccessoryType.BTB:
                        return BTBIcon;
                    case FuseAccessoryType.RemoteControl:
                        return RemoteIcon;
                    // Spouse microphone accessories use the streamer icon.
                    case FuseAccessoryType.SpouseMicrophone:
                        return StreamerIcon;
                }
            }

            return null;
        }
    }
}
