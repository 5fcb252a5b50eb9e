/*
 * Splits a medical-history string into free-text notes and an optional trailing block that begins
 * with the ExtendedInfo header, and can rebuild that string. GetNotes takes the text before the
 * header, and GetExtendedInfo takes the text between the header and its matching closing brace.
 * SetNotesInMedicalHistory joins new notes with the current block, so the notes can change without
 * losing the block.
 */
namespace DRANOZA.Patients.StandAlone
{
    public class MedicalHistoryBlobHelper
    {
        /// <summary>
        /// The header and footer wrap the block; the header holds the block's opening brace, so
        /// brace searches start one past its index.
        /// </summary>
        private const string _ExtendedInfoHeader = "{ \"ExtendedInfo\": ";
        private const string _ExtendedInfoFooter = " }";

        public string GetNotes(string? medicalHistory)
        {
            var indexStart = medicalHistory?.IndexOf(_ExtendedInfoHeader, StringComparison.Ordinal) ?? -1;
            var result = string.Empty;

            if (medicalHistory != null)
            {
                if (indexStart >= 0)
                {
                    var indexEnd = medicalHistory.IndexOf('}', indexStart + 1);
                    var innerOpenBrace = medicalHistory.IndexOf('{', indexStart + 1);
                    while (innerOpenBrace < indexEnd)
                    {
                        indexEnd = medicalHistory.IndexOf('}', indexEnd + 1);
                        innerOpenBrace = medicalHistory.IndexOf('{', innerOpenBrace + 1);
                        if (innerOpenBrace == -1)
                        {
                            if (indexEnd >= 0)
                            {
                                break;
                            }
                            indexEnd = medicalHistory.Length;
                            break;
                        }
                    }
                    // Notes end where the header starts; a null history gives an empty string, and
                    // a history with no header is returned whole.
                    result = medicalHistory[..indexStart];
                }
                else
                {
                    result = medicalHistory;
                }
            }

            return result;
        }

        public string GetExtendedInfo(string? medicalHistory)
        {
            var extendedInfoJson = string.Empty;
            var indexStart = medicalHistory?.IndexOf(_ExtendedInfoHeader, StringComparison.Ordinal) ?? -1;

            if (indexStart >= 0 && medicalHistory != null)
            {
                var indexEnd = medicalHistory.IndexOf('}', indexStart + 1);
                var innerOpenBrace = medicalHistory.IndexOf('{', indexStart + 1);
                // Each inner '{' found before the current '}' pushes the end to the next '}', so
                // for { "ExtendedInfo": {"a":1} } the end moves from the inner close to the outer
                // one.
                while (innerOpenBrace >= 0 && innerOpenBrace < indexEnd)
                {
                    indexEnd = medicalHistory.IndexOf('}', indexEnd + 1);
                    innerOpenBrace = medicalHistory.IndexOf('{', innerOpenBrace + 1);
                    if (innerOpenBrace == -1)
                    {
                        if (indexEnd >= 0)
                        {
                            break;
                        }
                        indexEnd = medicalHistory.Length;
                        break;
                    }
                }
                // The slice starts after the header text and stops before the matched brace, so
                // neither is part of the result.
                indexStart += _ExtendedInfoHeader.Length;
                var subString = medicalHistory[indexStart..indexEnd];
                extendedInfoJson = subString;
            }

            return extendedInfoJson;
        }

        public string SetNotesInMedicalHistory(string notes, string medicalHistory)
        {
            var extendedInfoJson = GetExtendedInfo(medicalHistory);
            // An empty block is dropped, which leaves only the notes.
            if (!string.IsNullOrEmpty(extendedInfoJson))
            {
                return notes + _ExtendedInfoHeader + extendedInfoJson + _ExtendedInfoFooter;
            }
            return notes;
        }
    }
}
