/*
 * Drives a looping probe-tube animation from a measured response curve and reports progress text
 * and state for one ear side. A host supplies the curve and an animate action, then calls
 * StartAnimation. Each cycle picks a target slider position from the curve and sets
 * AnimationMessage and ProgressState for that position. It then hands the action the current and
 * target positions, with AnimateTheCircle as the completion callback. The target comes from a dip
 * in one frequency band when the peak in another band is strong enough, mapped through the
 * DipPositionsOnAnimationSlider table; any failed check gives 0.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Prism.Commands;

using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class ProbeTubeAnimationViewModel : BaseViewModel
	{
		#region private members

		/// <summary>
		/// Start of the next animated segment; StartAnimation resets it and each hand-off to the
		/// animate action advances it.
		/// </summary>
		private double _CurrentPosition;
		/// <summary>
		/// Used only to label a log line.
		/// </summary>
		private EarSide _Side;
		private IDomainCurve _Curve;
		/// <summary>
		/// Receives the start position, the target position and the callback to run when the
		/// segment ends.
		/// </summary>
		private Action<double, double, Action> _AnimateAction;
		private bool _CanAnimate;
		private bool _ShowStatusMessage;
        private ObjectName _AnimationMessage;
        private ObjectName _StatusText;
        private ProgressStates _ProgressState;

        #endregion private members

        #region public properties

        public bool CanAnimate
        {
            get { return _CanAnimate; }
            set { SetProperty(ref _CanAnimate, value); }
        }

        public bool ShowStatusMessage
        {
            get { return _ShowStatusMessage; }
            set { SetProperty(ref _ShowStatusMessage, value); }
        }

        public ObjectName AnimationMessage
        {
            get { return _AnimationMessage; }
            set { SetProperty(ref _AnimationMessage, value); }
        }

        public ObjectName StatusText
        {
            get { return _StatusText; }
            set { SetProperty(ref _StatusText, value); }
        }

        public ProgressStates ProgressState
        {
            get { return _ProgressState; }
            set { SetProperty(ref _ProgressState, value); }
        }

        #endregion public properties

        #region ctor

        /// <summary>
        /// CanAnimate starts false, so nothing moves until StartAnimation is called with true;
        /// StatusText is read once here from the runtime string IDs added just before.
        /// </summary>
        public ProbeTubeAnimationViewModel(EarSide side, IStringServiceManager stringServiceManager) : base(stringServiceManager)
        {
            CanAnimate = false;
            _Side = side;
            AddStrings(typeof(RunTimeStringIDs));
            StatusText = GetString(RunTimeStringIDs.Status);
        }

        #endregion ctor


        #region public methods

        /// <summary>
        /// SetAnimateAction and SetAnimationCurve should be called first: without a curve every
        /// target is 0, and without an action the message and state update but no segment plays.
        /// Each start resets the start position to StartPosition.
        /// </summary>
        public void StartAnimation(bool canAnimate, bool showStatusMessage = false)
        {
            CanAnimate = canAnimate;
            _CurrentPosition = ProbeTubeAnimationConstants.StartPosition;
            ShowStatusMessage = showStatusMessage;

            AnimateTheCircle();
        }

        public void SetAnimateAction(Action<double, double, Action> animateAction)
        {
            _AnimateAction = animateAction;
        }

        /// <summary>
        /// A replacement curve takes effect at the next cycle, because each cycle reads the field
        /// again.
        /// </summary>
        public void SetAnimationCurve(IDomainCurve curve)
        {
            _Curve = curve;
        }


        #endregion public methods

        #region private methods

        /// <summary>
        /// Each call plays one segment, and the chain continues only if the action invokes the
        /// callback it receives. Setting CanAnimate to false stops the chain at the next call.
        /// </summary>
        private void AnimateTheCircle()
        {
            if (CanAnimate)
            {
                var newPosition = DetermineThePositionOnAnimation(_Curve);
                SetInformationMessage(newPosition);
                if (_AnimateAction != null)
                {
                    _AnimateAction.Invoke(_CurrentPosition, newPosition, AnimateTheCircle);
                    // The start position advances only after the hand-off, so the next segment
                    // begins where this one was asked to end.
                    _CurrentPosition = newPosition;
                }
            }
        }

        /// <summary>
        /// Returns 0 unless every check passes: the curve has points, its loudest point lies in the
        /// peak band, that band's peak reaches MinimumPeak, the dip band has a point, and the peak
        /// intensity plus DipIdentifier exceeds the dip intensity.
        /// </summary>
        private double DetermineThePositionOnAnimation(IDomainCurve curve)
        {
            double position = 0;

            if (curve?.CurvePoints?.Any() == true)
            {
                // The descending order is used only to find the loudest point for the band test;
                // after that, only the band-limited peak and dip matter.
                var orderedCurve = curve.CurvePoints.OrderByDescending(p => p.Intensity);
                var peakPoint = orderedCurve?.FirstOrDefault();

                if (peakPoint?.Frequency >= ProbeTubeAnimationConstants.PeakPositionStart && peakPoint?.Frequency <= ProbeTubeAnimationConstants.PeakPositionEnd)
                {
                    var peak = FindPeak(curve.CurvePoints.Where(p => p.Frequency >= ProbeTubeAnimationConstants.PeakPositionStart && p.Frequency <= ProbeTubeAnimationConstants.PeakPositionEnd));
                    var dip = FindDip(curve.CurvePoints.Where(p => p.Frequency >= ProbeTubeAnimationConstants.DipPositionStart && p.Frequency <= ProbeTubeAnimationConstants.DipPositionEnd));

                    CyveZoLogger.Instance.Log($"Peak at {peak?.Frequency}:{peak?.Intensity}");
                    CyveZoLogger.Instance.Log($"Dip at {dip?.Frequency}:{dip?.Intensity}");

                    if (peak?.Intensity >= ProbeTubeAnimationConstants.MinimumPeak)
                    {
                        double dipIdentifier = ProbeTubeAnimationConstants.DipIdentifier;

                        // Lifted nullable arithmetic makes the test false when the peak is null.
                        // For example, with a peak of 12 and a DipIdentifier of -3, only a dip
                        // below 9 is accepted.
                        if (dip != null && peak?.Intensity + dipIdentifier > dip.Intensity)
                        {
                            position = FindPositionOnAnimationSlider(dip);
                            CyveZoLogger.Instance.Log($"{_Side}: Dip found. Animation position is {position}");
                        }
                    }
                }
            }
            return position;
        }
        /// <summary>
        /// Returns the first point with the strictly highest intensity, or null for null or empty
        /// input. The sequence is enumerated several times, so a lazy Where filter is re-run each
        /// time.
        /// </summary>
        private IPoint FindPeak(IEnumerable<IPoint> points)
        {
            if (points != null && points.Any())
            {
                var peak = points.First();

                foreach (var p in points)
                {
                    if (p.Intensity > peak.Intensity)
                    {
                        peak = p;
                    }
                }
                return peak;
            }
            return null;
        }
        /// <summary>
        /// Unlike FindPeak, a tie moves the result forward, so the last of the lowest points wins:
        /// intensities 5, 2, 2 give the third point. Null or empty input gives null.
        /// </summary>
        private IPoint FindDip(IEnumerable<IPoint> points)
        {
            if (points != null && points.Any())
            {
                var dip = points.First();

                foreach (var p in points)
                {
                    if (p.Intensity <= dip.Intensity)
                    {
                        dip = p;
                    }
                }
                return dip;
            }
            return null;
        }

        /// <summary>
        /// Floor lookup in the slider table: returns the value of the largest key not above the dip
        /// frequency. The first and last keys act as bounds, so keys must enumerate in ascending
        /// order. Example: with keys 1000 and 2000 mapped to 0.2 and 0.4, a dip at 1500 gives 0.2
        /// and one at 2000 gives 0.4. A null point or an out-of-range frequency gives 0.
        /// </summary>
        private double FindPositionOnAnimationSlider(IPoint dipPoint)
        {
            if (dipPoint != null)
            {
                if (dipPoint.Frequency >= ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.First().Key)
                {
                    if (dipPoint.Frequency <= ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.Last().Key)
                    {
                        for (int i = 0; i < ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.Count; i++)
                        {
                            if (dipPoint.Frequency == ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.Keys.ElementAt(i))
                            {
                                return ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.Values.ElementAt(i);
                            }
                            // The upper-bound check keeps i + 1 in range here, because a frequency
                            // equal to the last key returns at the exact-match test first.
                            if (dipPoint.Frequency > ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.Keys.ElementAt(i) && dipPoint.Frequency < ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.Keys.ElementAt(i + 1))
                            {
                                return ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.Values.ElementAt(i);
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps a position back to its frequency by reverse lookup in the slider table. The first
        /// entry with that value wins, and no match gives the default key. The frequency then
        /// selects one of three message and state pairs.
        /// </summary>
        private void SetInformationMessage(double newPosition)
        {
            var frequency = ProbeTubeAnimationConstants.DipPositionsOnAnimationSlider.FirstOrDefault(dp => dp.Value == newPosition).Key;

            // From DipPositionStart up to, but not including, DipPositionTarget means Progress; at
            // or above the target means Good; anything else means Waiting.
            if (frequency >= ProbeTubeAnimationConstants.DipPositionStart && frequency < ProbeTubeAnimationConstants.DipPositionTarget)
            {
                AnimationMessage = GetString(RunTimeStringIDs.AlmostThere);
                ProgressState = ProgressStates.Progress;
            }
            else if (frequency >= ProbeTubeAnimationConstants.DipPositionTarget)
            {
                AnimationMessage = GetString(RunTimeStringIDs.YouAreAllSet);
                ProgressState = ProgressStates.Good;
            }
            else
            {
                AnimationMessage = GetString(RunTimeStringIDs.KeepGoing);
                ProgressState = ProgressStates.Waiting;
            }
        }

        /// <summary>
        /// Event-handler form of the completion callback, continuing the cycle the same way.
        /// </summary>
        private void Animation_Completed(object sender, EventArgs e)
        {
            AnimateTheCircle();
        }

        #endregion private methods
        /// <summary>
        /// Identifiers passed to GetString for the messages this view model shows.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string AlmostThere = "10867";
            public static readonly string KeepGoing = "10868";
            public static readonly string YouAreAllSet = "10866";
            public static readonly string Status = "10865";
        }

        /// <summary>
        /// Pairs each message name with an ObjectName built from -1 and the same name.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> AlmostThere = new Tuple<string, ObjectName>("AlmostThere", new ObjectName(-1, "AlmostThere"));
            public static readonly Tuple<string, ObjectName> KeepGoing = new Tuple<string, ObjectName>("KeepGoing", new ObjectName(-1, "KeepGoing"));
            public static readonly Tuple<string, ObjectName> YouAreAllSet = new Tuple<string, ObjectName>("YouAreAllSet", new ObjectName(-1, "YouAreAllSet"));
            public static readonly Tuple<string, ObjectName> Status = new Tuple<string, ObjectName>("Status", new ObjectName(-1, "Status"));
        }
    }
}
