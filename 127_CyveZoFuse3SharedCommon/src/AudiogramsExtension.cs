/*
 * Stores a left and a right audiogram in an Audiograms collection by ear side. An input that is
 * not a concrete Audiogram is stored as null, because the as cast never throws.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
namespace CyveZo.Fuse3.Shared.Common
{
    public static class AudiogramsExtension
    {
        public static void AddSessionAudiograms(this Audiograms audiograms, IAudiogram leftAudiogram, IAudiogram rightAudiogram)
        {
            audiograms[EarSide.Left] = leftAudiogram as Audiogram;
            audiograms[EarSide.Right] = rightAudiogram as Audiogram;
        }
    }
}
