using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Helper functions to convert different data structures to other data structures needed by other modules.
    /// </summary>
    public static class DataConversions
    {
        /// <summary>
        /// Convert double precison two dimensional array to a List of CalibrationData structures.
        /// </summary>
        /// <param name="data">Double precision two dimensional array of valor values</param>
        /// <returns>A List of CalibrationData whith each value set to the string representation 
        /// of a given line from the original two dimensional array</returns>
        public static List<CalibrationData> ConvertData(this double[,] data)
        {
            // Null input yields an empty list, not null.
            List<CalibrationData> calibrationDatas = new List<CalibrationData>();
            if (data != null)
            {
                // Each row becomes one CalibrationData whose index is the row number and whose
                // value holds the columns joined by commas.
                int lenghtFirstDimension = data.GetLength(0);
                int lenghtSecondDimension = data.GetLength(1);
                for (int i = 0; i < lenghtFirstDimension; i++)
                {
                    StringBuilder line = new StringBuilder(string.Empty);
                    for (int j = 0; j < lenghtSecondDimension; j++)
                    {
                        if (j == lenghtSecondDimension - 1)
                        {
                            // The format uses the invariant culture, matching the reader, which
                            // parses with the invariant culture.
                            line.AppendFormat(CultureInfo.InvariantCulture, "{0}", data[i, j]);
                        }
                        else
                        {
                            line.AppendFormat(CultureInfo.InvariantCulture, "{0},", data[i, j]);
                        }
                    }
                    CalibrationData calibrationData = new CalibrationData(i, line.ToString());
                    calibrationDatas.Add(calibrationData);
                }
            }
            return calibrationDatas;
        }

        /// <summary>
        /// Convert a List of CalibrationData structures to a double precision two dimensional array of values.
        /// </summary>
        /// <param name="datas">List of CalibrationData with each value storing the data for a row in the two dimensional array</param>
        /// <returns>A double precision two dimensional array of values from the CalibrationData passed in.</returns>
        public static double[,] ConvertData(this List<CalibrationData> datas)
        {
            if ((datas == null) || (datas.Count == 0))
            {
                return null;
            }
            
            //assuming than the number of value on the first line is similar to all the others
            int lengthFirstDimension = datas.Count;
            // The column count comes from the first entry only. Shorter later rows throw while
            // indexing, and extra values are ignored.
            int lengthSecondDimension = -1;
            CalibrationData firstData = datas[0];
            if (firstData != null)
            {
                string[] value = firstData.Value.Split(',');
                lengthSecondDimension = value.Length;
            }
            
            double[,] converted = null;

            if (lengthFirstDimension > 0 && lengthSecondDimension > 0)
            {
                converted = new double[lengthFirstDimension, lengthSecondDimension];

                foreach (CalibrationData data in datas)
                {
                    string[] line = data.Value.Split(',');
                    // The stored Index picks the row, so entries may come in any order, but each
                    // index must be below the list count.
                    int index = data.Index;
                    for (int i = 0; i < lengthSecondDimension; i++)
                    {
                        // The Unicode minus sign is turned into an ASCII hyphen so the invariant
                        // parse accepts it.
                        converted[index, i] = double.Parse(line[i].Replace("−","-"), CultureInfo.InvariantCulture);
                    }
                }
            }
            return converted;
        }

        /// <summary>
        /// Combines two byte[] arrays
        /// </summary>
        /// <param name="first">First byte[] to combine</param>
        /// <param name="second">Second byte[] to combine</param>
        /// <returns>Combined byte[]</returns>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            // Both arrays must be non-null. The result is first followed by second, with a length
            // equal to the sum of both.
            byte[] arfinal = new byte[first.Length + second.Length];
            System.Buffer.BlockCopy(first, 0, arfinal, 0, first.Length);
            System.Buffer.BlockCopy(second, 0, arfinal, first.Length, second.Length);
            return arfinal;
        }
    }
}
