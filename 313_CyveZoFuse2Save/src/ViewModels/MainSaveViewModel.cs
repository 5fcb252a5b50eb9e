/*
 * Empty view model with a parameterless constructor; all behaviour comes from BaseViewModel.
 */
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using CyveZo.Fuse3.Presentation;

namespace CyveZo.Fuse2.Save.ViewModels
{
    // Implementation of the IMainSaveViewModel interface.
    public class MainSaveViewModel : BaseViewModel, IMainSaveViewModel
    {
        public MainSaveViewModel()
        {
        }
    }
}
