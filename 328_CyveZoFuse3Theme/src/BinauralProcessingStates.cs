/*
 * Four omni/directional pairings; OmniOmni is zero, so it is the default.
 */
namespace CyveZo.Fuse3.Theme;

public enum BinauralProcessingStates
{
    OmniOmni,
    DirDir,
    OmniDir,
    DirOmni,
}
