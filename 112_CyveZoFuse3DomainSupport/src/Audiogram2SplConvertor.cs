/*
 * Converts hearing levels between dB HL and dB SPL by adding or subtracting a per-frequency
 * offset. The offset comes either from a fixed ANSI table or from a table copied from the first
 * default feedback calculation curve. Both tables are built lazily on first access. Offsets are
 * clamped outside the table range and interpolated on a log-frequency axis between entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse3.DomainSupport
{
   public static class Audiogram2SplConvertor
   {
      #region Private members

      private const int FEEDBACK_CALC_INDEX = 0;

      private static List<IPoint> _ANSI_TABLE;
      private static List<IPoint> _CYVEZO_TABLE;
      private static List<IPoint> ANSI_TABLE
      {
         get
         {
            if (_ANSI_TABLE == null)
            {
               // Offsets in dB keyed by frequency in Hz, in ascending frequency order, which
               // FeedbackValue relies on.
               _ANSI_TABLE = new List<IPoint>
               {
                  new DomainPoint(125, 45.0),
                  new DomainPoint(250, 27.0),
                  new DomainPoint(500, 13.5),
                  new DomainPoint(750, 9.0),
                  new DomainPoint(1000, 7.5),
                  new DomainPoint(1500, 7.5),
                  new DomainPoint(2000, 9.0),
                  new DomainPoint(3000, 11.5),
                  new DomainPoint(4000, 12.0),
                  new DomainPoint(6000, 16.0),
                  new DomainPoint(8000, 15.5)
               };
            }
            return _ANSI_TABLE;
         }
      }
      private static List<IPoint> CYVEZO_TABLE
      {
         get
         {
            if (_CYVEZO_TABLE == null)
            {
               _CYVEZO_TABLE = new List<IPoint>();
               // Copies each point of the first default feedback calculation curve in the curve's
               // own order.
               var curve = FeedbackCalibrationDefaults.FeedbackCalculationCurve[FEEDBACK_CALC_INDEX];
               // Fill with defaults
               curve.CurvePoints.ToList().ForEach(p => _CYVEZO_TABLE.Add(new DomainPoint(p.Frequency, p.Intensity)));
            }
            return _CYVEZO_TABLE;
         }
      }

      /// <summary>
      /// Frequencies below the first entry get the first offset, and those above the last entry get
      /// the last offset, so 100 Hz in the ANSI table yields 45.0 and 10000 Hz yields 15.5.
      /// </summary>
      private static double FeedbackValue(List<IPoint> table, double frequency)
      {
         // Last Point below Frequency
         var belowPoint = table.LastOrDefault(t => t.Frequency <= frequency);
         if (belowPoint == null)
         {
            return table.First().Intensity;
         }
         // First Point above Frequency
         var abovePoint = table.FirstOrDefault(t => t.Frequency >= frequency);
         if (abovePoint == null)
         {
            return table.Last().Intensity;
         }

         // An exact table frequency is found by both searches, so both return the same entry and
         // this reference comparison matches.
         if (belowPoint == abovePoint)
         {
            // same frequency
            return belowPoint.Intensity;
         }

         //Log plot interpolation
         double low_log_freq = Math.Log10(belowPoint.Frequency);
         // Between 2000 Hz (9.0) and 3000 Hz (11.5), a 2500 Hz query lies 0.55 of the way in log10
         // terms, giving about 10.38.
         return belowPoint.Intensity + ((abovePoint.Intensity - belowPoint.Intensity) * (Math.Log10(frequency) - low_log_freq) / (Math.Log10(abovePoint.Frequency) - low_log_freq));
      }

      #endregion

      #region public methods

      /// <summary>
      /// For example, 67.5 dB SPL at 1000 Hz with the ANSI table (offset 7.5) gives 60 dB HL.
      /// DbHL2DbSPL reverses this exactly.
      /// </summary>
      public static double DbSPL2DbHL(double frequency, double intensity, bool useCyvezoTable = true)
      {
         return intensity - FeedbackValue(useCyvezoTable ? CYVEZO_TABLE : ANSI_TABLE, frequency);
      }

      public static double DbHL2DbSPL(double frequency, double intensity, bool useCyvezoTable = true)
      {
         return intensity + FeedbackValue(useCyvezoTable ? CYVEZO_TABLE : ANSI_TABLE, frequency);
      }
      #endregion

   }

}
