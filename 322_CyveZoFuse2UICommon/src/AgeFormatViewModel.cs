/*
 * Turns an age in years and months into a localized ObjectName by choosing one of eight string IDs
 * from the year and month counts and an optional validity flag. Initialize registers those IDs
 * with the base view model through AddStrings, so it should run before GetText resolves them.
 * Dispose releases the base only after an initialization.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace

CyveZo.Fuse2.UICommon
{
   /// <summary> Formats an age given in years and months as a localized text. </summary>
   public class AgeFormatViewModel : BaseViewModel
   {
      #region Construction/finalization
      /// <summary>
      /// Initializes a new instance of the <see cref="UICommon.AgeFormatViewModel"/> class.
      /// </summary>
      public AgeFormatViewModel()
         : this(null)
      { }

      /// <summary>
      /// Initializes a new instance of the <see cref="UICommon.AgeFormatViewModel"/> class.
      /// </summary>
      public AgeFormatViewModel(IStringServiceManager stringServiceManager)
         :
            base(stringServiceManager: stringServiceManager)
      { }
      #endregion // Construction/finalization

      #region methods
      /// <summary>
      /// Setup all the strings that belongs to this view model
      /// </summary>
      public override void Initialize()
      {
         // The base is initialized first; the IsInitialized guard then keeps the string IDs from
         // being added twice on repeated calls.
         base.Initialize();
         if (!IsInitialized)
         {
            AddStrings(typeof(RunTimeStringIDs));
            IsInitialized = true;
         }
      }

      /// <summary>
      /// Base disposal runs only while initialized, and the flag is cleared so a later Initialize
      /// registers the strings again.
      /// </summary>
      public override void Dispose()
      {
         if (IsInitialized)
         {
            base.Dispose();
            IsInitialized = false;
         }
      }

      /// <summary>
      /// Returns null when isValid is null, when years is negative, or when both years and months
      /// are zero.
      /// </summary>
      public ObjectName GetText(int years, short months, bool? isValid)
      {
         ObjectName returnObjectName = null;
         if (isValid != null)
         {
            string year = years.ToString();
            string month = months.ToString();

            object[] data = null;
            if (years > 1)
            {
               // With more than one year, a true isValid drops the months: 3 years 2 months gives
               // the Years text with only "3", while isValid false gives YearsMonths with "3" and
               // "2".
               if (isValid.Value || months == 0)
               {
                  data = new object[] { GetString(RunTimeStringIDs.Years), new ObjectName(-1, year) };
               }
               else if (months == 1)
               {
                  data = new object[] { GetString(RunTimeStringIDs.YearsMonth), new ObjectName(-1, year), new ObjectName(-1, month) };
               }
               else if (!isValid.Value && months > 1)
               {
                  data = new object[] { GetString(RunTimeStringIDs.YearsMonths), new ObjectName(-1, year), new ObjectName(-1, month) };
               }
            }
            else if (years == 1)
            {
               // For exactly one year isValid is not consulted, so any nonzero month count is
               // always shown.
               if (months == 0)
               {
                  data = new object[] { GetString(RunTimeStringIDs.Year), new ObjectName(-1, year) };
               }
               else if (months == 1)
               {
                  data = new object[] { GetString(RunTimeStringIDs.YearMonth), new ObjectName(-1, year), new ObjectName(-1, month) };
               }
               else if (months > 1)
               {
                  data = new object[] { GetString(RunTimeStringIDs.YearMonths), new ObjectName(-1, year), new ObjectName(-1, month) };
               }
            }

            // Zero years with zero months matches no branch here, so data stays null and no text
            // is produced.
            if (years == 0)
            {
               if (months == 1)
               {
                  data = new object[] { GetString(RunTimeStringIDs.Month), new ObjectName(-1, month) };
               }
               else if (months > 1)
               {
                  data = new object[] { GetString(RunTimeStringIDs.Months), new ObjectName(-1, month) };
               }
            }

            if (data != null)
            {
               // The first array element is the template text and the rest are its number
               // arguments, which this GetString overload combines into the result.
               returnObjectName = GetString(data);
            }
         }

         return returnObjectName;
      }
      #endregion // methods

      #region Types

      #region RunTimeStringIDs
      /// <summary>
      /// The ids for the strings that can change at runtime
      /// </summary>
      internal static class RunTimeStringIDs
      {
         /// <summary>
         /// GetText picks at most one of these IDs per call; each name gives the singular or plural
         /// form of year and month.
         /// </summary>
         public const string Years       = "10148";
         public const string Year        = "10149";
         public const string Months      = "10150";
         public const string Month       = "10151";
         public const string YearMonth   = "10152";
         public const string YearMonths  = "10153";
         public const string YearsMonth  = "10154";
         public const string YearsMonths = "10155";
      }
      #endregion // RunTimeStringIDs

      #endregion // Types
   }
}
