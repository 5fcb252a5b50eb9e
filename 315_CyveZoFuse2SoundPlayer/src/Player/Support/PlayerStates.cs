/*
 * Playback states of the player; Stopped is first, so it is the default value zero.
 */
namespace CyveZo.Fuse2.SoundPlayer.Player.Support
{
    public enum PlayerStates
    {
        Stopped,
        Paused,
        Play,
        Error
    }
}
