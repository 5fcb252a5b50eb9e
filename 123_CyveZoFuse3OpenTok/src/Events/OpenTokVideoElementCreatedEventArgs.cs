/*
 * Event data that carries the newly created video element as an untyped object; ToString appends
 * it to the base event text.
 */
namespace CyveZo.Fuse3.OpenTok.Events;

public class OpenTokVideoElementCreatedEventArgs : OpenTokEventArgs
{
    /// <summary>
    /// The video element.
    /// </summary>
    public object? Element { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        return $@"{base.ToString()} | {nameof(Element)}: {Element}";
    }
}
