namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Explicit values keep stored numbers stable; Undefined (0) is the default value.
	/// </summary>
	public enum PatientType
	{
		Undefined = 0,

		/// <summary>
		/// The user of the patient database has created the patient in running mode
		/// </summary>
		StandAlone = 1,

		/// <summary>
		/// The user of the patient database has imported the patient through Noah
		/// </summary>
		Noah = 2,

		/// <summary>
		/// The user of the patient database has imported the patient through XML file
		/// </summary>
		Xml = 3,

		/// <summary>
		/// The patient comes with a trial kit and is not yet in the patient database
		/// </summary>
		TrialKit = 4
	}
}
