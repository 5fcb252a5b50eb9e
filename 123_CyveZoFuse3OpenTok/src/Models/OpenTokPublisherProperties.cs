using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// Options for creating a Publisher. Passed to the Publisher.Init() or GetOrCreatePublisher() methods.
/// </summary>
public class OpenTokPublisherProperties
{
    /// <summary>
    /// The audio bitrate in bits per second. The default audio bitrate is 40000 bits per second. You can set the audio bitrate
    /// to a value from 6000 through 510000.
    /// </summary>
    public int? AudioBitrate { get; set; }

    /// <summary>
    /// This property is for sessions that use the OpenTok Media Router (sessions with the media mode set to routed rather than relayed).
    /// By default, if the video stream's bitrate drops below a minimum value (300 kbps), audio will be disabled.
    /// If audioFallbackEnabled is true then, if the bitrate drops below the threshold, audio is disabled but it will be re-enabled
    /// if the radio improves. It defaults to true.
    /// </summary>
    public bool? AudioFallbackEnabled { get; set; }

    /// <summary>
    /// The ID of the audio input device to use for publishing audio. To enumerate the list of audio devices,
    /// call the OpenTokHelper.GetAudioInputDeviceInfoAsync and OpenTokHelper.GetAudioOutputDeviceInfoAsync methods.
    /// </summary>
    public string? AudioSource { get; set; }

    /// <summary>
    /// False to enable audio processing capabilities (echo cancellation, noise suppression, and gain control),
    /// true to disable audio processing capabilities. The default value of the property is false, so the audio
    /// processing capabilities are enabled. This feature is experimental. To enable it, you have to call
    /// OpenTokProperties.SetEnableAudioProcCapabilities (WPF and UWP).
    /// </summary>
    public bool? DisableAudioProcessing { get; set; }

    /// <summary>
    /// Whether to set the maximum number of channels in the publisher stream to two (true) or one (false). Default is false.
    /// When set to true the publisher stream is published as stereo.
    /// </summary>
    public bool? EnableStereo { get; set; }

    /// <summary>
    /// The direction the camera is facing, "user" or "environment", when the publisher uses the camera as a video source.
    /// Generally, webcams are pointed toward the user (face the user) and cameras on phones can face toward the user or
    /// the environment (away from the user). The default is "user".
    /// </summary>
    public OpenTokFacingMode? FacingMode { get; set; }

    /// <summary>
    /// How the video is displayed in the publisher. If you set fitMode to contain, the entire visible area of the video is displayed,
    /// and the video is centered in the visible region; the aspect ratio of the video is maintained and is encompassed by the publisher
    /// visible region. If you set the fitMode property to cover, the full visible area in the publisher is filled with video; the aspect
    /// ratio of the video is maintained, and the video is centered in the visible region. This means that if the aspect ratio of the
    /// publisher video is different from the available visible region, the left and right (or top and bottom) edges of the video will
    /// be clipped.By default, the fitMode property is set to contain.
    /// </summary>
    public OpenTokFitMode? FitMode { get; set; }

    /// <summary>
    /// The frame rate of the video, in frames per second. The default frame rate for a video captured by the publisher
    /// is the default frame rate of the actual camera. Available in version 2.18.1 and higher. The valid values are 15, 7, and 1. Setting frame
    /// rate to 15 is recommended when the publisher source is video. However, you can also use 7 and 1 if you are tuning
    /// the video for high-resolution or having network constraints when the publisher source is video. The frame rate when
    /// using a screen share, window share, or tab share is 5. Do not alter it. Crucially, using a frame rate of 7 or 1 when
    /// the source is video would cause poor video quality.
    /// </summary>
    public int FrameRate { get; set; }

    /// <summary>
    /// The desired height, in pixels, of the element containing the publisher. If you omit this property, the default
    /// value is 100%. The value can include units for specifying percentages (for example, 102px and 119%). If no unit is specified,
    /// the value is interpreted as pixels. Unlike the width and height attributes of the HTML <video> element, which use only integers,
    /// you can use percentage values to express height and width. For example, 50% sets the height to 50 percent of the parent element containing
    /// the subscriber.
    /// </summary>
    public string? Height { get; set; }

    /// <summary>
    /// Whether to display user interface controls for the audio (whether to display the speaker controls and the microphone gain controls).
    /// The default is true, and the speaker and microphone controls display.
    /// </summary>
    public bool? InsertDefaultUI { get; set; }

    /// <summary>
    /// Specifies how the publisher is inserted in the web page relative to the target element. This is an option of the Publisher.Init() method.
    /// </summary>
    public OpenTokInsertMode? InsertMode { get; set; }

    /// <summary>
    /// The maximum resolution for the video published by the client to the OpenTok Media Router. Two resolutions are currently supported:
    /// 640x480 (the value of OpenTokProperties.OTPublisherMaxResolutionLow) and 1280x720 (the value of OpenTokProperties.OTPublisherMaxResolutionHigh).
    /// Setting maxResolution to 1280x720 reduces network bandwidth consumption when portions of the output video do not contain high-resolution images;
    /// it also ensures that lower-resolution videos displayed in a subscriber are not scaled up to 1280x720. The default maximum resolution is 640x480.
    /// You may also set maxResolution to null to use the default.
    /// </summary>
    public OpenTokResolution? MaxResolution { get; set; }

