using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// Defines styles to style the publisher or subscriber.
/// </summary>
public class OpenTokStyle
{
    /// <summary>
    /// Sets how the audio blocked indicator displays in conjunction with the publisher video.
    /// </summary>
    public OpenTokAudioBlockedDisplayMode? AudioBlockedDisplayMode { get; set; }

    /// <summary>
    /// How the audio activity indicator displays for the publisher.
    /// Set this to one of the following enum values of the OpenTokAudioLevelDisplayMode type: OpenTokAudioLevelDisplayMode.Auto (The indicator displays when audio
    /// is blocked. The indicator is automatically adjusted when the audio level displays), OpenTokAudioLevelDisplayMode.Off (The indicator
    /// does not display), or OpenTokAudioLevelDisplayMode.On (The indicator displays).
    /// The default setting is OpenTokAudioLevelDisplayMode.Auto.
    /// </summary>
    public OpenTokAudioLevelDisplayMode? AudioLevelDisplayMode { get; set; }

    /// <summary>
    /// Sets how the archive status indicator displays. Set this to one of the following
    /// enum values of the OpenTokArchiveStatusDisplayMode type: OpenTokArchiveStatusDisplayMode.Auto (The indicator displays
    /// when the publisher is being recorded to an archive), OpenTokArchiveStatusDisplayMode.Off (The indicator does not display),
    /// On (OpenTokArchiveStatusDisplayMode.On has been deprecated and should not be used.
    /// Instead, set this option to OpenTokArchiveStatusDisplayMode.Auto.) The default setting is OpenTokArchiveStatusDisplayMode.Auto.
    /// </summary>
    public OpenTokArchiveStatusDisplayMode? ArchiveStatusDisplayMode { get; set; }

    /// <summary>
    /// A URI for an image file to display as the background image when a video is not displayed.
    /// (A video may not be displayed if you call setVideoEnabled(false) on the subscriber). You can pass an http or https URI
    /// to a PNG, JPEG, or non-animated GIF file located online, you can use a data URI, encoding the image as Base64, or you
    /// can specify image data using an ArrayBuffer or Uint8Array object. If the URI is invalid,
    /// or if the image cannot be displayed for any reason, the default background image is displayed (the image displayed when you
    /// do not set the style.backgroundImageURI property). If the subscriber is resized) the image--the actual image
    /// data--is scaled proportionately up to 2 times. For example, if the subscriber is 200 pixels wide by 100 pixels high,
    /// an image that is up to 400 pixels wide by 200 pixels high is scaled to fit the subscriber size. If the subscriber size
    /// is larger than 2X the image, the image is repeated in a tiled pattern.
    /// </summary>
    public string? BackgroundImageURI { get; set; }

    /// <summary>
    /// How the microphone button displays. Set this to one of the following enum values
    /// of the OpenTokButtonDisplayMode type: OpenTokButtonDisplayMode.Auto (The button is only displayed if it is enabled, as when you click inside the
    /// publisher's rectangle), OpenTokButtonDisplayMode.Off (The button does not display even if you move the pointer over
    /// the publisher), OpenTokButtonDisplayMode.On (The button does display when you move the pointer over the publisher).
    /// The default setting is OpenTokButtonDisplayMode.Auto).
    /// </summary>
    public OpenTokButtonDisplayMode? ButtonDisplayMode { get; set; }

    /// <summary>
    /// How the stream name displays. Possible values are nameDisplayMode: Set this to one of the following
    /// enum values of the OpenTokNameDisplayMode type: OpenTokNameDisplayMode.Auto (The indicator displays when audio is blocked. The indicator is automatically adjusted
    /// when the audio level indicator displays), OpenTokNameDisplayMode.Off (The indicator does not display), On (The indicator displays). The
    /// default setting is OpenTokNameDisplayMode.Auto.
    /// </summary>
    public OpenTokNameDisplayMode? NameDisplayMode { get; set; }

    /// <summary>
    /// Whether to display the video disabled indicator and video disabled warning icons when the
    /// video is disabled. The video is disabled by calling publishVideo(false) on the publisher or the subscriber, or by calling
    /// enableLocalCaptions() on the publisher. If the video disabled indicator does not display, an avatar image may display to represent
    /// the client for which the video is disabled. (For a subscriber, the avatar images displays only if the subscriber.backgroundImageURI
    /// is not set). Possible values are the following enum values of the OpenTokNameDisplayMode type: OpenTokVideoDisabledDisplayMode.Off (The indicator does
    /// not display), OpenTokVideoDisabledDisplayMode.On (The indicator displays in the video element for the publisher or subscriber. This existing behavior is maintained till
    /// release 2.18.0), OpenTokVideoDisabledDisplayMode.Auto (The indicator displays for a publisher, but it does not display for a subscriber if captions are not enabled for
    /// the subscriber). The default setting is OpenTokVideoDisabledDisplayMode.Auto.
    /// </summary>
    public OpenTokVideoDisabledDisplayMode? VideoDisabledDisplayMode { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // NameDisplayMode and VideoDisabledDisplayMode are joined with no separator.
        return
            $@"{nameof(AudioBlockedDisplayMode)}: {AudioBlockedDisplayMode} | {nameof(AudioLevelDisplayMode)}: {AudioLevelDisplayMode} | {nameof(ArchiveStatusDisplayMode)}: {ArchiveStatusDisplayMode} | {nameof(BackgroundImageURI)}: {BackgroundImageURI} | {nameof(ButtonDisplayMode)}: {ButtonDisplayMode} | {nameof(NameDisplayMode)}: {NameDisplayMode}{nameof(VideoDisabledDisplayMode)}: {VideoDisabledDisplayMode}";
    }
}
