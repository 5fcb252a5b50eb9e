/*
 * String constants for preference file names, a market data directory, and names used as keys
 * within preference data.
 */
namespace CyveZo.Fuse2.FSNotify.Support;

internal static class PrefXML
{
	public const string FileUserPref = "User.pref";

	public const string FileMachinePref = "Machine2.pref";

	public const string FileMktPref = "market.pref";

	/// <summary>
	/// Relative path with a backslash separator, so it follows Windows path form.
	/// </summary>
	public const string FileMktPrefDir = "Data\\Market";

	public const string PREF = "Pref";

	public const string PREFERENCES = "Preferences";

	public const string LANGUAGE = "Language";

	public const string TIMER_INTERVAL_MINUTES = "TimerIntervalMinutes";

	public const string ID = "ID";

	public const string VALUE = "Value";

	public const string VALUES = "Values";

	public const string DEFAULT_VALUE = "DefaultValue";

	public const string NAME = "Name";

	public const string DEFAULTLANGUAGE = "DefaultLanguage";

	public const string LAST_TIME_WEBUPDATE_POLLED = "LastTimeWebUpdatePolled";

	public const string WEBUPDATE_TIMER_INTERVAL_DAYS = "WebUpdateTimerIntervalDays";
}
