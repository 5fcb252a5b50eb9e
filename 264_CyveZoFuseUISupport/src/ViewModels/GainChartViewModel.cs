/*
 * Drives a gain chart for one ear, with fixed axis ranges and a set of named curve series that are
 * registered empty at construction. On each Load it reads the active product and current program
 * for that ear and fills the series with MSG, MSG clamping, maximum-gain, target, response and,
 * when enabled, satisfy-current curves. A listener on the program feature with ID "FreqLow.Level"
 * reruns Load whenever that feature changes, and it is rebuilt each time subscriptions are
 * updated. Visibility flags computed in Load let the view show either the MSG clamping curve or
 * the max gain curve, never both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.Support.ViewModels
{
    /// <summary>
    /// Chart model for a single ear; the constructor rejects NO_EARS and BOTH_EARS, so every
    /// per-side session lookup below resolves to one product.
    /// </summary>
    public class GainChartViewModel : ResponseChartBase
    {
        #region Private Fields

        /// <summary>
        /// Held so it can be disposed before a new one is created; it stays null when the current
        /// program has no frequency lowering feature.
        /// </summary>
        private FeatureListener<object> _FrequencyLoweringFeatureListener;

        /// <summary>
        /// Backing fields for the visibility flags and tooltips; their setters always raise change
        /// notification, even when the new value equals the old one.
        /// </summary>
        private bool _ShowMSG;

        private bool _ShowMSGClamping;

        private bool _ShowMaxGain;

        private ObjectName _MSGToolTip;

        private ObjectName _MSGClampingToolTip;

        private ObjectName _MaxGainToolTip;

        #endregion

        #region ctor

        public GainChartViewModel(ISession session, IStringServiceManager stringService, IFrameWorkController frameworkController, ChartBrandCustomization customization,
            FrequencyLoweringModel frequencyLoweringModel, EarSide side)
            :
                base(frameworkController, session, frequencyLoweringModel, stringService, side, customization)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // GetActiveProduct is queried with _Side throughout, so only a single left or right
            // ear makes sense here.
            if (side == EarSide.NO_EARS || EarSide.BOTH_EARS == side)
            {
                throw new ArgumentException("Only Left and Right Ear are valid configurations", "side");
            }

            // The Y range of -5 to 85 leaves a margin around the 0–80 labels, and the X range of
            // 100 to 10000 brackets the 125–8K labels; later loads extend curves across exactly
            // XMinimum..XMaximum.
            YMinimum = -5;
            YMaximum = 85;
            XMinimum = 100;
            XMaximum = 10000;
            // Runs after the ranges are set, so the chart is fully configured before any Load
            // call.
            Init();
        }
        #endregion ctor

        #region Props

        /// <summary>
        /// Mirrors the current program's ShowMSGCurve as of the last successful Load.
        /// </summary>
        public bool ShowMSG
        {
            get => _ShowMSG;
            private set
            {
                _ShowMSG = value;
                OnPropertyChanged(_ShowMSGEventArgs);
            }
        }

        /// <summary>
        /// True only when MSG is shown, the session uses gain clamping and the product has an MSG
        /// clamping curve.
        /// </summary>
        public bool ShowMSGClamping
        {
            get => _ShowMSGClamping;
            private set
            {
                _ShowMSGClamping = value;
                OnPropertyChanged(_ShowMSGClampingEventArgs);
            }
        }

        /// <summary>
        /// Set to the inverse of ShowMSGClamping in every Load. For example, with UseGainClamping
        /// false it is true even if ShowMSG is false.
        /// </summary>
        public bool ShowMaxGain
        {
            get => _ShowMaxGain;
            private set
            {
                _ShowMaxGain = value;
                OnPropertyChanged(_ShowMaxGainEventArgs);
            }
        }

        /// <summary>
        /// Tooltip texts are looked up once in Init and not refreshed afterwards.
        /// </summary>
        public ObjectName MSGToolTip
        {
            get => _MSGToolTip;
            private set
            {
                _MSGToolTip = value;
                OnPropertyChanged(_MSGToolTipEventArgs);
            }
        }

        public ObjectName MSGClampingToolTip
        {
            get => _MSGClampingToolTip;
            private set
            {
                _MSGClampingToolTip = value;
                OnPropertyChanged(_MSGClampingToolTipEventArgs);
            }
        }

        public ObjectName MaxGainToolTip
        {
            get => _MaxGainToolTip;
            private set
            {
                _MaxGainToolTip = value;
                OnPropertyChanged(_MaxGainToolTipEventArgs);
            }
        }

        #endregion Props

        #region Init

        /// <summary>
        /// Series are registered first, so the load methods can later index Series by name; the
        /// tooltips are then fetched from the string service by their LocalStrings keys.
        /// </summary>
        private void Init()
        {
            InitSeries();
            MSGToolTip = _StringService.GetString(LocalStrings.MSG);
            MSGClampingToolTip = _StringService.GetString(LocalStrings.MSGClamping);
            MaxGainToolTip = _StringService.GetString(LocalStrings.MaxGain);
            InitAxisLabels();
        }

        /// <summary>
        /// Disposes any previous listener before looking up the feature again, so at most one
        /// listener is alive. If the new program has no Environment or no matching feature, the
        /// field stays null. The base update runs last.
        /// </summary>
        protected override void UpdateSubscriptions()
        {
            IFeature frequencyLoweringFeature = null;

            var currentProgram = _Session.GetActiveProduct(_Side)?.CurrentProgram;

            if (_FrequencyLoweringFeatureListener != null)
            {
                _FrequencyLoweringFeatureListener.Dispose();
                _FrequencyLoweringFeatureListener = null;
            }

            if (currentProgram?.Environment != null)
            {
                // The feature is found by its ID among the environment's feature values; if
                // several share the ID, the first one enumerated is used.
                frequencyLoweringFeature = currentProgram.Environment.Features.Values.FirstOrDefault(x => x.ID == "FreqLow.Level");
            }

            if (frequencyLoweringFeature != null)
            {
                _FrequencyLoweringFeatureListener = new FeatureListener<object>(frequencyLoweringFeature, OnFreqLoweringChanged, ConversionStrategy);
            }

            base.UpdateSubscriptions();
        }

        /// <summary>
        /// Identity conversion: the feature value is passed through unchanged, and
        /// OnFreqLoweringChanged ignores it anyway.
        /// </summary>
        private object ConversionStrategy(object o)
        {
            return o;
        }

        /// <summary>
        /// Any change of the frequency lowering level reloads the whole chart, because it affects
        /// which frequencies the responses are plotted at and the knee point region.
        /// </summary>
        private void OnFreqLoweringChanged(object o)
        {
            Load();
        }

        /// <summary>
        /// Y labels are placed every 10 from 0 to 80; X labels are placed in octave steps from 125
        /// to 8000, with thousands written using a K suffix.
        /// </summary>
        protected void InitAxisLabels()
        {
            YAxisLabels = new List<AxisLabel>
            {
                new AxisLabel {Y = 0, Content = "0"},
                new AxisLabel {Y = 10, Content = "10"},
                new AxisLabel {Y = 20, Content = "20"},
                new AxisLabel {Y = 30, Content = "30"},
                new AxisLabel {Y = 40, Content = "40"},
                new AxisLabel {Y = 50, Content = "50"},
                new AxisLabel {Y = 60, Content = "60"},
                new AxisLabel {Y = 70, Content = "70"},
                new AxisLabel {Y = 80, Content = "80"},
            };

            XAxisLabels = new List<AxisLabel>
            {
                new AxisLabel {X = 125, Content = "125"},
                new AxisLabel {X = 250, Content = "250"},
                new AxisLabel {X = 500, Content = "500"},
                new AxisLabel {X = 1000, Content = "1K"},
                new AxisLabel {X = 2000, Content = "2K"},
                new AxisLabel {X = 4000, Content = "4K"},
                new AxisLabel {X = 8000, Content = "8K"},
            };
        }

        /// <summary>
        /// Each series starts as an empty SeriesPoints, and the load methods fill it by name. Three
        /// names come from SeriesNames, and the rest come from the brand customization strings.
        /// </summary>
        private void InitSeries()
        {
            AddSeries(SeriesNames.MSG, new SeriesPoints());
            AddSeries(SeriesNames.MSGClamping, new SeriesPoints());
            AddSeries(SeriesNames.MaxGain, new SeriesPoints());

            AddSeries(_Customization.SoftResponseString, new SeriesPoints());
            AddSeries(_Customization.MediumResponseString, new SeriesPoints());
            AddSeries(_Customization.LoudResponseString, new SeriesPoints());

            AddSeries(_Customization.SoftTargetString, new SeriesPoints());
            AddSeries(_Customization.MediumTargetString, new SeriesPoints());
            AddSeries(_Customization.LoudTargetString, new SeriesPoints());

            AddSeries(SeriesNames.FrequencyLoweringKneePoint, new SeriesPoints());

            AddSeries(_Customization.SoftSatisfyCurrentResponseString, new SeriesPoints());
            AddSeries(_Customization.MediumSatisfyCurrentResponseString, new SeriesPoints());
            AddSeries(_Customization.LoudSatisfyCurrentResponseString, new SeriesPoints());
        }

        #endregion Init

        #region Load

        /// <summary>
        /// Returns without touching any series or flag when there is no active product or the
        /// program has no environment. The flags are set before the curves are loaded, and
        /// base.Load runs last.
        /// </summary>
        public override void Load()
        {
            var ap = _Session.GetActiveProduct(_Side);
            if (ap == null)
            {
                return;
            }

            var curProgram = ap.CurrentProgram;
            if (curProgram?.Environment == null)
            {
                return;
            }

            ShowMSG = curProgram.ShowMSGCurve;
            ShowMSGClamping = ShowMSG && _Session.UseGainClamping && ap.MSGClampingCurve != null;
            ShowMaxGain = !ShowMSGClamping;

            // All loaders run regardless of the visibility flags, so hidden series still hold
            // current data.
            LoadMSG(curProgram);
            LoadMSGClamping(ap);
            LoadMaxGain(ap);
            LoadTargets(curProgram);
            LoadFreqLoweringRegion(curProgram, SeriesNames.FrequencyLoweringKneePoint);
            LoadResponses(ap);
            base.Load();
        }

        /// <summary>
        /// Extends the program's display MSG curve over the chart's X range into the MSG series; a
        /// null curve leaves that series as it was.
        /// </summary>
        private void LoadMSG(Program curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            var curve = curProgram.DisplayMSGCurve;

            if (curve == null)
            {
                return;
            }

            CurveExtender.ExtendCurve(curve, XMinimum, XMaximum, Series[SeriesNames.MSG]);
        }

        /// <summary>
        /// Same as LoadMSG, but uses the product's display MSG clamping curve.
        /// </summary>
        private void LoadMSGClamping(ActiveProduct ap)
        {
            if (ap == null)
            {
                return;
            }

            var curve = ap.DisplayMSGClampingCurve;

            if (curve == null)
            {
                return;
            }

            CurveExtender.ExtendCurve(curve, XMinimum, XMaximum, Series[SeriesNames.MSGClamping]);
        }

        /// <summary>
        /// Only the maximum-gain curve at the customization's soft input level is plotted; a
        /// missing collection or level leaves the series unchanged.
        /// </summary>
        private void LoadMaxGain(ActiveProduct ap)
        {
            if (ap == null || ap.DisplayMaximumGains == null)
            {
                return;
            }

            var curves = ap.DisplayMaximumGains;
            if (curves == null)
            {
                return;
            }

            var curve = curves.GetCurveByInputLevel(_Customization.SoftLevel);
            if (curve == null)
            {
                return;
            }

            CurveExtender.ExtendCurve(curve, XMinimum, XMaximum, Series[SeriesNames.MaxGain]);
        }

        /// <summary>
        /// Delegates to the base overload using the program's Responses collection.
        /// </summary>
        protected override double FindHighestUnclippedFrequency(IProgram curProgram)
        {
            var curves = curProgram.Responses;

            return FindHighestUnclippedFrequency(curves);
        }

        /// <summary>
        /// Normal responses are always loaded, satisfy-current responses are loaded only when the
        /// product enables them, and the selection look is applied after both.
        /// </summary>
        private void LoadResponses(ActiveProduct ap)
        {
            if (ap == null)
            {
                return;
            }

            var curProgram = ap.CurrentProgram;
            if (curProgram == null)
            {
                return;
            }

            LoadResponses(curProgram);

            if (ap.IsSatisfyEnabled)
            {
                LoadSatisfyCurrentResponses(curProgram);
            }

            SetResponseCurvesSelectionLook();
        }

        /// <summary>
        /// Same pipeline as LoadResponses(Program), but uses SatisfyCurrentResponses and writes
        /// into the satisfy-current series names.
        /// </summary>
        private void LoadSatisfyCurrentResponses(Program curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            var curves = curProgram.SatisfyCurrentResponses;

            if (curves == null)
            {
                return;
            }

            var filteredCurves = GetFilteredCurves(curves, curProgram);
            var freqsToPlot = ApplyMinLimitAndGetFrequenciesToPlot(filteredCurves, IsFrequencyLoweringEnabled(curProgram));
            LoadSeries(filteredCurves, _Customization.SoftLevel, _Customization.SoftSatisfyCurrentResponseString, freqsToPlot);
            LoadSeries(filteredCurves, _Customization.MediumLevel, _Customization.MediumSatisfyCurrentResponseString, freqsToPlot);
            LoadSeries(filteredCurves, _Customization.LoudLevel, _Customization.LoudSatisfyCurrentResponseString, freqsToPlot);
        }

        /// <summary>
        /// Filters the program's responses, clamps them and works out the plot frequencies, then
        /// loads one series for each of the soft, medium and loud input levels.
        /// </summary>
        private void LoadResponses(Program curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            var curves = curProgram.Responses;
            if (curves == null)
            {
                return;
            }

            var filteredCurves = GetFilteredCurves(curves, curProgram);
            var freqsToPlot = ApplyMinLimitAndGetFrequenciesToPlot(filteredCurves, IsFrequencyLoweringEnabled(curProgram));
            LoadSeries(filteredCurves, _Customization.SoftLevel, _Customization.SoftResponseString, freqsToPlot);
            LoadSeries(filteredCurves, _Customization.MediumLevel, _Customization.MediumResponseString, freqsToPlot);
            LoadSeries(filteredCurves, _Customization.LoudLevel, _Customization.LoudResponseString, freqsToPlot);
        }

        /// <summary>
        /// ApplyMinLimit changes the curves in the collection passed in, not a copy. With frequency
        /// lowering on, each curve's last assigned frequency is added to the plot frequencies when
        /// missing. For example, if the fit frequencies end at 8000 and a curve ends at 5600, then
        /// 5600 is appended at the end of the list, not sorted in.
        /// </summary>
        private List<int> ApplyMinLimitAndGetFrequenciesToPlot(CurveCollection filteredResponses, bool isFrequencyLoweringEnabled)
        {
            // Clone the frequencies so that the shared list is not changed.
            var freqsToPlot = new List<int>(_FitChartFrequencies);
            foreach (var curve in filteredResponses)
            {
                // Output of response is clamped to 0
                curve.ApplyMinLimit(0);

                if (isFrequencyLoweringEnabled)
                {
                    // The response is expected to end at the requested frequency,
                    //    it might not if the highest unclipped frequency is lower - fix this so the chart extends to the end of the response
                    var lastFreq = curve.AssignedFrequencies.LastOrDefault();
                    // The cast truncates the frequency, for example 5600.7 becomes 5600. The
                    // Contains check means curves sharing an end frequency add it once. A curve
                    // with no assigned frequencies contributes 0.
                    if (!freqsToPlot.Contains((int)lastFreq))
                    {
                        freqsToPlot.Add((int)lastFreq);
                    }
                }
            }

            return freqsToPlot;
        }

        /// <summary>
        /// Targets are only shown when the program has a fitting rule. They are cloned so that
        /// clamping to 0 does not change the program's own DisplayTargets collection.
        /// </summary>
        private void LoadTargets(IProgram curProgram)
        {
            if (curProgram == null || curProgram.FittingRule == null)
            {
                return;
            }

            var curves = curProgram.DisplayTargets;
            if (curves == null)
            {
                return;
            }

            var targetCurvesCopy = curves.Clone() as CurveCollection;

            foreach (var curve in targetCurvesCopy)
            {
                // Output of response is clamped to 0
                curve.ApplyMinLimit(0);
            }

            // Uses the LoadSeries overload without a frequency list, unlike the response loaders.
            LoadSeries(targetCurvesCopy, _Customization.SoftLevel, _Customization.SoftTargetString);
            LoadSeries(targetCurvesCopy, _Customization.MediumLevel, _Customization.MediumTargetString);
            LoadSeries(targetCurvesCopy, _Customization.LoudLevel, _Customization.LoudTargetString);
        }

        #endregion Load

        #region Private Constants

        /// <summary>
        /// Cached event args reused by the property setters; each string must match its property
        /// name for bindings to update.
        /// </summary>
        private static readonly PropertyChangedEventArgs _ShowMSGEventArgs = new PropertyChangedEventArgs("ShowMSG");
        private static readonly PropertyChangedEventArgs _ShowMSGClampingEventArgs = new PropertyChangedEventArgs("ShowMSGClamping");
        private static readonly PropertyChangedEventArgs _ShowMaxGainEventArgs = new PropertyChangedEventArgs("ShowMaxGain");
        private static readonly PropertyChangedEventArgs _MSGToolTipEventArgs = new PropertyChangedEventArgs("MSGToolTip");
        private static readonly PropertyChangedEventArgs _MSGClampingToolTipEventArgs = new PropertyChangedEventArgs("MSGClampingToolTip");
        private static readonly PropertyChangedEventArgs _MaxGainToolTipEventArgs = new PropertyChangedEventArgs("MaxGainToolTip");

        #endregion Private Constants

        #region Private Types

        /// <summary>
        /// Keys passed to the string service for the tooltip texts.
        /// </summary>
        private static class LocalStrings
        {
            public const string MSG = "256";
            public const string MSGClamping = "5342";
            public const string MaxGain = "5343";
        }

        /// <summary>
        /// Keys under which the fixed series are registered and looked up; the Kneepoint key is
        /// passed to LoadFreqLoweringRegion.
        /// </summary>
        private static class SeriesNames
        {
            public const string MSG = "MSG";
            public const string MSGClamping = "MSGClamping";
            public const string MaxGain = "MaxGain";
            public const string FrequencyLoweringKneePoint = "Kneepoint";
        }

        #endregion PrivateTypes
    }
}
