using Prism.Events;

namespace CyveZo.Fuse2.SoundPlayer.Player.Support
{
	/// <summary>
	/// Carries no payload; subscribers only learn that a selection happened.
	/// </summary>
	public class SoundSelectedEvent : PubSubEvent { }

	public class SoundPlayerOpenedEvent : PubSubEvent<bool> { }

	public class SoundPlayerClosedEvent : PubSubEvent<bool> { }

	public class MediaChangedEvent : PubSubEvent<MediaWrapper> { }

	/// <summary>
	/// This event is used to let the view know if the media is opened.
	/// </summary>
	public class MediaOpenedEvent : PubSubEvent<MediaWrapper> { }

	/// <summary>
	/// This event is used to let the view know if the media has failed to load.
	/// </summary>
	public class MediaFailedEvent : PubSubEvent<MediaWrapper> { }

	/// <summary>
	/// This and SpeakerConfigCloseEvent are separate event types, so publishing one never reaches
	/// subscribers of the other.
	/// </summary>
	public class SpeakerConfigurationClosedEvent : PubSubEvent<bool> { }

    public class SpeakerConfigCloseEvent : PubSubEvent<bool> { }
}