    /// <summary>
    /// Mirror the Publisher; True to mirror the video or false to not. With either camera, if the publisher is mirrored, remote participants
    /// see a mirrored video. If the publisher is not mirrored, peers see the true video. The default is true.
    /// </summary>
    public bool? Mirror { get; set; }

    /// <summary>
    /// The name of the Stream.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Whether to publish audio. The default value is true.
    /// </summary>
    public bool? PublishAudio { get; set; }

    /// <summary>
    /// Whether to publish video. The default value is true.
    /// </summary>
    public bool? PublishVideo { get; set; }

    /// <summary>
    /// The resolution of the video captured by the publisher. Two resolutions are currently supported:
    /// 640x480 (the value of OpenTokProperties.OTPublisherLowKey) and 1280x720 (the value of OpenTokProperties.OTPublisherHighKey).
    /// Choose the resolution based on your user's expected use case. If you are capturing user video, such as a presentation, then
    /// OpenTokProperties.OTPublisherHighKey is recommended. If your user is talking to others in a video call, then OpenTokProperties.OTPublisherLowKey
    /// conserves bandwidth while still resulting in a good experience. The default resolution is 640x480.
    /// </summary>
    public Common.OpenTokResolution? Resolution { get; set; }

    /// <summary>
    /// Whether to display user interface controls for the audio (whether to display the speaker controls and the microphone gain controls).
    /// The default is true, and the speaker and microphone controls display.
    /// </summary>
    public bool? ShowControls { get; set; }

    /// <summary>
    /// An object for customizing the publisher user interface. The OpenTokStyle type has the following properties:
    /// <br/><br/>
    /// <c>audioBlockedDisplayMode</c>: Sets how the audio blocked indicator displays in conjunction with the publisher video.
    /// Set this property to one of the following Enum values: OpenTokAudioBlockedDisplayMode.Auto (The indicator displays when audio
    /// is blocked. The indicator is automatically adjusted when the audio level displays), OpenTokAudioBlockedDisplayMode.Off (The indicator
    /// does not display), or OpenTokAudioBlockedDisplayMode.On (The indicator displays.)
    /// The default setting is OpenTokAudioBlockedDisplayMode.Auto.
    /// <br/><br/>
    /// <c>audioLevelDisplayMode</c>: How the audio activity indicator displays for the publisher. Set this to one of the following enum
    /// values of the OpenTokAudioLevelDisplayMode type: OpenTokAudioLevelDisplayMode.Auto (The indicator displays when audio
    /// is blocked. The indicator is automatically adjusted when the audio level displays), OpenTokAudioLevelDisplayMode.Off (The indicator
    /// does not display), or OpenTokAudioLevelDisplayMode.On (The indicator displays).
    /// The default setting is OpenTokAudioLevelDisplayMode.Auto.
    /// <br/><br/>
    /// <c>archiveStatusDisplayMode</c>: Sets how the archive status indicator displays. Set this to one of the following
    /// enum values of the OpenTokArchiveStatusDisplayMode type: OpenTokArchiveStatusDisplayMode.Auto (The indicator displays
    /// when the publisher is being recorded to an archive), OpenTokArchiveStatusDisplayMode.Off (The indicator does not display),
    /// On (OpenTokArchiveStatusDisplayMode.On has been deprecated and should not be used.
    /// Instead, set this option to OpenTokArchiveStatusDisplayMode.Auto.) The default setting is OpenTokArchiveStatusDisplayMode.Auto.
    /// <br/><br/>
    /// <c>backgroundImageURI</c> — A URI for an image file to display as the background image when a video is not displayed.
    /// (A video may not be displayed if you call setVideoEnabled(false) on the subscriber). You can pass an http or https URI
    /// to a PNG, JPEG, or non-animated GIF file located online, you can use a data URI, encoding the image as Base64, or you
    /// can specify image data using an ArrayBuffer or Uint8Array object. If the URI is invalid,
    /// or if the image cannot be displayed for any reason, the default background image is displayed (the image displayed when you
    /// do not set the style.backgroundImageURI property). If the subscriber is resized) the image--the actual image
    /// data--is scaled proportionately up to 2 times. For example, if the subscriber is 200 pixels wide by 100 pixels high,
    /// an image that is up to 400 pixels wide by 200 pixels high is scaled to fit the subscriber size. If the subscriber size
    /// is larger than 2X the image, the image is repeated in a tiled pattern.
    /// <br/><br/>
    /// <c>buttonDisplayMode:</c> How the microphone button displays. Set this to one of the following enum values
    /// of the OpenTokButtonDisplayMode type: OpenTokButtonDisplayMode.Auto (The button is only displayed if it is enabled, as when you click inside the
    /// publisher's rectangle), OpenTokButtonDisplayMode.Off (The button does not display even if you move the pointer over
    /// the publisher), OpenTokButtonDisplayMode.On (The button does display when you move the pointer over the publisher).
    /// The default setting is OpenTokButtonDisplayMode.Auto).
    /// <br/><br/>
    /// <c>nameDisplayMode</c> — How the stream name displays. Possible values are nameDisplayMode: Set this to one of the following
    /// enum values of the OpenTokNameDisplayMode type: OpenTokNameDisplayMode.Auto (The indicator displays when audio is blocked. The indicator is automatically adjusted
    /// when the audio level indicator displays), OpenTokNameDisplayMode.Off (The indicator does not display), On (The indicator displays). The
    /// default setting is OpenTokNameDisplayMode.Auto.
    /// <br/><br/>
    /// <c>videoDisabledDisplayMode:</c> Whether to display the video disabled indicator and video disabled warning icons when the
    /// video is disabled. The video is disabled by calling publishVideo(false) on the publisher or the subscriber, or by calling
    /// enableLocalCaptions() on the publisher. If the video disabled indicator does not display, an avatar image may display to represent
    /// the client for which the video is disabled. (For a subscriber, the avatar images displays only if the subscriber.backgroundImageURI
    /// is not set). Possible values are the following enum values of the OpenTokNameDisplayMode type: OpenTokVideoDisabledDisplayMode.Off (The indicator does
    /// not display), OpenTokVideoDisabledDisplayMode.On (The indicator displays in the video element for the publisher or subscriber. This existing behavior is maintained till
    /// release 2.18.0), and OpenTokVideoDisabledDisplayMode.Auto (The indicator displays for a publisher, but it does not display for a subscriber if captions are not enabled for
    /// the subscriber). The default setting is OpenTokVideoDisabledDisplayMode.Auto.
    /// </summary>
    public OpenTokStyle? Style { get; set; }

