using System.Collections.Generic;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Hosts
{
    /// <summary>
    /// Base for the per-format readers of a stored hearing-test session. A subclass decodes one
    /// format and fills the headphone types, the word-recognition scores and the speech-score
    /// curves kept here, alongside the audiograms it returns.
    /// </summary>
    public abstract class NoahAudiometricSession
    {
        #region Private Variables

        /// <summary>
        /// Set only when a tone threshold curve was measured with an insert transducer of type
        /// EARTONE3A. Otherwise it keeps whatever value it already had, because the readers never
        /// reset it.
        /// </summary>
        protected AudiometerHeadPhones _LeftHeadPhones;
        protected AudiometerHeadPhones _RightHeadPhones;
        #endregion

        #region Public Properties
        /// <summary>
        /// Headphone type for the left ear. The readers only ever write Etymotic here and never
        /// clear it.
        /// </summary>
        public AudiometerHeadPhones LeftHeadPhones
        {
            get { return _LeftHeadPhones; }
            set { _LeftHeadPhones = value; }
        }
        /// <summary>
        /// Headphone type for the right ear. The same rule applies: the readers write Etymotic or
        /// leave the value alone.
        /// </summary>
        public AudiometerHeadPhones RightHeadPhones
        {
            get { return _RightHeadPhones; }
            set { _RightHeadPhones = value; }
        }

        #region Speech Reception
        /// <summary>
        /// The monosyllabic word recognition score (right ear only)
        /// </summary>
        public short WRRight
        {
            get { return _WRRight; }
            set { _WRRight = value; }
        }
        /// <summary>
        /// -32767 means "no score". The readers also write it back when no usable point was found
        /// for a test, so callers must test for this value rather than for zero.
        /// </summary>
        private short _WRRight = -32767;

        /// <summary>
        /// The monosyllabic word recognition score in noise (right ear only)
        /// </summary>
        public short WRNRight
        {
            get { return _WRNRight; }
            set { _WRNRight = value; }
        }
        /// <summary>
        /// Keeps -32767 ("no score") unless a speech-in-noise test on the right ear produced a
        /// score of zero or more.
        /// </summary>
        private short _WRNRight = -32767;

        /// <summary>
        /// The monosyllabic word recognition score (left ear only)
        /// </summary>
        public short WRLeft
        {
            get { return _WRLeft; }
            set { _WRLeft = value; }
        }
        /// <summary>
        /// Keeps -32767 ("no score") unless a speech-in-quiet test on the left ear produced a score
        /// of zero or more.
        /// </summary>
        private short _WRLeft = -32767;

        /// <summary>
        /// The monosyllabic word recognition score in noise (left ear only)
        /// </summary>
        public short WRNLeft
        {
            get { return _WRNLeft; }
            set { _WRNLeft = value; }
        }
        /// <summary>
        /// Keeps -32767 ("no score") unless a speech-in-noise test on the left ear produced a score
        /// of zero or more.
        /// </summary>
        private short _WRNLeft = -32767;

        /// <summary>
        /// The monosyllabic word recognition score (both ears)
        /// </summary>
        public short WRBinaural
        {
            get { return _WRBinaural; }
            set { _WRBinaural = value; }
        }
        /// <summary>
        /// Keeps -32767 ("no score") unless a binaural speech-in-quiet test produced a score of
        /// zero or more.
        /// </summary>
        private short _WRBinaural = -32767;

        /// <summary>
        /// The monosyllabic word recognition score in noise (both Right and Left ear)
        /// </summary>
        public short WRNBinaural
        {
            get { return _WRNBinaural; }
            set { _WRNBinaural = value; }
        }
        /// <summary>
        /// Keeps -32767 ("no score") unless a binaural speech-in-noise test produced a score of
        /// zero or more.
        /// </summary>
        private short _WRNBinaural = -32767;

        /// <summary>
        /// Intensity (dB) vs. Speech Score (%) for the right ear in quiet
        /// </summary>
        public SysCurve SpeechScoreWRRight
        {
            get { return _SpeechScoreWRRight; }
        }
        /// <summary>
        /// Created once with the instance and filled by the readers. Points are keyed by intensity,
        /// and the first point stored for an intensity wins. Nothing here clears the curve, so
        /// reading a second session into the same instance adds to it.
        /// </summary>
        protected SysCurve _SpeechScoreWRRight = new SysCurve(CurveTypes.SpeechWR);

        /// <summary>
        /// Intensity (dB) vs. Speech Score (%) for the left ear in quiet
        /// </summary>
        public SysCurve SpeechScoreWRLeft
        {
            get { return _SpeechScoreWRLeft; }
        }
        protected SysCurve _SpeechScoreWRLeft = new SysCurve(CurveTypes.SpeechWR);

        /// <summary>
        /// Intensity (dB) vs. Speech Score (%) for the right ear in noise
        /// </summary>
        public SysCurve SpeechScoreWRNRight
        {
            get { return _SpeechScoreWRNRight; }
        }
        protected SysCurve _SpeechScoreWRNRight = new SysCurve(CurveTypes.SpeechWR);

        /// <summary>
        /// Intensity (dB) vs. Speech Score (%) for the left ear in noise
        /// </summary>
        public SysCurve SpeechScoreWRNLeft
        {
            get { return _SpeechScoreWRNLeft; }
        }
        protected SysCurve _SpeechScoreWRNLeft = new SysCurve(CurveTypes.SpeechWR);

        /// <summary>
        /// Intensity (dB) vs. Speech Score (%) for both ear in quiet
        /// </summary>
        public SysCurve SpeechScoreWRBinaural
        {
            get { return _SpeechScoreWRBinaural; }
        }
        protected SysCurve _SpeechScoreWRBinaural = new SysCurve(CurveTypes.SpeechWR);

        /// <summary>
        /// Intensity (dB) vs. Speech Score (%) for both ears in noise
        /// </summary>
        public SysCurve SpeechScoreWRNBinaural
        {
            get { return _SpeechScoreWRNBinaural; }
        }
        /// <summary>
        /// All six speech curves share the same curve type. They are told apart only by which field
        /// holds them.
        /// </summary>
        protected SysCurve _SpeechScoreWRNBinaural = new SysCurve(CurveTypes.SpeechWR); 
        #endregion
        #endregion
        #region Methods

        /// <summary>
        /// Returns the left audiogram first and the right one second, or an empty list when the
        /// input is null or cannot be decoded.
        /// </summary>
        public abstract List<Audiogram> ReadAudiograms(byte[] byteArray);
        #endregion
    }
}
