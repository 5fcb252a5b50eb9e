/*
 * Maps a fixed set of durations to string-resource IDs and resolves them through a string service.
 * It can return the name for one chosen duration, or the whole list of name and duration pairs for
 * a selection control.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.XPlatform.Common;

using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse2.Satisfy.Models
{
    public static class SatisfyDurationOptions
    {
        private static class StringIDs
        {
            public const string s7888 = "7888", s7889 = "7889", s7890 = "7890", s7891 = "7891", s7892 = "7892",
                s7893 = "7893", s7894 = "7894", s7895 = "7895", s7896 = "7896";
        }

        private static Dictionary<int, string> _DurationStrings;

        /// <summary>
        /// Built on first read and then cached in _DurationStrings.
        /// </summary>
        private static Dictionary<int, string> DurationStrings
        {
            get
            {
                return _DurationStrings ??
                       (_DurationStrings = new Dictionary<int, string>()
                       {
                           {7, StringIDs.s7888},
                           {14,StringIDs.s7889},
                           {21,StringIDs.s7890},
                           {28, StringIDs.s7891},
                           {60, StringIDs.s7892},
                           {90, StringIDs.s7893},
                           {120, StringIDs.s7894},
                           {150, StringIDs.s7895},
                           {180, StringIDs.s7896}
                           });
            }
        }

        public static ObjectName Duration(IStringServiceManager stringService, int duration, int defaultDuration)
        {
            string name;
            // Falls back in order: the requested duration, then defaultDuration, then the first
            // dictionary entry. For example, duration 10 with default 28 resolves 28's ID, and 10
            // with default 5 resolves the first entry's ID. The second lookup can read
            // _DurationStrings directly because the DurationStrings call before it has already
            // filled the field.
            if (!DurationStrings.TryGetValue(duration, out name) && !_DurationStrings.TryGetValue(defaultDuration, out name))
                name = DurationStrings.FirstOrDefault().Value;

            // A null string service gives null instead of a name.
            return stringService?.GetString(name);
        }

		public static ObservableCollection<System.Tuple<ObjectName, int>> DurationOptions(IStringServiceManager stringService)
        {
            var options = new ObservableCollection<System.Tuple<ObjectName, int>>();

            // Each entry becomes a tuple of resolved name and duration, added in the dictionary's
            // enumeration order.
            DurationStrings.ToList().ForEach(pair => options.Add(new System.Tuple<ObjectName, int>(stringService.GetString(pair.Value), pair.Key)));

            return options;
        }
    }
}
