/*
 * Server executable name for one IMC2 module, given without a file extension.
 */
namespace CyveZo.Fuse2.AutoREM2.Common
{
    public static class IMC2ServerExecutable
    {
        public const string ZALRIVIO = "OTO4OMS4";
    }
}
