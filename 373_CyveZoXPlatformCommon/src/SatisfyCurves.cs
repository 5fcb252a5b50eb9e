namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Implicit values, so inserting a member renumbers every member after it.
	/// </summary>
	public enum SatisfyCurves
	{
		Start,
		Current,
		EndNone,
		Initial = Start,
		CurrentCurves = Current,
		Responses = EndNone,
		Fold = EndNone,
		OriginalGain = Start,
		StartPointValues = Start,
		TooSoftCurve = Start,
		CalculatedGain = Current,
		CurrentValues = Current,
		TargetGain = EndNone,
		EndPointValues = EndNone,
		TooLoudCurve = EndNone
	}
}
