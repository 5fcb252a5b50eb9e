using System;
using System.Collections.Generic;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// Read-only view over the summary information of a transform file; Template and
		/// RevisionNumber are parsed into arrays.
		/// </summary>
		public class TransformSummaryInformationHelper
		{
			private SummaryInformation _stream;

			public TransformSummaryInformationHelper(string fileName)
			{
				// Update count 0 keeps the stream read-only.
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
			/// REQUIRED.
			/// String name of one or more subject categories that best describes the product.
			/// </summary>
			public string Subject
			{
				get { return _stream.GetProperty<string>(Msi.SummaryInfoProperty.Subject); }
			}

			/// <summary>
			/// REQUIRED. 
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
			/// REQUIRED. 
			/// The current target platform(s) and language (s). 
			/// Note that for patch transforms and patch packages the optional fourth portion of the Upgraded Image Schema is the list of upgraded image GUIDs. 
			/// </summary>
			public string[] Template
			{
				get
				{
					var values = _stream.GetProperty<string>(Msi.SummaryInfoProperty.Template).Split(new char[] { ';' });

					// The upper 16 bits of CharacterCount hold the validation flags; for example
					// 0x00010005 gives 0x0001 after the shift and mask.
					var validation = (TransformValidation)((CharacterCount >> 16) & 0xFFFF);
					// When the language flag is set, every Template field is returned unchanged.
					if ((validation & TransformValidation.Language) == TransformValidation.Language)
					{
						return values;
					}
					else
					{
						// If the transform language bit is disabled, then the transform can be applied to any language. 
						// In this case, the only value in the list should be the target platform.
						return (new string[] { values[0] });
					}
				}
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
			public string[] RevisionNumber
			{
				get
				{
					List<string> list = new List<string>();
					string input = _stream.GetProperty<string>(Msi.SummaryInfoProperty.RevisionNumber);
					var values = input.Split(new char[] { ';' });

					// Fewer than three semicolon-separated parts returns null instead of an array,
					// so callers must check for null.
					if (values.Length < 3)
					{
						return null;
					}

					foreach (string value in values)
					{
						// A part that carries a brace-enclosed GUID followed by more text is cut
						// into the GUID and the remainder.
						int pos = value.IndexOf('}');
						// IndexOf returns -1 when there is no brace, which makes Substring(0, 0)
						// add an empty string followed by the whole part.
						if (pos != value.Length - 1)
						{
							list.Add(value.Substring(0, pos + 1));
							// For "{A}1.0" this adds "{A}" and then "1.0"; a part ending in the
							// brace is added whole.
							list.Add(value.Substring(pos + 1, value.Length - (pos + 1)));
						}
						else
						{
							list.Add(value);
						}
					}

					return list.ToArray();
				}
			}

			/// <summary>
			/// Time and date of the transform creation
			/// </summary>
			public DateTime CreateDateTime
			{
				get { return _stream.GetProperty<DateTime>(Msi.SummaryInfoProperty.CreateDateTime); }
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
				get { return (short)_stream.GetProperty<int>(Msi.SummaryInfoProperty.PageCount); }
			}

			/// <summary>
			/// Determines which transform validation and error conditions cause the Windows Installer to stop applying the transform. Added in 1.1.
			/// </summary>
			public int CharacterCount
			{
				// Read as int, so the stored type must be Integer or the unbox throws.
				get { return _stream.GetProperty<int>(Msi.SummaryInfoProperty.CharacterCount); }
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
