/*
 * Mutable tally of heard and missed counts, both zero by default.
 */
namespace CyveZo.Fuse2.InSitu.Models;

internal struct GuidedModeResults
{
    public int Heard;
    public int Missed;
}
