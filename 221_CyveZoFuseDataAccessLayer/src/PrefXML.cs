/*
 * Gathers the names of the base type attribute, the offset, value, pref, description and print
 * elements, and the rule-preference value type used in preference XML. It also holds the file
 * names of the main, user, machine, market and pediatrics default preference files.
 */
namespace CyveZo.Fuse.DataAccessLayer
{
    internal static class PrefXML
    {
        internal const string AttrBaseType = "BaseType";
        internal const string EleBaseOffset = "BaseOffset";
        internal const string EleOffset = "Offset";
        internal const string EleValues = "Values";
        internal const string ElePref = "Pref";
        internal const string EleDescription = "Description";

        internal const string ValueTypeRulePreference = "RulePreference";

        internal const string FileMainPref = "Preferences.pref";
        internal const string FileUserPref = "User.pref";
        internal const string FileMachinePref = "Machine.pref";
        internal const string FileMktPref = "Market.pref";
        internal const string PEDIATRICS_PREF = @"PediatricsDefault.pref";

        internal const string EleNamePrint="Print";

    }
}
