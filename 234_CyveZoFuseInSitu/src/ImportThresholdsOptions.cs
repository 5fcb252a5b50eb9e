/*
 * Enumerates three import-threshold choices, with None as the default value zero.
 */
namespace CyveZo.Fuse.InSitu
{
    public enum ImportThresholdsOptions
    {
        None,
        Conventional,
        PreviousInSitu
    }
}
