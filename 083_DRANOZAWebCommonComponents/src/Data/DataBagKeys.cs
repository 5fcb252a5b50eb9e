/*
 * Constant string keys, each equal to its own member name.
 */
namespace DRANOZA.Web.CommonComponents.Data;

public static class DataBagKeys
{
    public const string Patient = "Patient";
    public const string Session = "Session";
}
