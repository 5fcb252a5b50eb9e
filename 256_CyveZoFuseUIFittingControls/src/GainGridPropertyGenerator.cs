/*
 * Turns a handle count into its frequency list and builds grid properties for design time. Only
 * counts with a defined frequency table are accepted; any other count logs an error and throws.
 */
using System.Collections.Generic;

using CyveZo.Fuse.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.FittingControls
{
    internal class GainGridPropertyGenerator
    {   
        /// <summary>
        /// Picks the frequency table for a supported handle count: 2, 3, 4, 6, 7, 8, 9, 10, 12, 14
        /// or 17. The values are copied into a new list, so callers can change it without touching
        /// the tables. Any other count, such as 5, is logged and throws.
        /// </summary>
        public static List<double> GetFrequencyList(int numberOfHandles)
        {
            List<double> frequencies = new List<double>();

            switch (numberOfHandles)
            {
                case 17:
                    frequencies.AddRange(HandlesConstants.SeventeenHandleFrequencies);
                    break;
                case 14:
                    frequencies.AddRange(HandlesConstants.FourteenHandleFrequencies);
                    break;
                case 12:
                    frequencies.AddRange(HandlesConstants.TwelveHandleFrequencies);
                    break;
                case 10:
                    frequencies.AddRange(HandlesConstants.TenHandleFrequencies);
                    break;
                case 9:
                    frequencies.AddRange(HandlesConstants.NineHandleFrequencies);
                    break;
                case 8:
                    frequencies.AddRange(HandlesConstants.EightHandleFrequencies);
                    break;
                case 7:
                    frequencies.AddRange(HandlesConstants.SevenHandleFrequencies);
                    break;
                case 6:
                    frequencies.AddRange(HandlesConstants.SixHandleFrequencies);
                    break;
                case 4:
                    frequencies.AddRange(HandlesConstants.FourHandleFrequencies);
                    break;
                case 3:
                    frequencies.AddRange(HandlesConstants.ThreeHandleFrequencies);
                    break;
                case 2:
                    frequencies.AddRange(HandlesConstants.TwoHandleFrequencies);
                    break;
                default:
                    Logger.LogData("Error:  requested number of handle is not defined", false);

                    throw new System.Exception(numberOfHandles + " as number of handles is not defined!");
            }

            return frequencies;
        }     

        /// <summary>
        /// Builds fixed design-time properties: five row titles, CR and MPO on, and the frequencies
        /// for the handle count. Every other property keeps its default. With five titles,
        /// RowsCount is 6. An unsupported count throws from GetFrequencyList.
        /// </summary>
        public GainGridProperties GetGainGridDesignTimeProperty(int numberOfHandles)
        {
            this.GetDesignTimeStringList(GetFrequencyList(numberOfHandles));

            List<string> rowTitles = new List<string> { "50", "65", "80", "CR", "MPO" };

            return new GainGridProperties
                {
                    HasCR = true,
                    HasMPO = true,
                    Frequencies = GetFrequencyList(numberOfHandles),
                    RowTitles = rowTitles,
                };
        }

        /// <summary>
        /// Formats frequencies as short labels. Values of 1000 or more are divided by 1000 and
        /// suffixed with K, so 2000 gives "2K" and 1500 gives "1.5K" (using the current culture's
        /// decimal separator), while 250 stays "250".
        /// </summary>
        private List<string> GetDesignTimeStringList(List<double> frequencies)
        {
            List<string> stringfrequencies = new List<string>();

            foreach (var item in frequencies)
            {
                string newString = string.Empty;

                if (item >= 1000)
                {
                    newString = (item / 1000).ToString() + "K";
                }
                else
                {
                    newString = item.ToString();
                }

                stringfrequencies.Add(newString);
            }

            return stringfrequencies;
        }
    }
}
