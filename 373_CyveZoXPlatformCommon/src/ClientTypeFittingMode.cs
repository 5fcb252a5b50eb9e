/*
 * Four client types numbered 0 to 3; Adult is the default value.
 */
namespace CyveZo.XPlatform.Common
{
    public enum ClientTypeFittingMode
    {
      Adult = 0,
      Baby = 1,
      School = 2,
      Teen = 3
    }
}
