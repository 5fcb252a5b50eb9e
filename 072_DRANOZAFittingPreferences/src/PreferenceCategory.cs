/*
 * Internal enum of preference categories; None is the default value.
 */
namespace DRANOZA.Fitting.Preferences
{
    internal enum PreferenceCategory
    {
        None,
        Market,
        Machine,
        User
    }
}
