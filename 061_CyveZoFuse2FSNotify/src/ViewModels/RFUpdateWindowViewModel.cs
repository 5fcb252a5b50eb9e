/*
 * Drives a popup that shows release notes for a remote firmware update message. The constructor
 * requires cloud services reachable through the given MessageViewModel. It then starts fetching
 * notes for the message's language and firmware version and exposes that task as Initialization.
 * IsLoading is true while the fetch runs, and Content receives the notes' marketing text or stays
 * empty on failure. Opening and closing the popup record or clear this message as the popup host's
 * current one.
 */
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.FSNotify.ViewModels;

public class RFUpdateWindowViewModel : BaseViewModel
{
    private static class RunTimeStringIDs
    {
        public const string OK = "7668";
        public const string Loading = "3650";
        public const string GNNotifications = "9142";
        public const string Released = "9581";
        public const string RemoteFirmwareUpdate = "9582";
        public const string ReleasedUpdate = "9583";
        public const string CloseTooltip = "2874";
    }

    readonly ICyveZoLogger _Logger;
    string _Content;
    bool _IsLoading;
    bool _IsOpen;

    /// <summary>
    /// A null messageViewModel also leads to the exception below, because CloudServices then
    /// resolves to null.
    /// </summary>
    public RFUpdateWindowViewModel(MessageViewModel messageViewModel, ICyveZoLogger logger) : base(messageViewModel?.StringServiceManager)
    {
        MessageViewModel = messageViewModel;
        _Logger = logger;

        if (CloudServices == null)
        {
            throw new ArgumentNullException(nameof(messageViewModel), "Cloud service null");
        }

        AddStrings(typeof(RunTimeStringIDs));

        // The fetch starts here without being awaited; callers can await Initialization, and
        // exceptions from the fetch are logged inside it.
        Initialization = InitializeContentAsync();

        CloseCommand = new Prism.Commands.DelegateCommand(() => IsOpen = false);
    }

    public MessageViewModel MessageViewModel { get; private set; }
    ICloudServices CloudServices => MessageViewModel?.CloudServices;
    string Language => MessageViewModel?.Language;
    int FirmwareVersion => MessageViewModel?.Message.Version ?? 0;

    public string Content
    {
        get { return _Content; }
        set { SetProperty(ref _Content, value); }
    }

    public bool IsLoading
    {
        get { return _IsLoading; }
        set { SetProperty(ref _IsLoading, value); }
    }

    /// <summary>
    /// Rebuilt on every read with string ID 0: the released label, a space and the sent date, or an
    /// empty date when no message is set.
    /// </summary>
    public ObjectName ReleaseTitle => new ObjectName(0, GetString(RunTimeStringIDs.Released).StringValue + " " + (MessageViewModel?.DateMessageSent ?? string.Empty));

    public bool IsOpen
    {
        get { return _IsOpen; }
        set
        {
            // Closing clears the host's reference only if it still points at this message, so
            // closing a stale popup leaves another message's registration intact.
            if (SetProperty(ref _IsOpen, value))
            {
                if (_IsOpen)
                {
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

    public Task Initialization { get; private set; }

    public ICommand CloseCommand { get; private set; }

    protected override void OnLanguageChanged()
    {
        base.OnLanguageChanged();
        // ReleaseTitle is computed, so it must be announced again to pick up the new language's
        // label.
        RaisePropertyChanged(nameof(ReleaseTitle));
    }

    private async Task InitializeContentAsync()
    {
        IsLoading = true;
        Content = string.Empty;

        RFUNotesModel releaseNotes = null;
        try
        {
            // If RemoteFirmwareUpdateServices is null the awaited task is null, which throws and
            // is caught below, leaving Content empty.
            releaseNotes = await CloudServices?.RemoteFirmwareUpdateServices?.GetRFUReleaseNotesAsync(Language, FirmwareVersion);
        }
        catch (Exception e) { _Logger?.LogException(e); }

        if (releaseNotes != null)
        {
            Content = releaseNotes.MarketingInfo;
        }

        // Also reached after a failed fetch, so the loading state ends either way.
        IsLoading = false;
    }
}
