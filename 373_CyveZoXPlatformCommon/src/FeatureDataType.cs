namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Implicit values, so inserting a member renumbers every member after it.
	/// </summary>
	public enum FeatureDataType
	{
		None,
		Short,
		Single,
		Boolean,
		Enum,
		Int16,
		Int32,
		Int64,
		String,
		MELODY,
		StringId,
		Range,
		HIVC,
		OnOffRange,
		ToggleButton,
		EVFT,
		EVFT_PNR,
		Bool,
		Byte,
		FeatureValue,
		Int,
		IntArray,
		ShortArray,
		SignedInt,
		SmartString,
		Undefined,
		XYLStringValue,
		XYLNumericValue,
		RowCollectionString,
		Enumerated,
		EnumerationFlat,
		EnumerationList,
		EnumerationTree,
		HearingDevice,
		EnumKeyNumOptions,
		Curve,
		SoundAmpExpTPNR,
		SoundAmpExpTIER,
		STREAM,
		Choice,
		CompressionIntArray,
		StringWithIntermediateStates,
		Character,
		BOOLEAN = Boolean
	}
}
