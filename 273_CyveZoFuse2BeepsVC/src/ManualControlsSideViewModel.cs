/*
 * Declares an internal view-model type whose only member is a parameterless constructor.
 */
namespace CyveZo.Fuse2.BeepsVC
{
    internal class ManualControlsSideViewModel
    {

        public ManualControlsSideViewModel()
        {
            
        }
        

    }
}
