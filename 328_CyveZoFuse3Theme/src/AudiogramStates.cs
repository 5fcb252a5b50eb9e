/*
 * Enumerates audiogram states; AC is 0 and each later member takes the next integer, so SFA is 14.
 */
namespace CyveZo.Fuse3.Theme
{
    public enum AudiogramStates
    {
        AC = 0,
        ACMasked,
        ACNoResponse,
        ACMaskedAndNoResponse,
        BC,
        BCMasked,
        BCNoResponse,
        BCMaskedAndNoResponse,
        MCL,
        MCLNoResponse,
        UCL,
        UCLNoResponse,
        SF,
        SFMasked,
        SFA
    }
}
