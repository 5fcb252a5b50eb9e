/*
 * Guided-mode answers for a tone: Skip, Heard or Missed.
 */
namespace CyveZo.Fuse2.InSitu.Models;

public enum GuidedModeResponse
{
    Skip,
    Heard,
    Missed,
}
