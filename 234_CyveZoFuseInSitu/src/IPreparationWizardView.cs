/*
 * Lets a view hold a settable PreparationWizard as its view model.
 */
namespace CyveZo.Fuse.InSitu
{
    public interface IPreparationWizardView
    {
        PreparationWizard ViewModel { get; set; }
    }
}
