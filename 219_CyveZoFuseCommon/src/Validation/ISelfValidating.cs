/*
 * Contract for objects that report their own validity, with a null-object flag that callers can
 * also set.
 */
namespace CyveZo.Fuse.Common.Validation
{
    public interface ISelfValidating
    {
        bool IsValid { get; }

        bool IsNullObject { get; set; }
    }
}
