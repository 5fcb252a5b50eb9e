using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.UI.CustomControls.Interfaces;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramDisplayOptions
{
    /// <summary>
    /// Builds CurveSelection objects for the selection control based on the available audiograms and charts.
    /// </summary>
    public class CurveSelectionFactory
    {
        /// <summary>
        /// Gets or sets the audiogram type that the selection control should start on.
        /// </summary>
        public CurveTypes DefaultSelectionType { get; set; }

        /// <summary>
        /// The factory will not match audiograms to charts if the sides/ear are different.  
        /// This is useful for audiograms which get measured only one side and the controls will be set to the only 
        /// side available for the audiogram.  Mainly for Noah/PTA Smart audiograms.
        /// </summary>
        public bool MatchSides { get; set; }
        
        /// <summary>
        /// Number of audiograms currently held; counts whatever the list passed to the constructor
        /// contains, including items added from outside.
        /// </summary>
        public int AudiogramCount
        {
            get { return _Audiograms.Count; }
        }

        public int ChartCount
        {
            get { return _Charts.Count; }
        }

        /// <summary>
        /// String IDs passed to the string service to get the display names of each curve type
        /// option.
        /// </summary>
        public static class LocalStringIDs
        {
            public const string ConventionalAudiogram = "5834";
            public const string InsituAudiogram = "5846";
        }
        
        private readonly CyveZo.Fuse.Library.StringService.IStringServiceManager _StringService;
        private readonly IList<IAudiogram> _Audiograms;
        private readonly IList<IAudiogramCtrl> _Charts;

        
        /// <summary>
        /// Constructs a factory with an empty set of audiograms and charts.  To add audiograms and charts use
        /// the AddAudiogram and AddChart methods.
        /// </summary>
        /// <param name="stringService"></param>
        public CurveSelectionFactory(Library.StringService.IStringServiceManager stringService)
            : this(
                stringService, new List<IAudiogram>(),
                new List<IAudiogramCtrl>())
        {
        }

        /// <summary>
        /// The given lists are used as they are, not copied, so later changes by the caller show up
        /// here and Clear calls empty the caller's lists. Throws if the service, either list or any
        /// item in them is null.
        /// </summary>
        public CurveSelectionFactory(Library.StringService.IStringServiceManager stringService,
                                     IList<IAudiogram> audiograms, IList<IAudiogramCtrl> charts)
        {
            _StringService = stringService;
            _Audiograms = audiograms;
            _Charts = charts;

            DefaultSelectionType = CurveTypes.AirConduction;
            MatchSides = true;
            VerifyOrThrow();
        }

        /// <summary>
        /// Built for NOAH: adds adhoc conventional audiogram relations.
        /// </summary>
        public void AddRelationsForNoahAudiogram()
        {
            // The relations built here go into a local list that is never returned or stored, so
            // only the null checks and the relation constructors have effects.
            VerifyOrThrow();
            List<CurveChartRelation> relations = new List<CurveChartRelation>();

            foreach (IAudiogram audiogram in _Audiograms)
            {
                AddRelationsForAudiogram(CurveTypes.AirConduction, relations, audiogram);
            }
        }

        public List<CurveSelection> GetAllDisplayOptions()
        {
            // Always returns two options in this order: conventional first, then in-situ.
            return new List<CurveSelection>
            {
                GetDisplayOption(CurveTypes.AirConduction), GetDisplayOption(CurveTypes.InSituAirConduction)
            };
        }

        /// <summary>
        /// Builds a CurveSelection object for the specified curve type.  Will build a box which shows how to 
        /// relate audiogram[s] to audiogram chart[s] on screen.
        /// </summary>
        public CurveSelection GetDisplayOption(CurveTypes type)
        {
            VerifyOrThrow();
            List<CurveChartRelation> relations = new List<CurveChartRelation>();
            
            // For each audiogram we have, build its relations to active charts.
            foreach (IAudiogram audiogram in _Audiograms)
            {
                AddRelationsForAudiogram(type, relations, audiogram);
            }

            // Only the option whose type equals DefaultSelectionType is marked selected, so
            // exactly one of the two built options starts selected.
            return new CurveSelection(relations)
                       {
                           OptionName = GetDescription(type),
                           IsSelected = type == DefaultSelectionType
                       };
        }
        
        public void AddAudiogram(IAudiogram audiogram)
        {
            // Checks the argument first, then the whole current state, so a null audiogram is
            // rejected before anything is added.
            VerifyOrThrow(audiogram);
            VerifyOrThrow();
                    
            _Audiograms.Add(audiogram);
        }

        public void ClearAudiograms()
        {
            VerifyOrThrow(_Audiograms);

            _Audiograms.Clear();
        }

        public void AddChart(IAudiogramCtrl chart)
        {
            VerifyOrThrow(chart);
            VerifyOrThrow();
            
            _Charts.Add(chart);
        }

        public void ClearCharts()
        {
            VerifyOrThrow();

            _Charts.Clear();
        }

        public void ClearAll()
        {
            // Charts are cleared before audiograms; if the state check in ClearCharts throws,
            // neither list is cleared.
            ClearCharts();
            ClearAudiograms();
        }

        private void AddRelationsForAudiogram(CurveTypes type, List<CurveChartRelation> relations, IAudiogram audiogram)
        {
            VerifyOrThrow(audiogram);
            VerifyOrThrow(relations);

            // With MatchSides off, every chart is related to every audiogram regardless of ear
            // side.
            IEnumerable<IAudiogramCtrl> relevantCharts = MatchSides ? GetMatchingCharts(audiogram) : _Charts;

            foreach (IAudiogramCtrl chart in relevantCharts)
            {
                CurveChartRelation relation = CreateRelation(audiogram, chart, type);

                // CreateRelation returns null for curve types other than Conventional and InSitu;
                // those produce no relation.
                if (relation != null)
                {
                    relations.Add(relation);
                }
            }
        }

        private List<IAudiogramCtrl> GetMatchingCharts(IAudiogram audiogram)
        {
            VerifyOrThrow();
            VerifyOrThrow(audiogram);
            
            // Only charts whose input ear side equals the audiogram's ear side are matched.
            return _Charts.ToList().Where(agc => agc.InputAudiogramEarside == audiogram.EarSide).ToList();
        }

        /// <summary>
        /// Static, so it uses only its arguments.
        /// </summary>
        private static CurveChartRelation CreateRelation(IAudiogram audiogram, IAudiogramCtrl chart, CurveTypes type)
        {
            switch (type)
            {
                case CurveTypes.AirConduction:
                    return new ConventionalCurveChartRelation(audiogram, chart);
                case CurveTypes.InSituAirConduction:
                    return new InSituCurveChartRelation(audiogram, chart);
            }

            return null;
        }

        private ObjectName GetDescription(CurveTypes type)
        {
            VerifyOrThrow();
            
            switch (type)
            {
                case CurveTypes.AirConduction: return _StringService.GetString(LocalStringIDs.ConventionalAudiogram);
                case CurveTypes.InSituAirConduction: return _StringService.GetString(LocalStringIDs.InsituAudiogram);
            }

            // Types without a string ID get a null option name.
            return null;
        }


        /// <summary>
        /// Walks every audiogram and chart on each call, so the cost grows with list size.
        /// </summary>
        private void VerifyOrThrow()
        {
            VerifyOrThrow(_StringService);

            VerifyOrThrow(_Audiograms);
            _Audiograms.ToList().ForEach(ag => VerifyOrThrow(ag));

            VerifyOrThrow(_Charts);
            _Charts.ToList().ForEach(ch => VerifyOrThrow(ch));
        }

        private static void VerifyOrThrow<T>(T arg) where T : class
        {
            if (arg == null)
            {
                // The parameter name is always reported as "arg", whichever value was null.
                throw new ArgumentNullException("arg", "Invalid null argument in CurveSelectionFactory");
            }
        }
    }
}
