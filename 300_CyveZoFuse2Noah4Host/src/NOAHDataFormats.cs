/*
 * Short codes for data formats: 0 as Any, then 100, 200, 500, 501 and 502.
 */
namespace CyveZo.Fuse2.Noah4Host
{
    public static class NOAHDataFormats
    {
        public const short Any = 0;

        public const short Type100 = 100;
        public const short Type200 = 200;
        public const short Type500 = 500;
        public const short Type501 = 501;
        public const short Type502 = 502;   
    }
}
