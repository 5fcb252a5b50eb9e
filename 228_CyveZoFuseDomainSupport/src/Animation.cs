/*
 * Stores animation file names for wired and wireless connection states and for long or short, up
 * or down button presses, each with an enabled and a disabled variant, plus one dome animation
 * full file name. Callers set a name either directly through a property or through a SetAnimation
 * overload, which maps an enum value to the matching property. Nothing here checks the strings or
 * touches files; the class only holds values.
 */
namespace CyveZo.Fuse.DomainSupport
{

	public class Animation
	{
		#region enum
		/// <summary>
		/// Each named member except Undefined selects one of the four connection file names in
		/// SetAnimation(ConnectionAnimationTypes, string); Undefined is 0, so a default-initialized
		/// value selects no field.
		/// </summary>
		public enum ConnectionAnimationTypes
		{
			Undefined = 0,
			WiredAnimation,
			WiredDisabledAnimation,
			WirelessAnimation,
			WirelessDisabledAnimation,
		}

		/// <summary>
		/// After Undefined the members take the values 1 through 8; SetAnimation matches by member
		/// name, so reordering them here would not change which field is set.
		/// </summary>
		public enum MultiButtonAnimationTypes
		{
			Undefined = 0,
			LongDownAnimation,
			LongDownDisabledAnimation,
			LongUpAnimation,
			LongUpDisabledAnimation,
			ShortDownAnimation,
			ShortDownDisabledAnimation,
			ShortUpAnimation,
			ShortUpDisabledAnimation,
		}
		#endregion

		#region fields
		/// <summary>
		/// These three fields start as string.Empty, while the fields below start as null, so
		/// reading an unset property gives either value depending on which one it is.
		/// </summary>
		string _WiredAnimationFileName = string.Empty;			// no "standard" value
		string _WiredDisabledAnimationFileName = string.Empty;	// no "standard" value
		string _WirelessAnimationFileName = string.Empty;		// no "standard" value
		string _WirelessDisabledAnimationFileName;	// no "standard" value
		string _LongUpAnimationFileName;			// no "standard" value
		string _LongUpDisabledAnimationFileName;		// no "standard" value
		string _LongDownAnimationFileName;			// no "standard" value
		string _LongDownDisabledAnimationFileName;	// no "standard" value
		string _ShortUpAnimationFileName;			// no "standard" value
		string _ShortUpDisabledAnimationFileName;	// no "standard" value
		string _ShortDownAnimationFileName;			// no "standard" value
		string _ShortDownDisabledAnimationFileName;	// no "standard" value
		/// <summary>
		/// No enum member routes to this field; it can only be set through
		/// DomeAnimationFullFileName.
		/// </summary>
		string _DomeAnimationFullFileName;			// no "standard" value
		#endregion

		#region properties
		/// <summary>
		/// Like every property below, this stores and returns the value exactly as given, accepting
		/// null or empty strings.
		/// </summary>
		public string WiredAnimationFileName
		{
			get { return _WiredAnimationFileName; }
			set { _WiredAnimationFileName = value; }
		}

		public string WiredDisabledAnimationFileName
		{
			get { return _WiredDisabledAnimationFileName; }
			set { _WiredDisabledAnimationFileName = value; }
		}

		public string WirelessAnimationFileName
		{
			get { return _WirelessAnimationFileName; }
			set { _WirelessAnimationFileName = value; }
		}
		public string WirelessDisabledAnimationFileName
		{
			get { return _WirelessDisabledAnimationFileName; }
			set { _WirelessDisabledAnimationFileName = value; }
		}

		public string LongUpAnimationFileName
		{
			get { return _LongUpAnimationFileName; }
			set { _LongUpAnimationFileName = value; }
		}
		public string LongUpDisabledAnimationFileName
		{
			get { return _LongUpDisabledAnimationFileName; }
			set { _LongUpDisabledAnimationFileName = value; }
		}

		public string LongDownAnimationFileName
		{
			get { return _LongDownAnimationFileName; }
			set { _LongDownAnimationFileName = value; }
		}

		public string LongDownDisabledAnimationFileName
		{
			get { return _LongDownDisabledAnimationFileName; }
			set { _LongDownDisabledAnimationFileName = value; }
		}

		public string ShortUpAnimationFileName
		{
			get { return _ShortUpAnimationFileName; }
			set { _ShortUpAnimationFileName = value; }
		}

		public string ShortUpDisabledAnimationFileName
		{
			get { return _ShortUpDisabledAnimationFileName; }
			set { _ShortUpDisabledAnimationFileName = value; }
		}

		public string ShortDownAnimationFileName
		{
			get { return _ShortDownAnimationFileName; }
			set { _ShortDownAnimationFileName = value; }
		}
		public string ShortDownDisabledAnimationFileName
		{
			get { return _ShortDownDisabledAnimationFileName; }
			set { _ShortDownDisabledAnimationFileName = value; }
		}
		public string DomeAnimationFullFileName
		{
			get { return _DomeAnimationFullFileName; }
			set { _DomeAnimationFullFileName = value; }
		}
		#endregion

		#region method
		/// <summary>
		/// Undefined, or an integer cast to the enum with no matching case, falls out of the switch
		/// and leaves all fields unchanged; for example
		/// SetAnimation(ConnectionAnimationTypes.Undefined, "x") does nothing.
		/// </summary>
		public void SetAnimation(ConnectionAnimationTypes type, string value)
		{
			switch (type)
			{
				case ConnectionAnimationTypes.WiredAnimation:
					WiredAnimationFileName = value;
					break;
				case ConnectionAnimationTypes.WiredDisabledAnimation:
					WiredDisabledAnimationFileName = value;
					break;
				case ConnectionAnimationTypes.WirelessAnimation:
					WirelessAnimationFileName = value;
					break;
				case ConnectionAnimationTypes.WirelessDisabledAnimation:
					WirelessDisabledAnimationFileName = value;
					break;
			}
		}
		/// <summary>
		/// Assigns through the properties, the same path a direct property set takes; an unmatched
		/// value such as MultiButtonAnimationTypes.Undefined changes nothing.
		/// </summary>
		public void SetAnimation(MultiButtonAnimationTypes type, string value)
		{
			switch (type)
			{
				case MultiButtonAnimationTypes.LongDownAnimation:
					LongDownAnimationFileName = value;
					break;
				case MultiButtonAnimationTypes.LongDownDisabledAnimation:
					LongDownDisabledAnimationFileName = value;
					break;
				case MultiButtonAnimationTypes.LongUpAnimation:
					LongUpAnimationFileName = value;
					break;
				case MultiButtonAnimationTypes.LongUpDisabledAnimation:
					LongUpDisabledAnimationFileName = value;
					break;
				case MultiButtonAnimationTypes.ShortDownAnimation:
					ShortDownAnimationFileName = value;
					break;
				case MultiButtonAnimationTypes.ShortDownDisabledAnimation:
					ShortDownDisabledAnimationFileName = value;
					break;
				case MultiButtonAnimationTypes.ShortUpAnimation:
					ShortUpAnimationFileName = value;
					break;
				case MultiButtonAnimationTypes.ShortUpDisabledAnimation:
					ShortUpDisabledAnimationFileName = value;
					break;
			}
		}
		#endregion
	}
}
