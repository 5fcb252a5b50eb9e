/*
 * Dialog outcomes with fixed explicit numbers; default(DialogResult) is Ok.
 */
namespace DRANOZA.Web.CommonComponents;
public enum DialogResult
{
    Ok = 0,
    Cancel = 1,
    Yes = 2,
    No = 3,
    Continue = 4,
    Dismissed = 5,
}
