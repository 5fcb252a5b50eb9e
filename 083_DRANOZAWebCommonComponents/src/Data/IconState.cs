/*
 * Three icon states; None is first, so it is the default value.
 */
namespace DRANOZA.Web.CommonComponents.Data;

public enum IconState
{
    None,
    Warning,
    Error,
}
