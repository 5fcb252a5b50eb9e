/*
 * Builds a screen for a receiver that was not detected and offers a way to retry. The contents
 * method appends one vertical group for both ear sides after the base entries. The group holds a
 * card with an error thumbnail, a title and a message text. SetUpFooter replaces the footer with a
 * single primary button whose command clears the detected devices on the left and right sides and
 * then raises an action on the context with RetryRequested set to true. SetConcernedSide limits
 * the concerned side to the sides whose discovered-item error is ReceiverNotDetected, and an empty
 * override turns off event subscription.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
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

public class MissingReceiverViewModel : ReceiverBaseViewModel, IMissingReceiverViewModel
{
	/// <summary>
	/// Keys for the card title, the message and the retry button label, each passed to GetString.
	/// </summary>
	private static class RuntimeStrings
    {
        public const string ReceiverNotDetectedTitle = "10385";
        public const string ReceiverNotDetectedMessage = "10420";
        public const string TryAgain = "7610";
    }


    public MissingReceiverViewModel(IStringServiceManager stringService, 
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
    /// Awaits the base entries first, so the error group added here is last in the returned list.
    /// </summary>
    protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
    {
        IList<IInteractionContentPerSide> collection = await base.CreateUserIteractionContentsCollection();
        
        IInteractionContentPerSide contentPerSide = PresentationFactory.CreateInteractionContentsPerSide();
        contentPerSide.HasPadding = false;
        IObjectItemsViewModel objectGroupItemsIleft = PresentationFactory.CreateObjectItemsViewModel();
        objectGroupItemsIleft.Orientation = ItemOrientation.Vertical;
        this.AddInteractionContents(objectGroupItemsIleft);
        contentPerSide.Add(EarSide.Both, objectGroupItemsIleft);
        collection.Add(contentPerSide);
        return collection;
    }

    /// <summary>
    /// The body is empty, so this screen subscribes to no events and the base version does not run.
    /// </summary>
    protected override void SubscribeToEvents()
    {
    }

    protected override void SetUpFooter()
    {
        // Clears every existing footer item first, so the retry button added below is the only
        // item this method leaves.
        this.ScreenLayout.FooterViewModel.RemoveAll();
        var button = PresentationFactory.CreateFooterItem(
            new Prism.Commands.DelegateCommand(()=>OnTryAgainRequested()),
            GetString(RuntimeStrings.TryAgain),
            null, 
            null,
            string.Empty, FooterButtonType.Primary);
        ScreenLayout.FooterViewModel.AddFooterItem(button);
    }

    /// <summary>
    /// Removes detected devices on both sides before raising the action, so neither side's earlier
    /// detections are still present when the retry starts. The method returns the task from
    /// RaiseActionPerformed.
    /// </summary>
    private Task OnTryAgainRequested()
    {
        this.RemoveDetectedDevicesForSide(EarSide.Left);
        this.RemoveDetectedDevicesForSide(EarSide.Right);
        return this.Context.RaiseActionPerformed(new ParameterCollection() { { "RetryRequested", true } });
    }

    /// <summary>
    /// Builds a card with an error thumbnail and a title, and sets an Information text view holding
    /// the message as the card's content. A null items view model adds nothing.
    /// </summary>
    private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
    {
        if (itemsViewModel != null)
        {
            var thumbnailViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.ImportantInformation);
            thumbnailViewModel.Title.Text = GetString(RuntimeStrings.ReceiverNotDetectedTitle);
            thumbnailViewModel.Thumbnail.Content = ProgressStates.Error;
            var textViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
            textViewModel.Text = GetString(RuntimeStrings.ReceiverNotDetectedMessage);
            thumbnailViewModel.Content = textViewModel;
            var contentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel(thumbnailViewModel);
            itemsViewModel.AddContent(contentControlViewModel);
        }
    }
    
    /// <summary>
    /// Runs the base logic first, but the value it sets is then overwritten, so only the two side
    /// error parameters decide the final side.
    /// </summary>
    protected override void SetConcernedSide()
    {
        base.SetConcernedSide();
        
        var leftError = this.Context.Parameters["LeftDiscoveredItemError"].GetValueAs<DiscoveredItemError>();
        var rightError = this.Context.Parameters["RightDiscoveredItemError"].GetValueAs<DiscoveredItemError>();

        // Resets the side so the base value is discarded; only ReceiverNotDetected errors count. If
        // neither side has that error, the result stays None.
        this.ConcernedSide = EarSide.None; 
        // The property pattern is false for a null error, so a side with no value is skipped. For
        // example, if the left error is ReceiverNotDetected and the right error is something else,
        // the result is GetCombinedSide(None, Left). If both sides match, Left is combined first
        // and then Right.
        if (leftError is { DeviceError: DeviceError.ReceiverNotDetected })
        {
            this.ConcernedSide = this.ConcernedSide.GetCombinedSide(EarSide.Left);
        }
        if (rightError is { DeviceError: DeviceError.ReceiverNotDetected })
        {
            this.ConcernedSide = this.ConcernedSide.GetCombinedSide(EarSide.Right);
        }
    }
}
