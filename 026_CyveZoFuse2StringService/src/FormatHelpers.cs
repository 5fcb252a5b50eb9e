using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace CyveZo.Fuse2.StringService
{
    /// <summary>
    /// Formats strings from ObjectName arguments and remembers which string IDs made up each
    /// result. It does this under synthetic negative IDs so Strings() can later recover the parts.
    /// </summary>
    internal class FormatHelpers
    {
        #region Private Members

        private IStringServiceManager _StringManager;

        /// <summary>
        /// Synthetic IDs count down from -10: -10, -11, -12, and so on. IDs from -9 to 0 are never
        /// given out here.
        /// </summary>
        private const long _FirstIndex = -10;  // To avoid collision with _LocalIndex in PortableCSharpTranslation

        // For formatting strings, since we depend on iterative numbers, and we cannot have failed attempts result in a jump in
        // the numbers (which would cause us to locate the wrong string), we need something  that fits the following criteria:
        // 1. Iterative, since using the string to generate an int will end up with collisions.
        // 2. Cannot be confused with valid iterative string index numbers.
        // Therefore we use small negative numbers. We MUST use 64-bit LONG here, since ObjectName uses 64-bit LONG for StringID!
        private const long _MaxSpecialFormatValue = 9999; // IEC60878 uses stringID >= 9000 for IEC60878 and 9500 for UI strings (not UI translations), so pick something higher for now.

        private System.Collections.Generic.Dictionary<long, string> _FormattedStrings;
        /// <summary>
        /// Maps each synthetic ID to a comma-separated list of the string IDs it came from. Entries
        /// are never removed.
        /// </summary>
        private System.Collections.Generic.Dictionary<long, string> FormattedStrings
        {
            get
            {
                if (_FormattedStrings == null)
                {
                    _FormattedStrings = new Dictionary<long, string>();
                }

                return _FormattedStrings;
            }
        }
        #endregion Private Members

        #region Public Methods

        public FormatHelpers(IStringServiceManager stringManager)
        {
            _StringManager = stringManager;
        }

        /// <summary>
         /// Formats a string using the variables given.
         /// <para>Please make sure to use ObjectName objects.
         /// If one of the variables has already been translated to a string, its
         /// .StringValue should be translated *before* being passed to GetString.
         /// The ObjectName object will be translated automatically.</para>
        /// <para>The returned value is either the original string or a new string.</para>
         /// </summary>
        public ObjectName GetString(params object[] args)
        {
            return GetFormattedString(CultureInfo.CurrentCulture, args);
        }

        public List<ObjectName> Strings(long id)
        {
            List<ObjectName> strings = null;
            // A positive id is a plain string ID. From -9 to 0 the id matches neither branch, so
            // the result is null.
            if (id > 0)
            {
                var s = _StringManager.GetString(id.ToString(CultureInfo.InvariantCulture));
                if (s != null)
                {
                    strings = new List<ObjectName>()
                            {
                                s
                            };
                }
            }
            else if (id <= _FirstIndex)
            {
                string value = null;
                FormattedStrings.TryGetValue(id, out value);
                if (!string.IsNullOrEmpty(value))
                {
                    // Each part goes back through GetString as text. This means a 5-digit padded
                    // part such as "00042" is parsed the same way as "42".
                    string[] stringIds = value.Split(',');
                    if (stringIds.Length > 0)
                    {
                        strings = new List<ObjectName>();
                        foreach (string stringId in stringIds)
                        {
                            var s = _StringManager.GetString(stringId);
                            // Parts that do not resolve to a positive string ID are dropped
                            // silently. The list can therefore be shorter than the stored one, or
                            // empty.
                            if (s?.StringID > 0)
                            {
                                strings.Add(s);
                            }
                        }
                    }
                }
            }
            return strings;
        }
        #endregion Public Methods

        /// <summary>
        /// Adds a set of string IDs to the formatted strings cache.
        /// </summary>
        /// <param name="stringIds"></param>
        /// <returns>The ID of the formatted string containing the descriptions.</returns>
        private long AddFormattedString(string stringIds)
        {
            long id = 0;
            if (!string.IsNullOrEmpty(stringIds))
            {
                // If the same ID list was stored before, its existing synthetic ID is reused, so
                // repeated formatting does not grow the map.
                var existingFormattedString = FormattedStrings.FirstOrDefault(pair => pair.Value == stringIds);
                // When nothing matches, FirstOrDefault gives a default pair whose Value is null.
                // Since stringIds is non-empty here, the test fails.
                if (existingFormattedString.Value == stringIds)
                {
                    id = existingFormattedString.Key;
                }
                else
                {
                    // The next ID is one below the last added key. This relies on the Dictionary
                    // keeping insertion order, which holds because entries are only ever added.
                    // For example, after -10 and -11 the next ID is -11 - 1 = -12.
                    id = FormattedStrings.Any() ? FormattedStrings.Last().Key - 1 : _FirstIndex;
                    FormattedStrings.Add(id, stringIds);
                }
            }
            return id;
        }

        private ObjectName GetFormattedString(CultureInfo culture, params object[] args)
        {
            StringBuilder stringIds = new StringBuilder();

            int l = args.Length;
            // Calling with no arguments yields null rather than an empty ObjectName.
            if (l == 0)
            {
                return null;
            }

            string strFormat;
            ObjectName strFormatObjName = args[0] as ObjectName;
            if (strFormatObjName != null)
            {
                if (l == 1)
                {
                    return strFormatObjName;  // We don't need to do anything to return the value
                }

                strFormat = strFormatObjName.StringValue;
                // IDs above 9999 are written as they are, while 1 to 9999 are padded to 5 digits,
                // so 42 becomes "00042". IDs of 0 or less are not recorded.
                if (strFormatObjName.StringID > _MaxSpecialFormatValue)
                {
                    stringIds.Append(strFormatObjName.StringID + ",");
                }
                else if (strFormatObjName.StringID > 0)
                {
                    stringIds.Append(strFormatObjName.StringID.ToString("D5") + ",");
                }
            }
            else
            {
                // When the format argument is a plain value rather than an ObjectName, its ID is 0
                // and it is not tracked.
                strFormat = args[0]?.ToString() ?? string.Empty;
                if (l == 1)
                {
                    return new ObjectName(0, strFormat);
                }
            }

            ObjectName strArg = null;
            // l is reduced by one here, so from now on it counts only the arguments after the
            // format.
            object[] vntArgs = new object[l -= 1];
            for (int i = 0; i < l; i++)
            {
                strArg = args[i + 1] as ObjectName;
                if (strArg != null)
                {
                    vntArgs[i] = strArg.StringValue;
                    if (strArg.StringID > _MaxSpecialFormatValue)
                    {
                        stringIds.Append(strArg.StringID + ",");
                    }
                    else if (strArg.StringID > 0)
                    {
                        stringIds.Append(strArg.StringID.ToString("D5") + ",");
                    }
                }
                else
                {
                    vntArgs[i] = args[i + 1];
                }
            }

            string strResult = string.Empty;
            // string.Format is used only when the format contains a numbered placeholder. Otherwise the arguments
            // are appended directly and the result is trimmed, which drops any leading and
            // trailing whitespace.
            if (Regex.IsMatch(strFormat, @"\{\d+\s*[,:}]"))
            {
                strResult = string.Format(culture, strFormat, vntArgs);
            }
            else
            {
                StringBuilder strBuilder = new StringBuilder(strFormat);
                foreach (object vntArg in vntArgs)
                {
                    strBuilder.Append(Convert.ToString(vntArg, culture));
                }
                strResult = strBuilder.ToString().Trim();
            }

            long id = 0;
            if (stringIds.Length > 0)
            {
                // Drops the trailing comma that each Append leaves, for example "123,00042,"
                // becomes "123,00042".
                stringIds.Remove(stringIds.Length - 1, 1);
                id = AddFormattedString(stringIds.ToString());
            }

            ObjectName returnOn = new ObjectName(id, strResult);

            // The result keeps the translation state of the format string. A plain-text format
            // gives an empty state.
            returnOn.State = strFormatObjName?.State ?? string.Empty;

            return returnOn;
        }
    }
}
