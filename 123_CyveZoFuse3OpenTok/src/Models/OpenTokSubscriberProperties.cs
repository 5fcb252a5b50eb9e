using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// Options for creating a subscriber.
/// </summary>
public class OpenTokSubscriberProperties
{
    /// <summary>
    /// The desired initial audio volume, as a value between 0 and 100, with 0 being silent and 100 being
    /// full volume. The default volume is 100. You can change the audio volume setting at any time using the
    /// subscriber's setAudioVolume() method.
    /// </summary>
    public int? AudioVolume { get; set; }

    /// <summary>
    /// The direction the camera is facing when the subscriber uses the camera: either "user" or "environment".
    /// Generally, webcams are pointed toward the user (face the user) and cameras on phones can face toward the user or the environment
    /// (away from the user). The subscriber uses the value of the facingMode property to determine how to transform the subscribed
    /// video. If the property is set to "user", the subscriber mirrors the video. To disable this behavior, set the style.videoMirrored
    /// property (passed in via the properties.style parameter) to false. If the property is set to "environment", then the normal video is displayed
    /// (the video is not mirrored). Default is "user".
    /// </summary>
    public OpenTokFacingMode? FacingMode { get; set; }

    /// <summary>
    /// The desired height, in pixels, of the element containing the subscriber. If you omit
    /// this property, the default value is 100%. The value can include units for specifying percentages (for example, 102px and 119%).
    /// If no unit is specified, the value is interpreted as pixels. Unlike the width and height attributes of the HTML <video> element,
    /// which use only integers, you can use percentage values to express height and width. For example, 50% sets the height
    /// to 50 percent of the parent element containing the subscriber.
    /// </summary>
    public string? Height { get; set; }

    /// <summary>
    /// Whether to display user interface controls for the audio (whether to display the speaker controls and the microphone gain controls).
    /// The default is true, and the speaker and microphone controls display.
    /// </summary>
    public bool? InsertDefaultUI { get; set; }

    /// <summary>
    /// Specifies how the subscriber is inserted in the web page relative to the target element. This is an option of the Subscriber.Init() method.
    /// </summary>
    public OpenTokInsertMode? InsertMode { get; set; }

    /// <summary>
    /// The desired frame rate, in frames per second, of the video. The default frame rate is 30 fps. The available frame
    /// rates depend on the video source. Check your client's capabilities by checking the OpenTok.VideoSources.Value dictionary stored in OpenTokHelper.CameraCapability.
    /// You can set the preferred frame rate and preferred resolution properties. If possible, the publisher will
    /// use those settings. However, if the publisher's hardware does not support both preferred settings, it chooses one
    /// setting to honor. It chooses the setting - either frame rate or resolution - based on the device's ability to handle
    /// each one. Or, depending on the frame rate and resolution set by the other subscribers in the session, it selects a value
    /// for one that is close to the preferred value for the property, without favoring one over the other.
    /// It's possible that neither resolution nor frame rate matches the preferred setting or that one matches the preferred
    /// setting while the other does not. The actual resolution and frame rate of the published stream can be obtained by
    /// checking the videoDimensions and frameRate properties of the Stream object.
    /// </summary>
    public int PreferredFrameRate { get; set; }

    /// <summary>
    /// The desired resolution of the video. Two resolutions are currently supported:
    /// 640x480 (OpenTokProperties.OTSubscriberPreferredResolutionLow) and 1280x960 (OpenTokProperties.OTSubscriberPreferredResolutionHigh).
    /// The default value is 1280x960. However, this may change for certain configurations, such as rooms with host hardware designed to run a
    /// large number of simultaneous HD sessions. Choose the resolution based on your user's expected use case.
    /// If you are capturing user video, such as a presentation, then 1280x960 is recommended. If your user is talking
    /// to others in a video call, then 640x480 conserves bandwidth while still resulting in a good experience.
    /// The actual resolution of the video can be obtained by checking the videoDimensions property of the Stream object.
    /// </summary>
    public OpenTokResolution? PreferredResolution { get; set; }

    /// <summary>
    /// Whether to display user interface controls for the audio (whether to display the speaker controls and the microphone gain controls).
    /// The default is true, and the speaker and microphone controls display.
    /// </summary>
    public bool? ShowControls { get; set; }

