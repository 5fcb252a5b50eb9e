/*
 * Holds the firmware variable names for AFX-DFS as string constants, grouped as top-level values,
 * decorrelation-filter LMS parameters, feedback-filter LMS parameters and static-filter orders,
 * coefficients and scales. Only the string values reach the FirmwareVariable objects built in
 * AfxdfsCoefficientsEncoder, so editing a value changes the variable name written.
 */
namespace CyveZo.Algorithm.Dooku1
{
    public static class AfxdfsFirmwareVariable
    {
        public const string Enable = "afxdfs_enable";

        public const string SignalModelOrder = "afxdfs_signalmodel_order";

        public const string FeedbackDelay = "afxdfs_fbdelay";
        
        #region DecorrelationFilter

        public static class DecorrelationFilter
        {
            #region Lms

            /// <summary>
            /// These decorrelation LMS names differ from the feedback LMS names below by their
            /// "_dec", "Fdec" or "_e" endings, so the two sets must stay distinct.
            /// </summary>
            public static class Lms
            {
                public const string Leak = "afxdfs_leak_dec";
		        public const string GradientStepSize = "afxdfs_fbmu_dec";
		        public const string MaxGradientStepSize = "afxdfs_stpsiz_max_e";
		        public const string MinGradientStepSize = "afxdfs_stpsiz_min_e";
                public const string LogIirReferenceFront = "afxdfs_logbrefFdec";
            }

            #endregion
        }

        #endregion

        #region FeedbackFilter

        public static class FeedbackFilter
        {
            #region Lms

            public static class Lms
            {
                public const string Leak = "afxdfs_leak";
		        public const string GradientStepSizeMu1 = "afxdfs_fbmu1";
		        public const string GradientStepSizeMu0 = "afxdfs_fbmu0";
		        public const string MaxGradientStepSize = "afxdfs_stpsiz_max_u";
		        public const string MinGradientStepSize = "afxdfs_stpsiz_min_u";
                public const string LogIirReferenceFront = "afxdfs_logbrefF";
            }

            #endregion
        }

        #endregion

        #region StaticFilter

        public static class Staticfilter
        {
            public const string IirFilterOrderA = "afxdfs_staticOrderAParam";
            public const string IirFilterOrderB = "afxdfs_staticOrderBParam";
            public const string IirFilterScales = "afxdfs_iirScales";
            public const string FirFilterOrderCh2 = "afxdfs_staticOrderCParam";

            /// <summary>
            /// The C# names and the strings differ: B coefficients go to "afxdfs_fircoeff", and
            /// channel-2 coefficients go to "afxdfs_fircoeffRear".
            /// </summary>
            public const string IirACoefficients = "afxdfs_iircoeff";
            public const string IirBCoefficients = "afxdfs_fircoeff";
            public const string FirCh2Coefficients = "afxdfs_fircoeffRear";

            public const string FirCh2Scale = "afxdfs_cscale";
        }

        #endregion
    }
}
