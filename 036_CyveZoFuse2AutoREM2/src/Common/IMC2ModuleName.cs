/*
 * String names of the IMC2 measurement modules this program refers to, one constant per module.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public static class IMC2ModuleName
    {
        public const string ZALRIVIO = "ZalriVio";
        public const string AFFINITY = "Affinity";
        public const string CALLISTO = "Callisto";
        public const string MAESTRO = "Maestro";
        public const string MedRx = "MedRx Studio";
    }
}
