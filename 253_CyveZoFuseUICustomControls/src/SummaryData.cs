/*
 * Builds the text pieces of an ADL usage summary for one product's ear side. It fetches that
 * side's ADLData from the session. Only when data exists does it fill the title, value and unit
 * for total use time and for average use per day, plus the start date. Total use time is filled
 * only when the "ADLTotalUseTime" parameter is present. The other titles are localized through the
 * config's string service. Without data, every property stays null.
 */
using CyveZo.Fuse.ADLDataManager;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class SummaryData
    {
        public SummaryData(ActiveProduct ap, Domain.Interfaces.ISession session, Config.IConfigMan configMan)
        {
            // ap must not be null, because its EarSide is read before any check.
            ADLData lvA = ADLDataHelper.GetADLData(ap.EarSide, session);
            
            if (lvA != null)
            {
                // TOTAL USE TIME

                if (lvA.Parameters.ContainsKey("ADLTotalUseTime"))
                {
                    var lvTotalUseTime = lvA.Parameters["ADLTotalUseTime"];

                    var lvValueString = lvTotalUseTime.Name;
                    // The colon check makes sure the title ends with a separator without doubling
                    // one. For example, "Total Use Time" becomes "Total Use Time: ", while "Total
                    // Use Time:" is left unchanged.
                    if (!lvValueString.StringValue.Contains(":"))
                        lvValueString.StringValue = lvValueString.StringValue + ": ";
                    TotalUseTimeTitle = lvValueString;
                    // The trailing space separates the number from the unit label shown after it.
                    TotalUseTimeData = lvA.TotalUsageHours.ToString() + " ";
                    TotalUseTimeLabel = lvTotalUseTime.YLabel;
                }

                // AVERAGE USE TIME PER DAY

                Library.StringService.IStringServiceManager ssm = configMan.StrServiceManager;
                AvgUseTimePerDayTitle = ssm.GetString(LocalStrings.AvgUseTimePerDay);
                AvgUseTimePerDayData = lvA.UseTimePerDay.ToString() + " ";
                AvgUseTimePerDayLabel = ssm.GetString(LocalStrings.Hours);

                // START TIME

                StartTimeTitle = ssm.GetString(LocalStrings.Since);
                // ToShortDateString formats the date using the current culture.
                StartTimeData = lvA.ADLResetDate.ToShortDateString();

            }

        }

        public ObjectName TotalUseTimeTitle { get; set; }
        public string TotalUseTimeData { get; set; }
        public ObjectName TotalUseTimeLabel { get; set; }
        public ObjectName AvgUseTimePerDayTitle { get; set; }
        public string AvgUseTimePerDayData { get; set; }
        public ObjectName AvgUseTimePerDayLabel { get; set; }
        public ObjectName StartTimeTitle { get; set; }
        public string StartTimeData { get; set; }
        /// <summary>
        /// String-service ids used for the localized titles and the hours label.
        /// </summary>
        class LocalStrings
        {
            public const string AvgUseTimePerDay = "3995";
            public const string Since = "3996";
            public const string Hours = "1890";
        }
    }
}
