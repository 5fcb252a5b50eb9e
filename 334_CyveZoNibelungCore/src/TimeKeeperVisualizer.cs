/*
 * Renders a TimeKeeper's records as an aligned table of names and elapsed times with a TOTAL
 * footer, either as a string or directly on the console. ToString and ShowMarked both materialize
 * the records once, stream the record lines from IterateForDisplay and then read the footer from
 * GetOutputFooter. While IterateForDisplay is enumerated it stores the column format, the widest
 * line and the total in fields, so the footer is only correct after every record line has been
 * consumed. ShowMarked also highlights in yellow the single record that FindWorst picks as the
 * slowest.
 */
namespace CyveZo.Nibelung.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text;
    using static System.Environment;

    [ExcludeFromCodeCoverage]
    internal class TimeKeeperVisualizer
    {
        private readonly TimeKeeper _timeKeeper;
        private const string TimeFormatString1 = "s's 'fff'ms'";
        private const string TimeFormatString2 = "m'm 's's 'fff'ms'";
        /// <summary>
        /// These fields are filled by IterateForDisplay and read by GetOutputFooter, and each new
        /// enumeration resets them.
        /// </summary>
        private int _iterateMaxLineLength;
        private string? _iterateFormatStr;
        private TimeSpan _iterateTotalTime;

        /// <summary>
        /// Indentation placed before every table line, including the TOTAL line.
        /// </summary>
        public string Prefix { get; set; }

        public TimeKeeperVisualizer(TimeKeeper timeKeeper)
        {
            if (timeKeeper == null)
            {
                throw new ArgumentNullException(nameof(timeKeeper));
            }

            _timeKeeper = timeKeeper;
            Prefix = "  ";
        }

        public void Show(string title)
        {
            title = string.IsNullOrEmpty(title)
                ? "timings"
                : title;

            // Passing this makes the formatter call ToString, which builds the whole table and its
            // footer.
            Console.WriteLine("{0}:\n{1}", title, this);
        }

        public void ShowMarked(string title)
        {
            title = string.IsNullOrEmpty(title)
                ? "timings"
                : title;

            Console.WriteLine("{0}:", title);

            // The list is materialized once so that FindWorst's index and the display loop's
            // counter refer to the same records.
            var data = _timeKeeper.IterateResults().ToList();

            var idx = FindWorst(data);
            var i = 0;
            // The original colour is saved so that only the highlighted line changes colour.
            var fg = Console.ForegroundColor;

            foreach (var line in IterateForDisplay(data))
            {
                if (i == idx)
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                }

                Console.WriteLine(line);

                if (i == idx)
                {
                    Console.ForegroundColor = fg;
                }

                i++;
            }

            // The footer is written only after the loop has fully enumerated the record lines,
            // because that enumeration sets the fields the footer reads.
            foreach (var footer in GetOutputFooter())
            {
                Console.WriteLine(footer);
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            var iterateResults = _timeKeeper.IterateResults();
            var data = iterateResults.ToList();

            foreach (var line in IterateForDisplay(data))
            {
                sb.AppendLine(line);
            }

            foreach (var footer in GetOutputFooter())
            {
                sb.AppendLine(footer);
            }

            return sb.ToString();
        }

        private IEnumerable<string> IterateForDisplay(IReadOnlyList<TimeKeeper.TimeRecord> records)
        {
            // Max throws on an empty list, so at least one record is required; the longest name
            // sets the width of the left-aligned name column.
            var maxNameLength = records.Max(r => r.Name.Length);
            // Only records flagged IncludeInTotal count towards the total, though every record is
            // still listed.
            _iterateTotalTime = records.Where(tr => tr.IncludeInTotal)
                                       .Aggregate(TimeSpan.Zero, (current, tr) => current + tr.Elapsed);
            // With a longest name of 7, for example, this becomes Prefix followed by {0,-7} : {1},
            // and the same format lays out the TOTAL line.
            _iterateFormatStr = Prefix + "{0,-" + maxNameLength + "} : {1}";
            _iterateMaxLineLength = 0;

            foreach (var r in records)
            {
                // A record that is still running has no final elapsed time, so fixed text is shown
                // instead.
                string elapsed = r.IsRunning
                                     ? "Still running!"
                                     : r.Elapsed.ToString(GetFormatStringForTimeSpan(r.Elapsed));

                var line = string.Format(_iterateFormatStr, r.Name, elapsed);
                _iterateMaxLineLength = Math.Max(_iterateMaxLineLength, line.Length);

                yield return line;
            }
        }

        /// <summary>
        /// Returns the index of the single largest Elapsed among IncludeInTotal records, or -1 for
        /// no highlight; for example, elapsed values of 3s, 5s and 5s give -1 because of the tie.
        /// </summary>
        private static int FindWorst(IReadOnlyList<TimeKeeper.TimeRecord> records)
        {
            // if there's only one record, that's the max
            if (records.Count(r => r.IncludeInTotal) < 2)
            {
                return -1;
            }

            var records1 = records;

            // Indices are paired with records before filtering, so the result is a position in the
            // full list and matches the counter in ShowMarked.
            var idx = records1.Select((r, i) => new {value = r, index = i})
                              .Where(r => r.value.IncludeInTotal)
                              .OrderByDescending(i => i.value.Elapsed)
                              .First()
                              .index;

            // if there's another one matching it, no max
            var worstElasped = records[idx].Elapsed;
            if (records.Count(r => r.IncludeInTotal && r.Elapsed == worstElasped) > 1)
            {
                return -1;
            }

            return idx;
        }

        private IEnumerable<string> GetOutputFooter()
        {
            // A dash rule as wide as the widest record line seen during enumeration.
            yield return string.Format(new string('-', _iterateMaxLineLength));
            yield return string.Format(_iterateFormatStr!, "TOTAL", _iterateTotalTime.ToString(GetFormatStringForTimeSpan(_iterateTotalTime)));
            yield return NewLine;
        }

        /// <summary>
        /// Uses the format with minutes whenever TotalMinutes is positive, and the seconds-only
        /// format otherwise.
        /// </summary>
        private static string GetFormatStringForTimeSpan(TimeSpan ts) =>
            ts.TotalMinutes > 0.0
                ? TimeFormatString2
                : TimeFormatString1;
    }
}
