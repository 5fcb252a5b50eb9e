/*
 * Collects the string names of firmware variables as constants, nested into general settings, the
 * LMS settings of a decorrelation filter and of a feedback filter, and a static filter group. Each
 * constant only maps a readable C# path to its name string. Nothing here holds a value or does
 * work, so editing a string changes which variable every caller addresses.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public static class AfxdfsFirmwareVariable
    {
        public const string Enable = "afxdfs_enable";
        public const string SignalModelOrder = "afxdfs_signalmodel_order";
        public const string FeedbackDelay = "afxdfs_fbdelay";
        public const string FeedbackDelay3 = "afxdfs_fbdelay3";

        public static class DecorrelationFilter
        {
            public static class Lms
            {
                /// <summary>
                /// The decorrelation and feedback LMS groups reuse the same member names, so
                /// callers must qualify them by their enclosing class to get the intended string.
                /// </summary>
                public const string Leak = "afxdfs_leak_dec";
                public const string GradientStepSize = "afxdfs_fbmu_dec";
                public const string MaxGradientStepSize = "afxdfs_stpsiz_max_e";
                public const string MinGradientStepSize = "afxdfs_stpsiz_min_e";
                public const string LogIirReferenceFront = "afxdfs_logbrefFdec";
            }
        }

        public static class FeedbackFilter
        {
            public static class Lms
            {
                public const string Leak = "afxdfs_leak";
                public const string GradientStepSizeMu1 = "afxdfs_fbmu1";
                public const string GradientStepSizeMu0 = "afxdfs_fbmu0";
                public const string MaxGradientStepSize = "afxdfs_stpsiz_max_u";
                public const string MinGradientStepSize = "afxdfs_stpsiz_min_u";
                public const string LogIirReferenceFront = "afxdfs_logbrefF";
            }
        }

        public static class Staticfilter
        {
            public const string IirFilterOrderA = "dfs_staticOrderAParam";
            public const string IirFilterOrderB = "dfs_staticOrderBParam";
            public const string IirFilterScales = "afxdfs_iirScales";
            public const string FirFilterOrderCh2 = "afxdfs_staticOrderCParam";
            public const string IirACoefficients = "afxdfs_iircoeff";
            public const string IirBCoefficients = "afxdfs_fircoeff";
            public const string FirCh2Coefficients = "afxdfs_fircoeffRear";
            public const string FirCh2Scale = "afxdfs_cscale";

            //3 channel
            public const string IirFilterScales3 = "afxdfs_iirScales3";
            /// <summary>
            /// Each 3-channel name pairs with the same-named member above that lacks the suffix.
            /// </summary>
            public const string IirACoefficients3 = "afxdfs_iircoeff3";
            public const string IirBCoefficients3 = "afxdfs_fircoeff3";
        }
    }
}
