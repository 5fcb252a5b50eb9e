/*
 * Builds an error screen from a single vertical group that applies to both ear sides. The group
 * holds one important-information card with an error thumbnail and a title taken from a string
 * key. CreateUserIteractionContentsCollection first collects the entries produced by the base view
 * model and then appends this group through AddInteractionContents. The footer override is empty,
 * so this class adds no footer items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Events;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels;

public class MismatchingMarieReceiversViewModel : ReceiverBaseViewModel, IMismatchingMarieReceiversViewModel
{
	/// <summary>
	/// Holds the key for the card title, which is passed to GetString rather than shown as text.
	/// </summary>
	private static class RuntimeStrings
    {
        public const string Title = "10565";
    }

    public MismatchingMarieReceiversViewModel(IStringServiceManager stringService, 
        ICyveZoDialogService cyvezoDialogService, 
        IStateMachineScreenLayout screenLayout, 
        IInstrumentSideContentProvider sideContentProvider, 
        IStatemachinePresentationFactory statemachinePresentationFactory, 
        IFittingAPIConnectionHandler connectionHandler,
        IEventAggregator eventAggregator, 
        IPresentationFactory presentationFactory, 
        IComponentFactory componentFactory, 
        IBindableFactory bindableFactory, 
        IFittingAPIPhysicalPropertiesHandler physicalProperties, 
        IFittingAPIReconfigurationHandler reconfigurationHandler, 
        IConfigMan configMan) 
        : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, statemachinePresentationFactory, connectionHandler, eventAggregator, presentationFactory, componentFactory, bindableFactory, physicalProperties, reconfigurationHandler,
            configMan)
    {
    }

    /// <summary>
    /// Adds one content control that wraps a text card with an error thumbnail and a title. If the
    /// items view model is null, no card is created and nothing is added.
    /// </summary>
    private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
    {
        if (itemsViewModel != null)
        {
            var thumbnailViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.ImportantInformation);
            thumbnailViewModel.Title.Text = GetString(RuntimeStrings.Title);
            thumbnailViewModel.Thumbnail.Content = ProgressStates.Error;
            // The items view model receives this bindable wrapper, not the card itself.
            var contentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel(thumbnailViewModel);
            itemsViewModel.AddContent(contentControlViewModel);
        }
    }

	/// <summary>
	/// Awaits the base collection first, so the group added here comes after the base entries. The
	/// returned list must accept Add.
	/// </summary>
	protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
    {
		IList<IInteractionContentPerSide> collection = await base.CreateUserIteractionContentsCollection();

        var contentPerSide = PresentationFactory.CreateInteractionContentsPerSide();
        contentPerSide.HasPadding = false;
        var objectGroupItemsIleft = PresentationFactory.CreateObjectItemsViewModel();
        objectGroupItemsIleft.Orientation = ItemOrientation.Vertical;
        AddInteractionContents(objectGroupItemsIleft);
        // EarSide.Both places the one vertical group across both sides instead of adding a group
        // for each ear.
        contentPerSide.Add(EarSide.Both, objectGroupItemsIleft);
        collection.Add(contentPerSide);
        return collection;
    }

    /// <summary>
    /// The body is empty, so the base implementation never runs and this screen sets up no footer
    /// items.
    /// </summary>
    protected override void SetUpFooter()
    {
    }
}
