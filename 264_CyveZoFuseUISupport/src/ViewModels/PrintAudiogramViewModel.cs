/*
 * Builds chart data from an audiogram. The constructor keeps the given audiogram and registers
 * three empty point series. Load then fills them from the audiogram's air-conduction,
 * bone-conduction and loudness-discomfort data through the base class's LoadSeries. A string key
 * ties each data set to its series, so the keys used in the constructor and in Load must match.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport.Interfaces;

namespace CyveZo.Fuse.UI.Support.ViewModels
{
    public class PrintAudiogramViewModel : ChartViewModelBase
    {
        #region Class

        /// <summary>
        /// Key strings equal to the literals used in the constructor and Load.
        /// </summary>
        private static class SeriesNames
        {
            public const string AirConduction = "AirConduction";
            public const string UCL = "UCL";
            public const string BCL = "BCL";
        }
        #endregion
        #region private fields

        /// <summary>
        /// Audiogram whose data Load reads.
        /// </summary>
        private readonly IAudiogram _Audiogram;

        #endregion
        #region Ctor

        public PrintAudiogramViewModel(IFrameWorkController frameworkController, ISession session, IStringServiceManager stringService, EarSide side, IAudiogram audiogram)
            : base(frameworkController, session, stringService, side)
        {
            _Audiogram = audiogram;

            // Each series starts empty until Load fills it under the same key.
            Series.Add("AirConduction", new SeriesPoints());
            Series.Add("BCL", new SeriesPoints());
            Series.Add("UCL", new SeriesPoints());

        }
        #endregion

        public override void Load()
        {
            // Bone-conduction data goes to the "BCL" series and loudness-discomfort data to "UCL".
            LoadSeries(_Audiogram.AirConduction, "AirConduction");
            LoadSeries(_Audiogram.BoneConduction, "BCL");
            LoadSeries(_Audiogram.LoudnessDiscomfort, "UCL");
        }
    }
}
