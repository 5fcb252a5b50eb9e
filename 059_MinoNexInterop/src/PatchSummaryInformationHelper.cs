using System;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// Read-only view over the summary information of a patch package, splitting the
		/// list-valued properties on semicolons.
		/// </summary>
		public class PatchSummaryInformationHelper
		{
			private SummaryInformation _stream;

			public PatchSummaryInformationHelper(string fileName)
			{
				// Opened with update count 0, so this helper never writes back to the file.
				_stream = SummaryInformation.GetSummaryInformation(fileName, 0);
			}

			/// <summary>
			/// Subject - Category
			/// </summary>
			public string Title
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Title); }
			}

			/// <summary>
			/// String name of one or more subject categories that best describes the product.
			/// </summary>
			public string Subject
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Subject); }
			}

			/// <summary>
			/// Product/company name
			/// </summary>
			public string Author
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Author); }
			}

			/// <summary>
			/// List of semicolon separated GUIDs for the patchcodes
			/// </summary>
			public string[] Keywords
			{
				// Split keeps empty entries, so a trailing semicolon yields an empty last element;
				// a missing property throws NullReferenceException on Split.
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Keywords).Split(new char[] { ';' }); }
			}

			/// <summary>
			/// Comment describing the patch
			/// </summary>
			public string Comments
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Comments); }
			}

			/// <summary>
			/// Applicable platform(s) for the patch.
			/// <remarks>
			/// Separate count and installer version sub-fields with a semicolon. List the GUID of the original product being upgraded followed by all the GUIDs of products that are upgraded by the patch separated by a comma. If the product code is not specified in a sub-field (that is, it is missing and the sub-field is empty), all products are eligible for the upgrade. Separate the platform and supported language with semicolons. A full discussion of template formats can be found in the section discussing how to localize a digital signature for an installation package, under Template Summary.
			/// </remarks>
			/// </summary>
			public string[] Template
			{
				// Each semicolon-separated field becomes one element, for example "Intel;1033"
				// gives two entries.
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Template).Split(new char[] { ';' }); }
			}

			/// <summary>
			/// User name in the form: domain-name\user-name.
			/// </summary>
			public string[] LastSavedBy
			{
				// Split on semicolons as well, so a value without one comes back as a
				// single-element array.
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.LastSavedBy).Split(new char[] { ';' }); }
			}

			/// <summary>
			/// Package code of the installation package or the revision number of a patch package. A 32-character string in the form of a GUID (including the enclosing braces).
			/// </summary>
			public Guid RevisionNumber
			{
				// Throws when the value is empty or does not start with a GUID.
				get
				{
					string value = _stream.GetProperty<string>(Msi.SummaryInfoProperty.RevisionNumber);
					return new Guid(value.Length > 38 ? value.Substring(0, 38) : value);
				}
			}

			public DateTime CreateDateTime
			{
				get { return _stream.GetProperty<DateTime>(Msi.SummaryInfoProperty.CreateDateTime);  }
			}

			public DateTime LastSavedDateTime
			{
				get { return _stream.GetProperty<DateTime>(Msi.SummaryInfoProperty.LastSaveDateTime); }
			}

			/// <summary>
			/// The minimum required version of the Windows Installer. Defines a bit field for the minimum version of the Windows Installer required in 20th century versions of Windows, such as Windows 98 or Windows 95. Bit 0 set indicates the package can be installed in a client with version 1.0 of the Windows Installer. Bit 1 set means the package can be installed in a client with version 1.5 of the Windows Installer. Additional bit field entries not currently used should be set to zero. The characters allowed are the same as for Schema Tables, except the question mark and exclamation mark are not allowed.
			/// </summary>
			public short WordCount
			{
				// Stored as a 32-bit integer and narrowed to a short.
				get { return (short)_stream.GetProperty<int>(Msi.SummaryInfoProperty.WordCount); }
			}

			/// <summary>
			/// Creating application
			/// </summary>
			public string CreatingApplication
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.CreatingApplication); }
			}

			/// <summary>
			/// Whether the file is read-only, read-write, or read-only recommended.
			/// </summary>
			public SummaryInfoSecurity Security
			{
				get { return (SummaryInfoSecurity)_stream.GetProperty<int>(Msi.SummaryInfoProperty.Security); }
			}

			/// <summary>
			/// Code page integer value may be followed by a list of languages used within the database. See Codepages for more information.
			/// </summary>
			public short CodePage
			{
				get { return _stream.GetProperty<short>(Msi.SummaryInfoProperty.Codepage); }
			}
		}
	}
}
