/*
 * Mixes four noise profile names stored as words with eight digit strings, two of which equal
 * StringIDs.StandardTSG and StringIDs.NaturalSounds.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public static class TsgProfileIds
  {
    public const string HighToneNoise = "HighToneNoise";
    /// <summary>
    /// The identifier and the value are spelled differently; comparisons see only "WhiteNoise".
    /// </summary>
    public const string WhilteNoise = "WhiteNoise";
    public const string SpeechNoise = "SpeechNoise";
    public const string PinkNoise = "PinkNoise";
    public const string StandardTSG = "8611";
    public const string NaturalSounds = "8612";
    public const string BeachWaves = "8614";
    public const string Brook = "8615";
    public const string IdyllicBeach = "8616";
    public const string OceanSurf = "8617";
    public const string WavesOnShore = "8618";
    public const string OceanWaves = "8619";
  }
}
