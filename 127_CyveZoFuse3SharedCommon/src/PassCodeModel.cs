/*
 * Holds each ear's unique id and derived hash, plus the plain pass code that PassCodeHelper fills
 * in.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public class PassCodeModel
    {
        public byte[]? RightHIUniqueID { get; set; }

        public byte[]? LeftHIUniqueID { get; set; }

        public byte[]? RightHIPassCode { get; set; }

        public byte[]? LeftHIPassCode { get; set; } = null;

        public string PassCode { get; set; }
    }
}
