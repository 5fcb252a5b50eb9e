/*
 * Holds the string keys of the afxdfs firmware variables as constants, grouped in nested static
 * classes by decorrelation filter LMS settings, feedback filter LMS settings, feedback delay and
 * FIR coefficients. The class has no behavior; callers read these names to address variables, and
 * front and rear variants sit side by side where both exist.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public static class AfxdfsFirmwareVariable
    {
        /// <summary>
        /// This Lms group uses the same member names as FeedbackFilter.Lms, so callers must qualify
        /// through the outer class to pick the right key.
        /// </summary>
        public static class DecorrelationFilter
        {
            public static class Lms
            {
                public const string Leak = "afxdfs_leak_dec";
                public const string GradientStepSize = "afxdfs_fbmu_dec";
                public const string MaxGradientStepSize = "afxdfs_stpsiz_max_e";
                public const string MinGradientStepSize = "afxdfs_stpsiz_min_e";
                public const string LogIirReferenceFront = "afxdfs_logbrefFdec";
            }
        }

        public const string Enable = "afxdfs_enable";
        public const string IirScale = "afxdfs_bscale";
        public const string SignalModelOrder = "afxdfs_signalmodel_order";
        public const string NumberOfPoles = "afxdfs_fixed_order_a_chn1";
        public const string NumberOfZerosFront = "afxdfs_fixed_order_b_chn1";
        public const string NumberOfZerosRear = "afxdfs_fixed_order_c_chn2";
        public const string IirCoefficients = "afxdfs_iircoeff";

        public static class FeedbackDelay
        {
            public const string Front = "afxdfs_fbdelay";
            public const string Rear = "afxdfs_fbdelayRear";
        }

        /// <summary>
        /// Unlike the decorrelation group, this group has two step-size keys, GradientStepSizeMu1
        /// and GradientStepSizeMu0, in place of one.
        /// </summary>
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

        public static class FirCoefficients
        {
            public const string Front = "afxdfs_fircoeff";
            public const string Rear = "afxdfs_fircoeffRear";
        }
    }
}
