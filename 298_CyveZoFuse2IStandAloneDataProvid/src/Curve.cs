/*
 * Converts audiogram curves between the shared curve model and the Curve class, which stores ear
 * side and curve type as plain ints next to ID and AudiogramID keys. The two ToCurve extensions
 * build a Curve from a PatientAudiogramCurve or an IAudiogramCurve and map each point through
 * ToCurvePoint. ToAudiogramCurve goes the other way: it casts the ints back to the enums and maps
 * each point through ToAudiogramCurvePoint.
 */
using CyveZo.Fuse2.IStandAloneDataProvider.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    public static class CurveExtension
    {
        public static Curve ToCurve(this PatientAudiogramCurve curve)
        {
            Curve audiogramCurve = new Curve();
            // Ear side and type fall back to 0 when the source value is missing.
            audiogramCurve.EarSide = (int?)curve?.EarSide ?? 0;
            audiogramCurve.CurveType = (int?)curve?.Type ?? 0;
            // Points that ToCurvePoint rejects (NaN intensity, or not an AudiogramPoint) are kept
            // in the list as null entries, not dropped.
            audiogramCurve.CurvePoints = new List<CurvePoint>(curve.CurvePoints.Select(p => p.ToCurvePoint()));
            return audiogramCurve;
        }

        public static Curve ToCurve(this IAudiogramCurve curve, EarSide side)
        {
            Curve audiogramCurve = new Curve();
            // Here the ear side comes from the side argument, not from the curve.
            audiogramCurve.EarSide = (int)side;
            audiogramCurve.CurveType = (int?)curve?.Type ?? 0;
            audiogramCurve.CurvePoints = new List<CurvePoint>(curve.CurvePoints.Select(p => p.ToCurvePoint()));
            return audiogramCurve;
        }
    }


    public class Curve : NotifyPropertyChanged
    {
        public Curve()
        {

        }

        private long _ID;
        private long _AudiogramID;
        private int _CurveType;
        private int _EarSide;

        public long ID { get { return _ID; } set { SetProperty(ref _ID, value); } }
        public long AudiogramID { get { return _AudiogramID; } set { SetProperty(ref _AudiogramID, value); } }
        public int CurveType { get { return _CurveType; } set { SetProperty(ref _CurveType, value); } }
        public int EarSide { get { return _EarSide; } set { SetProperty(ref _EarSide, value); } }

        public List<CurvePoint> CurvePoints { get; set; } = new List<CurvePoint>();

        public IAudiogramCurve ToAudiogramCurve()
        {
            // A null entry in CurvePoints stays null in the resulting collection because of the ?.
            // call on each point.
            return new PatientAudiogramCurve()
            {
                Type = (AudiogramCurveType)CurveType,
                EarSide = (EarSide)EarSide,
                CurvePoints = new ObservableCollection<IPoint>(CurvePoints.Select(p => p?.ToAudiogramCurvePoint()))
            };
        }

        /// <summary>
        /// Only the points are removed; ID, AudiogramID, type and ear side keep their values.
        /// </summary>
        public void Clear()
        {
            CurvePoints.Clear();
        }
    }
}
