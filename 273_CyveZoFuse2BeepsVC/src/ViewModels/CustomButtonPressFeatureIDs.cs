/*
 * Holds two string IDs for custom presses; nameof makes each value equal its constant's name.
 */
using CyveZo.Fuse3.Pattern.Interfaces;

namespace CyveZo.Fuse2.BeepsVC.ViewModels

{
    public class CustomButtonPressFeatureIDs
    {
        public const string CustomShortPress = nameof(CustomShortPress);
        public const string CustomLongPress = nameof(CustomLongPress);
    }
}
