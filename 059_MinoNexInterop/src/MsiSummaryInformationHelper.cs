using System;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// Read-only view over the summary information stream of an installer package; each
		/// property reads the value fresh from the open handle on every access.
		/// </summary>
		public class MsiSummaryInformationHelper
		{
			private SummaryInformation _stream;

			public MsiSummaryInformationHelper(string fileName)
			{
				// Update count 0 opens the stream read-only, so Dispose never persists anything
				// for this helper.
				_stream = SummaryInformation.GetSummaryInformation(fileName, 0);
			}

			/// <summary>
			/// Subject - Category
			/// </summary>
			public string Title
			{
				// The generic cast throws InvalidCastException if the property is absent, because
				// GetProperty returns null and the target type is checked at cast time.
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
			/// Keywords describing the package
			/// </summary>
			public string Keywords
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Keywords); }
			}

			/// <summary>
			/// Comment describing the product
			/// </summary>
			public string Comments
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Comments); }
			}

			/// <summary>
			/// The current target platform(s) and language(s)
			/// </summary>
			public string Template
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Template); }
			}

			/// <summary>
			/// The username of the last user to change the package
			/// </summary>
			public string LastSavedBy
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.LastSavedBy); }
			}

			/// <summary>
			/// Package code of the installation package or the revision number of a patch package. A 32-character string in the form of a GUID (including the enclosing braces).
			/// </summary>
			public Guid RevisionNumber
			{
				// Throws if the stored text is not a parsable GUID, and ArgumentNullException if
				// the property is empty.
				get { return new Guid(_stream.GetProperty<string>(Msi.SummaryInfoProperty.RevisionNumber)); }
			}

			public DateTime LastPrinted
			{
				// Unboxing a missing property into DateTime throws NullReferenceException rather
				// than returning a default.
				get { return _stream.GetProperty<DateTime>(Msi.SummaryInfoProperty.LastPrinted); }
			}

			public DateTime LastSaveDateTime
			{
				get { return _stream.GetProperty<DateTime>(Msi.SummaryInfoProperty.LastSaveDateTime); }
			}

			/// <summary>
			/// The minimum required version of the Windows Installer. Defines a bit field for the minimum version of the Windows Installer required in 20th century versions of Windows, such as Windows 98 or Windows 95. Bit 0 set indicates the package can be installed in a client with version 1.0 of the Windows Installer. Bit 1 set means the package can be installed in a client with version 1.5 of the Windows Installer. Additional bit field entries not currently used should be set to zero. The characters allowed are the same as for Schema Tables, except the question mark and exclamation mark are not allowed.
			/// </summary>
			public short PageCount
			{
				// The property is stored as Integer, so it is read as int and narrowed to short.
				get { return (short)_stream.GetProperty<int>(Msi.SummaryInfoProperty.PageCount); }
			}

			/// <summary>
			/// Whether source file created in long or short filename and compressed or uncompressed mode.
			/// </summary>
			public SourceFileImageType WordCount
			{
				// The property is stored as Integer, so it is read as int and narrowed to the enum.
				get { return (SourceFileImageType)_stream.GetProperty<int>(Msi.SummaryInfoProperty.WordCount); }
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
