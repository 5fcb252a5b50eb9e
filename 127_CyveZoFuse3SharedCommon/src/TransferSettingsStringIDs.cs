/*
 * Three digit-string constants for transfer labels, none of which reuse a StringIDs value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public static class TransferSettingsStringIDs
  {
    public const string TransferRight = "7652";
    public const string TransferLeft = "7653";
    public const string Transfer = "7806";
  }
}
