/*
 * An empty class that declares no members and holds no state.
 */
using Prism.Mvvm;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels
{
    public class ReceiverConnectionLostMainViewModel
    {
    }
}
