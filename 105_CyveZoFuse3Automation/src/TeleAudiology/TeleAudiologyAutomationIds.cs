/*
 * Builds tele-audiology ids as "TeleAudiologyAutomationIds" plus the field name. Helpers extend
 * the chat, audio, video and dialog base ids with caller parts. Each helper passes null as the
 * suffix, so the parts follow the base in the order given and nothing is added after them. The
 * helpers read the fields only when called, after the type's static fields are set, so declaring
 * them above the fields does not matter.
 */
namespace CyveZo.Fuse3.Automation.TeleAudiology;

public static class TeleAudiologyAutomationIds
{
    /// <summary>
    /// With no parent ids, CameraAction becomes "TeleAudiologyAutomationIds.CameraAction".
    /// </summary>
    internal static string ConstructAutomationId([System.Runtime.CompilerServices.CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(TeleAudiologyAutomationIds), id, parentIds);

    /// <summary>
    /// Items "a", "b" give "TeleAudiologyAutomationIds.ChatItemsAutomationIds.a.b". With no items,
    /// or only blank ones, the base id is returned as it is.
    /// </summary>
    public static string GetChatItemsAutomationIds(params string[] items) => Automation.ConstructAutomationId(ChatItemsAutomationIds, null, items);
    public static string GetAudioItemsAutomationIds(params string[] items) => Automation.ConstructAutomationId(AudioItemsAutomationIds, null, items);
    public static string GetVideoItemsAutomationIds(params string[] items) => Automation.ConstructAutomationId(VideoItemsAutomationIds, null, items);
    public static string GetErrorDialogAutomationIds(params string[] items) => Automation.ConstructAutomationId(ErrorDialogAutomationIds, null, items);
    public static string GetOpenTokErrorDialogAutomationIds(params string[] items) => Automation.ConstructAutomationId(OpenTokErrorDialogAutomationIds, null, items);
    public static string GetMessageDialogAutomationIds(params string[] items) => Automation.ConstructAutomationId(MessageDialogAutomationIds, null, items);

    // Actions
    public static readonly string CameraAction = ConstructAutomationId();
    public static readonly string ChatAction = ConstructAutomationId();
    public static readonly string ChatInput = ConstructAutomationId();
    public static readonly string CycleCameraAction = ConstructAutomationId();
    public static readonly string DeviceSelectionCancelAction = ConstructAutomationId();
    /// <summary>
    /// DeviceSelectionCancelAction and DeviceSelectionOKAction differ only in their last segment,
    /// which is taken from each field name.
    /// </summary>
    public static readonly string DeviceSelectionOKAction = ConstructAutomationId();
    public static readonly string DoNotShowAction = ConstructAutomationId();
    public static readonly string DisconnectAction = ConstructAutomationId();
    public static readonly string MicAction = ConstructAutomationId();
    public static readonly string NewMessageAction = ConstructAutomationId();
    public static readonly string SendChatAction = ConstructAutomationId();
    public static readonly string StartAction = ConstructAutomationId();
    public static readonly string UndockAction = ConstructAutomationId();
    public static readonly string VolumeAction = ConstructAutomationId();
    public static readonly string VolumeRange = ConstructAutomationId();
    public static readonly string VolumeChangedAction = ConstructAutomationId();

    // Lists
    public static readonly string ChatItems = ConstructAutomationId();
    /// <summary>
    /// The fields ending in ItemsAutomationIds are the bases the helpers above extend, separate
    /// from the list ids ChatItems, AudioItems and VideoItems.
    /// </summary>
    public static readonly string ChatItemsAutomationIds = ConstructAutomationId();
    public static readonly string AudioItems = ConstructAutomationId();
    public static readonly string AudioItemsAutomationIds = ConstructAutomationId();
    public static readonly string VideoItems = ConstructAutomationId();
    public static readonly string VideoItemsAutomationIds = ConstructAutomationId();

    // Dialogs
    public static readonly string ConnectOrSimulateDialog = ConstructAutomationId();
    public static readonly string DeviceSelectionDialog = ConstructAutomationId();
    public static readonly string EndCallDialog = ConstructAutomationId();
    /// <summary>
    /// ErrorDialogAutomationIds and MessageDialogAutomationIds are bases extended by helpers above;
    /// the other dialog fields are not extended by any helper here.
    /// </summary>
    public static readonly string ErrorDialogAutomationIds = ConstructAutomationId();
    public static readonly string MessageDialogAutomationIds = ConstructAutomationId();
    public static readonly string OpenTokErrorDialogAutomationIds = ConstructAutomationId();
    public static readonly string RetryDialog = ConstructAutomationId();
    public static readonly string UndockDialog = ConstructAutomationId();
}
