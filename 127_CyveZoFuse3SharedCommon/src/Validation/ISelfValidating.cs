/*
 * Validity is read-only to callers, while the null-object flag must also have a setter.
 */
namespace CyveZo.Fuse3.Shared.Common.Validation
{
  public interface ISelfValidating
  {
    bool IsValid { get; }

    bool IsNullObject { get; set; }
  }
}
