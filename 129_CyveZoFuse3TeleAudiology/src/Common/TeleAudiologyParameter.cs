/*
 * Holds string keys whose text equals their own member name through nameof. Renaming a member
 * therefore changes the key text, and any code that spells the key as a literal would stop
 * matching. The keys cover context objects, patient data, browser loading, device selection,
 * publisher and subscriber status, call toggles, chat and reboot.
 */
namespace CyveZo.Fuse3.TeleAudiology.Common;

public static class TeleAudiologyParameter
{
    /// <summary>
    /// These keys name shared objects and patient details. The constant gives only the key text and
    /// fixes nothing about the type of the value.
    /// </summary>
    public const string Context = nameof(Context);
    public const string OpenTokJSWrapperViewModel = nameof(OpenTokJSWrapperViewModel);
    public const string OpenTokService = nameof(OpenTokService);
    public const string PatientName = nameof(PatientName);
    public const string PatientPicture = nameof(PatientPicture);
    /// <summary>
    /// The interpolation yields the same text as nameof alone, so this key is "JALLERIXHandShakeInfo".
    /// </summary>
    public const string JALLERIXHandShakeInfo = $"{nameof(JALLERIXHandShakeInfo)}";

    /// <summary>
    /// Keys for the connection progress checks.
    /// </summary>
    public const string HasInternet = nameof(HasInternet);
    public const string IsSignedIn = nameof(IsSignedIn);
    public const string IsSessionCreated = nameof(IsSessionCreated);
    public const string IsConsentValidated = nameof(IsConsentValidated);

    /// <summary>
    /// Three keys separate a loaded browser from a load error and from a load timeout, so each
    /// outcome can be reported on its own.
    /// </summary>
    public const string IsBrowserLoaded = nameof(IsBrowserLoaded);
    public const string IsBrowserLoadedError = nameof(IsBrowserLoadedError);
    public const string IsBrowserLoadedTimeOut = nameof(IsBrowserLoadedTimeOut);

    /// <summary>
    /// Device-selection outcomes are split into timeout, error, inner error and cancellation, next
    /// to the chosen devices and missing-device flags.
    /// </summary>
    public const string SelectDeviceTimeout = nameof(SelectDeviceTimeout);
    public const string SelectDeviceError = nameof(SelectDeviceError);
    public const string SelectDeviceInnerError = nameof(SelectDeviceInnerError);
    public const string IsSelectDeviceCancelled = nameof(IsSelectDeviceCancelled);
    public const string VideoSelection = nameof(VideoSelection);
    public const string AudioSelection = nameof(AudioSelection);
    public const string IsVideoDeviceMissing = nameof(IsVideoDeviceMissing);
    public const string IsAudioDeviceMissing = nameof(IsAudioDeviceMissing);

    public const string IsOpenTokSessionCreated = nameof(IsOpenTokSessionCreated);

    /// <summary>
    /// Publisher keys follow the same pattern as the subscriber group below: created, timeout,
    /// error and inner error.
    /// </summary>
    public const string IsPublisherCreated = nameof(IsPublisherCreated);
    public const string IsPublisherTimeOut = nameof(IsPublisherTimeOut);
    public const string PublisherError = nameof(PublisherError);
    public const string PublisherInnerError = nameof(PublisherInnerError);

    /// <summary>
    /// The subscriber keys add cloud failure and disconnection to that pattern.
    /// </summary>
    public const string IsSubscriberCreated = nameof(IsSubscriberCreated);
    public const string IsSubscriberTimeout = nameof(IsSubscriberTimeout);
    public const string IsSubscriberCloudFailed = nameof(IsSubscriberCloudFailed);
    public const string SubscriberError = nameof(SubscriberError);
    public const string SubscriberInnerError = nameof(SubscriberInnerError);
    public const string SubscriberDisconnected = nameof(SubscriberDisconnected);

    /// <summary>
    /// Keys for the user-facing toggles and the volume level.
    /// </summary>
    public const string IsMicChecked = nameof(IsMicChecked);
    public const string IsCameraChecked = nameof(IsCameraChecked);

    public const string IsChatChecked = nameof(IsChatChecked);

    public const string IsVolumeChecked = nameof(IsVolumeChecked);
    public const string Volume = nameof(Volume);

    /// <summary>
    /// Keys for the chat history and call cancellation.
    /// </summary>
    public const string ChatMessages = nameof(ChatMessages);
    public const string IsCallCanceled = nameof(IsCallCanceled);

    public const string IsRebootDevices = nameof(IsRebootDevices);
}
