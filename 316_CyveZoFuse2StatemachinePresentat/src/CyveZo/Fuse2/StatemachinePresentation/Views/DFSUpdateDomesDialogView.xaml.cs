/*
 * Code-behind for the dome update dialog that makes the view model its data context and hands it a
 * lookup for an item template selector.
 */
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;

namespace CyveZo.Fuse2.StatemachinePresentation.Views;
/// <summary>
/// Interaction logic for DFSUpdateDomesDialogView.xaml
/// </summary>
public partial class DFSUpdateDomesDialogView
{
    public DFSUpdateDomesDialogView(IDFSUpdateDomesViewModel updateDomesViewModel)
    {
        DataContext = updateDomesViewModel;

        if(updateDomesViewModel != null)
        {
            // The lambda delays the resource lookup until it is called; TryFindResource gives null
            // if the key is not found.
            updateDomesViewModel.ItemTemplateSelectorFunction = () => TryFindResource("SMPhysicalPropertiesItemTemplateSelector");
        }

        InitializeComponent();
    }
}
