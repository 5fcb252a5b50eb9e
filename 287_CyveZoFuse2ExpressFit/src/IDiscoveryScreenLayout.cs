/*
 * A full-screen layout exposing one settable main content object.
 */
using CyveZo.Fuse3.Component.Interfaces;

namespace CyveZo.Fuse2.ExpressFit
{
    public interface IDiscoveryScreenLayout : IFullScreenLayout
    {
        object MainContent { get; set; }
    }
}