    /// <summary>
    /// An object for customizing the subscriber user interface. The OpenTokStyle type has the following properties:
    /// <br/><br/>
    /// <c>audioBlockedDisplayMode</c>: Sets how the audio blocked indicator displays in conjunction with the subscriber video.
    /// Set this property to one of the following Enum values: OpenTokAudioBlockedDisplayMode.Auto (The indicator displays when audio
    /// is blocked. The indicator is automatically adjusted when the audio level displays), OpenTokAudioBlockedDisplayMode.Off (The indicator
    /// does not display), or OpenTokAudioBlockedDisplayMode.On (The indicator displays.)
    /// The default setting is OpenTokAudioBlockedDisplayMode.Auto.
    /// <br/><br/>
    /// <c>audioLevelDisplayMode</c>: How the audio activity indicator displays for the subscriber. Set this to one of the following enum
    /// values of the OpenTokAudioLevelDisplayMode type: OpenTokAudioLevelDisplayMode.Auto (The indicator displays when audio
    /// is blocked. The indicator is automatically adjusted when the audio level displays), OpenTokAudioLevelDisplayMode.Off (The indicator
    /// does not display), or OpenTokAudioLevelDisplayMode.On (The indicator displays).
    /// The default setting is OpenTokAudioLevelDisplayMode.Auto.
    /// <br/><br/>
    /// <c>backgroundImageURI</c> — A URI for an image file to display as the background image when a video is not displayed.
    /// A video may not be displayed if you call setVideoEnabled(false) on the subscriber. You can pass an http or https URI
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
    /// subscriber's rectangle), OpenTokButtonDisplayMode.Off (The button does not display even if you move the pointer over
    /// the subscriber), OpenTokButtonDisplayMode.On (The button does display when you move the pointer over the subscriber).
    /// The default setting is OpenTokButtonDisplayMode.Auto).
    /// <br/><br/>
    /// <c>nameDisplayMode</c> — How the stream name displays. Possible values are nameDisplayMode: Set this to one of the following
    /// enum values of the OpenTokNameDisplayMode type: OpenTokNameDisplayMode.Auto (The indicator displays when audio is blocked. The indicator is automatically adjusted
    /// when the audio level indicator displays), OpenTokNameDisplayMode.Off (The indicator does not display), On (The indicator displays). The
    /// default setting is OpenTokNameDisplayMode.Auto.
    /// <br/><br/>
    /// <c>videoDisabledDisplayMode:</c> Whether to display the video disabled indicator and video disabled warning icons when the
    /// video is disabled. The video is disabled by calling publishVideo(false) on the publisher or the subscriber, or by calling
    /// subscribeToCaptions(false) on the subscriber. If the video disabled indicator does not display, an avatar image may display to represent
    /// the client for which the video is disabled. (For a subscriber, the avatar images displays only if the subscriber.backgroundImageURI
    /// is not set). Possible values are the following enum values of the OpenTokNameDisplayMode type: OpenTokVideoDisabledDisplayMode.Off (The indicator does
    /// not display), OpenTokVideoDisabledDisplayMode.On (The indicator displays in the video element for the publisher or subscriber. This existing behavior is maintained till
    /// release 2.18.0), OpenTokVideoDisabledDisplayMode.Auto (The indicator displays for a publisher, but it does not display for a subscriber if captions are not enabled for
    /// the subscriber). The default setting is OpenTokVideoDisabledDisplayMode.Auto.
    /// </summary>
    public OpenTokStyle? Style { get; set; }

    /// <summary>
    /// Whether or not to subscribe to the stream's audio. The default is true.
    /// </summary>
    public bool? SubscribeToAudio { get; set; }

    /// <summary>
    /// Whether or not to subscribe to the stream's video. The default is true.
    /// </summary>
    public bool? SubscribeToVideo { get; set; }

    /// <summary>
    /// By default, the first time a subscriber subscribes to a stream, the OpenTok Plugin runs a network test
    /// to determine whether the Client's network (and firewall) can use WebRTC (prefer UDP to connect to the cloud).
    /// It runs the test after a five second delay to allow your session connection to be established first.
    /// You have your own choice to run the network test simultaneously with the connection to the session.
    /// If you set the testNetwork option to true (it also defaults to false if you do not set this property),
    /// the OpenTok Plugin runs the test immediately following session connection. For your application (and the API client)
    /// to display the results of the network test, you will need to handle subscriberError events for subscriber objects.
    /// </summary>
    public bool? TestNetwork { get; set; }

    /// <summary>
    /// The desired width, in pixels, of the element containing the subscriber. If you omit
    /// this property, the default value is 100%. The value can include units for specifying percentages (for example, 102px and 119%).
    /// If no unit is specified, the value is interpreted as pixels. Unlike the width and height attributes of the HTML <video> element,
    /// which use only integers, you can use percentage values to express height and width. For example, 50% sets the height
    /// to 50 percent of the parent element containing the subscriber.
    /// </summary>
    public string? Width { get; set; }

    /// <summary>
    /// Defaults set here: volume 100, size "100%" by "100%", default UI on, preferred frame rate
    /// 30, append insert mode, preferred resolution 1280x960, audio and video both subscribed.
    /// Every other property stays null.
    /// </summary>
    public OpenTokSubscriberProperties()
    {
        // The volume range is 0 to 100, and 100 means full volume.
        AudioVolume = 100;
        Height = "100%";
        InsertDefaultUI = true;
        // A non-nullable int, so it is always serialized.
        PreferredFrameRate = 30;
        InsertMode = OpenTokInsertMode.Append;
        // A new OpenTokResolution is created for every instance, so changing one instance's value
        // does not affect another.
        PreferredResolution = new OpenTokResolution
        {
            Width = 1280,
            Height = 960,
        };
        SubscribeToAudio = true;
        SubscribeToVideo = true;
        Width = "100%";
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints the nested Style and PreferredResolution values through their own ToString
        // methods.
        return
            $@"{nameof(AudioVolume)}: {AudioVolume} | {nameof(FacingMode)}: {FacingMode} | {nameof(Height)}: {Height} | {nameof(InsertDefaultUI)}: {InsertDefaultUI} | {nameof(InsertMode)}: {InsertMode} | {nameof(PreferredFrameRate)}: {PreferredFrameRate} | {nameof(PreferredResolution)}: {PreferredResolution} | {nameof(ShowControls)}: {ShowControls} | {nameof(Style)}: {Style} | {nameof(SubscribeToAudio)}: {SubscribeToAudio} | {nameof(SubscribeToVideo)}: {SubscribeToVideo} | {nameof(TestNetwork)}: {TestNetwork} | {nameof(Width)}: {Width}";
    }
}
