/*
 * Media states, numbered from zero in order, so an unset value is Manual.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces;

public enum MediaState
{
    Manual,
    Play,
    Close,
    Pause,
    Stop
}
