/*
 * A full-screen layout with a read-only sectioned main content, to which interaction content is
 * added per ear side.
 */
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces
{
    public interface IAudiogramSelectionLayout : IFullScreenLayout
    {
        ISectionedLayout MainContent { get; }
        void AddInteractionContentForSide(IObjectItemsViewModel itemsViewModel, EarSide side);
    }
}
