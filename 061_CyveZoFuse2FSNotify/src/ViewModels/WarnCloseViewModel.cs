/*
 * Backs a warning popup with cancel and OK labels whose only action is closing itself. Like the
 * other message popups, IsOpen registers the owning message on the popup host when shown. On close
 * it unregisters the message only if that message is still the registered one.
 */
using System.Windows.Input;

namespace CyveZo.Fuse2.FSNotify.ViewModels;

public class WarnCloseViewModel : BaseViewModel
{
    private static class RunTimeStringIDs
    {
        public const string Cancel = "2190";
        public const string GNNotifications = "9142";
        public const string Warning = "4994";
        public const string OK = "7668";
        public const string AppsRunning = "9958";
    }

    bool _IsOpen;

    public WarnCloseViewModel(MessageViewModel messageViewModel): base(messageViewModel?.StringServiceManager)
    {
        MessageViewModel = messageViewModel;
        AddStrings(typeof(WarnCloseViewModel.RunTimeStringIDs));

        CloseCommand = new Prism.Commands.DelegateCommand(() => IsOpen = false);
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
                    // Requires a non-null MessageViewModel with a PopupViewModel, since neither is
                    // checked for null here.
                    MessageViewModel.PopupViewModel.RFUpdateMessageViewModel = MessageViewModel;
                }
                else
                {
                    if (MessageViewModel.PopupViewModel.RFUpdateMessageViewModel == MessageViewModel)
                    {
                        MessageViewModel.PopupViewModel.RFUpdateMessageViewModel = null;
                    }
                }
            }
        }
    }

    public ICommand CloseCommand { get; private set; }
}
