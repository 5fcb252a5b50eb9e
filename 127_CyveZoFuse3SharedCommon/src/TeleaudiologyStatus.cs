/*
 * Lists teleaudiology states with implicit values 0 to 17 in declaration order; the default value
 * is NotAvailable, not the member named Default.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public enum TeleaudiologyStatus
  {
    NotAvailable,
    RequiresLogin,
    Disabled,
    Off,
    On,
    Expired,
    Revoked,
    Undefined,
    Connected,
    InvalidLicensePLink,
    UnknownState,
    NotInSetting,
    Default,
    SiteKeyInvalid,
    SiteKeyNotAssociated,
    InvalidHI,
    SiteActiveAndAssistSelected,
    ConnectedNoTlg,
  }
}
