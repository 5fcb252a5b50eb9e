using CyveZo.Fuse2.IStandAloneDataProvider.Support;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    public static class CurvePointExtension
    {
        /// <summary>
        /// Returns null for a NaN intensity and for any IPoint that is not an AudiogramPoint;
        /// callers keep these nulls in their lists.
        /// </summary>
        public static CurvePoint ToCurvePoint(this IPoint point)
        {
            if (double.IsNaN(point.Intensity))
                return null;
            if (point is AudiogramPoint audiogramPoint)
            {
                // The int casts truncate toward zero, so an intensity of 42.7 is stored as 42, and
                // the masking intensity is truncated the same way.
                CurvePoint curvePoint = new CurvePoint()
                {
                    Frequency = point.Frequency,
                    HearingLevel = (int)point.Intensity,
                    MaskedPoint = audiogramPoint.IsMasked,
                    NoResponse = audiogramPoint.IsNoResponse,
                    Mask = (int)audiogramPoint.MaskingIntensity
                };
                return curvePoint;
            }

            return null;
        }
    }

    public class CurvePoint : NotifyPropertyChanged
    {
        private long _ID;
        private long _CurveID;
        private double _HearingLevel;
        private int _Frequency;
        private int _Mask;
        private bool _NoResponse;
        private bool _MaskedPoint;

        public long ID
        {
            get { return _ID; }
            set { SetProperty(ref _ID, value); }
        }

        public long CurveID
        {
            get { return _CurveID; }
            set { SetProperty(ref _CurveID, value); }
        }

        public double HearingLevel
        {
            get { return _HearingLevel; }
            set { SetProperty(ref _HearingLevel, value); }
        }

        public int Frequency
        {
            get { return _Frequency; }
            set { SetProperty(ref _Frequency, value); }
        }

        public int Mask
        {
            get { return _Mask; }
            set { SetProperty(ref _Mask, value); }
        }

        public bool NoResponse
        {
            get { return _NoResponse; }
            set { SetProperty(ref _NoResponse, value); }
        }

        public bool MaskedPoint
        {
            get { return _MaskedPoint; }
            set { SetProperty(ref _MaskedPoint, value); }
        }

        /// <summary>
        /// int.MinValue marks an absent value: no hearing level yields a null point, and no mask
        /// leaves MaskingIntensity as AudiogramPoint sets it.
        /// </summary>
        public IPoint ToAudiogramCurvePoint()
        {
            AudiogramPoint point = null;
            if (HearingLevel != int.MinValue)
            {
                // The frequency is narrowed to short, so only values in short range come back
                // unchanged.
                point = new AudiogramPoint((short)Frequency, HearingLevel) { IsMasked = MaskedPoint, IsNoResponse = NoResponse };
                if (Mask != int.MinValue)
                {
                    point.MaskingIntensity = Mask;
                }
            }

            return point;
        }
    }
}