    /// <summary>
    /// Setting usePreviousDeviceSelection to true makes OpenTokHelper set the previously selected audio and video input device and the
    /// audio output device for all publishers and subscribers. This is true by default. You cannot set AudioSource or VideoSource in the
    /// OpenTokPublisherProperties object passed into the Publisher.Init() or GetOrCreatePublisher() methods while this property is true.
    /// If you do this, a Publisher.DeviceInitializationException event is triggered.
    /// </summary>
    public bool? UsePreviousDeviceSelection { get; set; }

    /// <summary>
    /// The ID of the video input device to use for publishing video. To enumerate the list of video devices,
    /// call the OpenTokHelper.GetVideoInputDeviceInfoAsync method.
    /// </summary>
    public string? VideoSource { get; set; }

    /// <summary>
    /// The desired width, in pixels, of the element containing the publisher. If you omit
    /// this property, the default value is 100%. The value can include units for specifying percentages (for example, 102px and 119%).
    /// If no unit is specified, the value is interpreted as pixels. Unlike the width and height attributes of the HTML <video> element,
    /// which use only integers, you can use percentage values to express height and width. For example, 50% sets the height
    /// to 50 percent of the parent element containing the subscriber.
    /// </summary>
    public string? Width { get; set; }

    /// <summary>
    /// Defaults set here: audio bitrate 40000, audio fallback on, size "100%" by "100%", default UI
    /// on, frame rate 30, append insert mode, mirroring on, audio and video both published. Every
    /// other property stays null, and with the shared JSON settings null properties are left out of
    /// the serialized output.
    /// </summary>
    public OpenTokPublisherProperties()
    {
        // 40000 bits per second, inside the 6000 to 510000 range given for AudioBitrate.
        AudioBitrate = 40000;
        AudioFallbackEnabled = true;
        // A string, so it can carry a unit such as "px" or "%".
        Height = "100%";
        InsertDefaultUI = true;
        // FrameRate is a non-nullable int, so it is always serialized, unlike the nullable
        // options.
        FrameRate = 30;
        InsertMode = OpenTokInsertMode.Append;
        Mirror = true;
        PublishAudio = true;
        PublishVideo = true;
        Width = "100%";
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        return
            $@"{nameof(AudioBitrate)}: {AudioBitrate} | {nameof(AudioFallbackEnabled)}: {AudioFallbackEnabled} | {nameof(AudioSource)}: {AudioSource} | {nameof(DisableAudioProcessing)}: {DisableAudioProcessing} | {nameof(EnableStereo)}: {EnableStereo} | {nameof(FacingMode)}: {FacingMode} | {nameof(FitMode)}: {FitMode} | {nameof(FrameRate)}: {FrameRate} | {nameof(Height)}: {Height} | {nameof(InsertDefaultUI)}: {InsertDefaultUI} | {nameof(InsertMode)}: {InsertMode} | {nameof(MaxResolution)}: {MaxResolution} | {nameof(Mirror)}: {Mirror} | {nameof(Name)}: {Name} | {nameof(PublishAudio)}: {PublishAudio} | {nameof(PublishVideo)}: {PublishVideo} | {nameof(ShowControls)}: {ShowControls} | {nameof(Style)}: {Style} | {nameof(UsePreviousDeviceSelection)}: {UsePreviousDeviceSelection} | {nameof(VideoSource)}: {VideoSource} | {nameof(Width)}: {Width}";
    }
}
