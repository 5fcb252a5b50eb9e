/*
 * Builds the audiogram section of a summary report for one ear. The constructor picks the left or
 * right audiogram from the session properties. It then sets a display title based on whether
 * in-situ curves are in use. Finally it fills AudiogramCurves with new curve objects whose points
 * are sorted by frequency: air conduction (or in-situ air conduction), bone conduction, most
 * comfortable and uncomfortable level. Dispose empties each curve's points and the collection.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class AudiogramViewModel : ReportSectionBase
    {

        #region Resources
        internal static class RunTimeStringIDs
        {
            // Strings from SummaryScreen RunTimeString.properties

            public const string FrequencyTitle = "2836";
            public const string DecibleTitle = "9893";

            public const string CONVENTIONAL_AUDIOGRAM = "5834";
            public const string SESSION_AUDIOGRAM = "11397";
            public const string INSITU_AUDIOGRAM = "5846";
        }
        #endregion Resource

        #region Fields
        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private IAudiogram _Audiogram;
        private ObservableCollection<ICurve> _AudiogramCurve;
        private ObjectName _AudiogramType;
        #endregion Fields

        #region Properties
        public ObservableCollection<ICurve> AudiogramCurves
        {
            get => _AudiogramCurve;
            set => SetProperty(ref _AudiogramCurve, value);
        }

        public ObjectName AudiogramType
        {
            get => _AudiogramType;
            set => SetProperty(ref _AudiogramType, value);
        }
        #endregion Properties

        #region C'tor

        public AudiogramViewModel(IStringServiceManager stringService
            , ICyveZoDialogService cyvezoDialogService
            , SummaryReportType sectionReportType
            , EarSide earSide
            , IFittingAPISessionPropertiesHandler sessionProperties) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            AddStrings(typeof(RunTimeStringIDs));

            _SessionProperties = sessionProperties;
            // _Audiogram ends up null when sessionProperties is null or the chosen ear has no
            // audiogram. In that case the title keeps its empty default and the curve collection
            // stays empty.
            _Audiogram = EarSide == EarSide.Left ? _SessionProperties?.LeftAudiogram : _SessionProperties?.RightAudiogram;

            // Both calls read _Audiogram, so it must be assigned before them.
            GetAudiogramType();
            BuildCurves();
        }
        #endregion C'tor

        #region Public Members
        /// <summary>
        /// Curves may be null entries, because CloneAudiogram returns null for empty input. That is
        /// why each one is reached through a null-conditional call.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (AudiogramCurves != null)
            {
                foreach (ICurve curve in AudiogramCurves)
                {
                    curve?.CurvePoints?.Clear();
                }
                AudiogramCurves.Clear();
                AudiogramCurves = null;
            }
        }
        #endregion Public Members

        #region Private Members
        private void BuildCurves()
        {
            AudiogramCurves = new ObservableCollection<ICurve>();

            if (_Audiogram != null)
            {
                // In-situ mode takes the first slot in place of plain air conduction. When an
                // audiogram exists, the collection always gets four entries, but any of them can
                // be null.
                if (_Audiogram.UsingInSituCurves)
                    AudiogramCurves.Add(CloneAudiogram(_Audiogram.GetInSituACCurve(), AudiogramCurveType.AC_insitu));
                else
                    AudiogramCurves.Add(CloneAudiogram(_Audiogram.AirConduction, AudiogramCurveType.AirConduction));

                AudiogramCurves.Add(CloneAudiogram(_Audiogram.BoneConduction, AudiogramCurveType.BoneConduction));
                AudiogramCurves.Add(CloneAudiogram(_Audiogram.MostComfortable, AudiogramCurveType.MostComfortable));
                AudiogramCurves.Add(CloneAudiogram(_Audiogram.UnComfortableLevel, AudiogramCurveType.UCL));
            }
        }

        /// <summary>
        /// Returns null when the source curve is null or has no assigned frequencies or points.
        /// With the default None, the source curve's own type is kept. Every call here passes an
        /// explicit type.
        /// </summary>
        private IAudiogramCurve CloneAudiogram( IAudiogramCurve curve, AudiogramCurveType curveType = AudiogramCurveType.None)
        {
            if (curve?.AssignedFrequencies?.Any() != true || curve.CurvePoints?.Any() != true)
                return null;

            if (curveType == AudiogramCurveType.None)
                curveType = curve.Type;

            IAudiogramCurve newCurve = new AudiogramCurve(curveType);
            newCurve.CopyValues(curve);

            // The sorted snapshot is walked while each point is moved into place within the same
            // collection. For frequencies 1000, 250, 500 the order is 250, 500, 1000. Step 0 moves
            // 250 from index 1 to 0, giving 250, 1000, 500. Step 1 moves 500 from index 2 to 1,
            // giving 250, 500, 1000.
            var points = newCurve.CurvePoints.OrderBy((p) => p.Frequency).ToList();

            for (int i = 0, count = points.Count; i < count; i++)
            {
                newCurve.CurvePoints.Move(newCurve.CurvePoints.IndexOf(points[i]), i );
            }

            return newCurve;
        }

        private void GetAudiogramType()
        {
            // Id -1 with empty text is the title shown when no audiogram is available.
            AudiogramType = new ObjectName(-1, string.Empty);

            if (_Audiogram != null)
            {
                if(_Audiogram.UsingInSituCurves)
                    AudiogramType = GetString(RunTimeStringIDs.INSITU_AUDIOGRAM);
                else
                    AudiogramType = GetString(RunTimeStringIDs.SESSION_AUDIOGRAM);
            }
        }
        #endregion Private Members
    }
}
