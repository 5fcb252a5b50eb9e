/*
 * Three guided-mode actions: a tone skipped, heard or missed.
 */
namespace CyveZo.Fuse2.InSitu.Models;

public enum GuideModeCommands
{
    ToneSkipped,
    ToneHeard,
    ToneMissed
}
