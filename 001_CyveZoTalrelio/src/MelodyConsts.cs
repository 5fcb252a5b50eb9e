namespace CyveZo.Talrelio
{
    /// <summary>
    /// Contains the UI melody constant values
    /// </summary>
   public class MelodyConsts
   {
           /// <summary>
            /// Constatns for min value.
            /// </summary>
            public const int MinValue = 50;

            /// <summary>
            /// Constants for max value.
            /// </summary>
            public const int MaxValue = 103;

            /// <summary>
            /// Constants for disable value.
            /// </summary>
            public const int DisabledValue = 0;

            /// <summary>
            /// Constants for reference value for which calculations will be done
            /// </summary>
            public const int ReferenceValue = 100;
   }
}
