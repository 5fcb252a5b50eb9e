/*
 * Formats a slider value from a multi-binding as an integer string, and for vertical sliders can
 * hold a downward move at a reference value, depending on a flag kept per ear side and per slider.
 * The flags live in static dictionaries shared by every instance; the static constructor builds
 * them, and each call to Init rebuilds them and forgets all flags. Convert reads the slider value,
 * orientation, reference value, slider name and ear side from fixed positions in the values array,
 * and ConvertBack is not supported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.TSG.ViewModels
{
    /// <summary>
    /// Converter class to convert doubles to rounded up integer values. 
    /// Contains logic to decrement functionality only after a user has changed direction once.
    /// i.e. 2, 1.5 should not decrement to 1, but 2, 1.5, 2, 1.5 should decrement to 1.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]    
    public class DoubleToIntegerConverterM : IMultiValueConverter
    {
        /// <summary>
        /// Sliders whose flags are kept in step: whenever one of them is converted, its flag is
        /// copied to all three.
        /// </summary>
        private static List<string> m_baseLevelSliders;
        private static List<string> m_noiseSliders;
        /// <summary>
        /// Points at the flag table of the ear side most recently handled by Convert.
        /// </summary>
        private static Dictionary<string, bool> m_slidersStatus;
        /// <summary>
        /// One flag table per ear side, keyed by slider name; a set flag lets the next downward
        /// move pass through.
        /// </summary>
        private static Dictionary<EarSide, Dictionary<string, bool>> m_slidersBySide;
        static DoubleToIntegerConverterM()
        {
            Init();
        }

        /// <summary>
        /// Method to intialize static variables.
        /// </summary>
        public static void Init()
        {
            m_baseLevelSliders = new List<string> { "sliderStandardView", "sliderNatSounds", "sliderNatSoundsAdvanced" };
            m_noiseSliders = new List<string> { "sliderLowCut", "sliderMidCut", "sliderNatSounds" };
            m_slidersBySide = new Dictionary<EarSide, Dictionary<string, bool>>(2);
            m_noiseSliders.AddRange(m_baseLevelSliders);
            // The combined list's count only sets the starting capacity of each side's table.
            m_slidersBySide[EarSide.RIGHT_EAR] = new Dictionary<string, bool>(m_noiseSliders.Count);
            m_slidersBySide[EarSide.LEFT_EAR] = new Dictionary<string, bool>(m_noiseSliders.Count);
        }
        /// <summary>
        /// Method to convert double to rounded up integer values.
        /// </summary>
        /// <param name="values">value array.</param>
        /// <param name="targetType">target type.</param>
        /// <param name="parameter">parameters.</param>
        /// <param name="culture">culture info.</param>
        /// <returns>converted value.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string exeptMsg = null;
            // values[0] must be a boxed double; any other type throws here, outside the try block.
            double slidrVal = (double)values[0];
    
            // The hold logic runs only when values[2] reads "Vertical"; otherwise the slider value
            // is just rounded.
            if ((values.Length >= 3) && values[2] != null && !string.IsNullOrEmpty(values[2].ToString()) && values[2].ToString() == "Vertical")
            {
                int intVal;
                double dblVal;
                if (double.TryParse(values[1].ToString(), out dblVal))
                {
                    // A NaN or negative reference is treated as 0.
                    if (double.IsNaN(dblVal) || dblVal < 0.0)
                    {
                        dblVal = 0.0;
                    }
                    intVal = (int)Math.Round(dblVal, 0);
                    if ((values.Length >= 5) && values[4] != null)
                    {
                        try
                        {
                            if (values[4] != null && values[4].GetType() == typeof(EarSide))
                            {
                                EarSide earSide = (EarSide)values[4];
                                m_slidersStatus = m_slidersBySide[earSide];
                                // values[3] names the slider; a name seen for the first time
                                // starts with its flag set.
                                string sldrValue = values[3].ToString();
                                if (!m_slidersStatus.ContainsKey(sldrValue))
                                {
                                    m_slidersStatus[sldrValue] = true;
                                }
                                bool isSkdrSelected = m_slidersStatus[sldrValue];
                                // With a reference of 2, a first move to 1.4 clears the flag and
                                // shows 1; a second 1.4 finds the flag cleared, is raised to 2 and
                                // shows 2; a move above 2 sets the flag again.
                                if (slidrVal < intVal)
                                {
                                    if (isSkdrSelected)
                                    {
                                        m_slidersStatus[sldrValue] = false;
                                    }
                                    else
                                    {
                                        slidrVal = intVal;
                                    }
                                    // A negative slider value is shown as 0.
                                    if (slidrVal < 0.0)
                                    {
                                        slidrVal = 0.0;
                                    }
                                }
                                else if (slidrVal > intVal)
                                {
                                    m_slidersStatus[sldrValue] = true;
                                }
                                if (m_baseLevelSliders.Contains(sldrValue))
                                {
                                    foreach (string sldr in m_baseLevelSliders)
                                    {
                                        m_slidersStatus[sldr] = m_slidersStatus[sldrValue];
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            // A failure here, such as a null slider name, is traced, and the
                            // slider value is still returned rounded.
                            exeptMsg = err.ToString();
                            Trace.WriteLine(exeptMsg, "DoubleToIntegerConverterM::Convert");
                        }
                    }
                }
            }
            // Math.Round rounds midpoints to the even integer by default, so both 1.5 and 2.5 show
            // as 2.
            return ((int)Math.Round(slidrVal, 0)).ToString();
        }

        /// <summary>
        /// Method to convert rounded up integer to double values.
        /// </summary>
        /// <param name="value">value.</param>
        /// <param name="targetTypes">target type array.</param>
        /// <param name="parameter">parameters.</param>
        /// <param name="culture">culture info.</param>
        /// <returns>converted value.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter; a write back from target to source
            // throws.
            throw new NotImplementedException();
        }
    }
}
