using System.Diagnostics.CodeAnalysis;


namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// This class is used to store some of the intermediate data used in the Bone-conduction and LX hearing estimation calculations.
    /// </summary>
    public class ResponseOffset
    {
        #region Constructor
        public ResponseOffset()
        {
            SpeechWeightedNoise = null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null until assigned; the constructor sets no default noise.
        /// </summary>
        public SpeechWeightedNoise SpeechWeightedNoise { get; set; }    //The 'speech-weighted noise' used in the calculation of the Unaided Uncomfortable Level. This is also referred to as the Response Offset or 'B' in the Aided UCL paper.
        #endregion
    }

    /// <summary>
    /// This class is used to store some of the intermediate data used in the Bone-conduction and LX hearing estimation calculations.
    /// </summary>
    public class HIStyle
    {
        #region Constructor
        /// <summary>
        /// Name, Offsets and ID all start null and must be set by the caller before use.
        /// </summary>
        public HIStyle()
        {
            Name = null;
            Offsets = null;
        }
        #endregion

        #region Properties
        public ObjectName Name { get; set; }                                //The style name.
        public CurveCollection Offsets { get; set; }                        //The corresponding offset value curves.

        public string ID { get; set; }
        #endregion
    }

    /// <summary>
    /// This class is used to store some of the intermediate data used in the Bone-conduction and LX hearing estimation calculations.
    /// </summary>
    public class SpeechWeightedNoise
    {
        #region Constructor
        /// <summary>
        /// Both properties start null, so readers must check before using Offsets.
        /// </summary>
        public SpeechWeightedNoise()
        {
            SpeechWeightedNoiseName = null;
            Offsets = null;
        }
        #endregion

        #region Properties
        public ObjectName SpeechWeightedNoiseName { get; set; }            //The response offset or 'B' in the Aided UCL paper.
        public CurveCollection Offsets { get; set; }                        //The corresponding offset value curves.
        #endregion
    }
}
