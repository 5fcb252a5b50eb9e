/*
 * Four automatic program kinds as string constants whose values equal their field names.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class AutoProgramTypes
    {
        public const string Magnet = "Magnet";
        public const string DAI = "DAI";
        public const string SAS = "SAS";
        public const string BTP = "BTP";
    }
}
