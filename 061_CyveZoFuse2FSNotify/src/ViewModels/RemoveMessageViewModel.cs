/*
 * Backs a confirmation popup for removing a message from the list. Its close command just hides
 * the popup. ChangeVisualStateCommand forwards the chosen state name to the owning
 * MessageViewModel and then hides the popup. IsOpen records this message on the popup host while
 * visible and clears it on close.
 */
namespace CyveZo.Fuse2.FSNotify.ViewModels;

public class RemoveMessageViewModel : BaseViewModel
{
    private static class RunTimeStringIDs
    {
        public const string RemoveFromList = "9151";
        public const string Cancel = "2190";
        public const string DeleteMessageWarning = "9159";
        public const string GNNotifications = "9142";
        public const string CloseTooltip = "2874";
        public const string Warning = "4994";
    }

    bool _IsOpen;

    public RemoveMessageViewModel(MessageViewModel messageViewModel) : base(messageViewModel?.StringServiceManager)
    {
        MessageViewModel = messageViewModel;
        AddStrings(typeof(RunTimeStringIDs));

        // ----- Commands ----
        CloseCommand = new Prism.Commands.DelegateCommand(
            () => IsOpen = false);

        // The message's own command runs before the popup closes; if the message has no command,
        // the call is skipped but the popup still closes.
        ChangeVisualStateCommand = new Prism.Commands.DelegateCommand<string>(
            (s) =>
            {
                MessageViewModel.ChangeVisualStateCommand?.Execute(s);
                IsOpen = false;
            });
    }

    public MessageViewModel MessageViewModel { get; private set; }

    public bool IsOpen
    {
        get { return _IsOpen; }
        set
        {
            if (SetProperty(ref _IsOpen, value))
            {
                if (_IsOpen)
                {
                    MessageViewModel.PopupViewModel.RFUpdateMessageViewModel = MessageViewModel;
                }
                else
                {
                    // Cleared only when the host still points at this message, so a registration
                    // made by another popup survives.
                    if (MessageViewModel.PopupViewModel.RFUpdateMessageViewModel == MessageViewModel)
                    {
                        MessageViewModel.PopupViewModel.RFUpdateMessageViewModel = null;
                    }
                }
            }
        }
    }

    public System.Windows.Input.ICommand CloseCommand { get; private set; }

    public System.Windows.Input.ICommand ChangeVisualStateCommand { get; private set; }
}
