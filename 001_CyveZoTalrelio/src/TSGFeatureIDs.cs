/*
 * Two dotted feature identifiers sharing the TSG prefix; each value differs from its constant
 * name.
 */
namespace CyveZo.Talrelio
{
    public static class TSGFeatureIDs
    {
        public const string TSGEnabled = "TSG.Enabled";
        public const string TSGMicEnabled = "TSG.MicEnabled";
    }
}
