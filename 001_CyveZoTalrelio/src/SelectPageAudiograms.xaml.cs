/*
 * Shows the right and left audiogram charts on a selection page and keeps their warning markers,
 * Noah curves and fitting ranges in step with the session. The constructor builds an
 * AudiogramViewModel over the shared Session and registers the local string IDs. Loaded binds that
 * view model, loads the selected products' fitting ranges, and subscribes to WinSession read and
 * property events and to the view model's CurveChanged. Each of those events ends in Refresh or
 * UpdateFittingRangeSelection, and Unloaded removes the subscriptions. Dispose releases the view
 * model, after which the null checks turn the update paths into no-ops.
 */
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Pediatrics;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyveZo.Talrelio
{
    public partial class SelectPageAudiograms: UserControl, IDisposable
    {
        /// <summary>
        /// String IDs, not display text; each is resolved at run time through the string service,
        /// as NotEnoughMainPoints is in HandleExclamationPoint.
        /// </summary>
        private static class LocalStrings
        {
            public const string Audiogram = "2240";
            public const string CurveView = "3367"; // "Curve View"
            public const string FittingRanges = "3388"; // "Fitting Ranges"
            public const string Open = "3389"; // "Open"
            public const string Closed = "3390"; // "Closed"
            public const string BoneConduction = "3391"; // "Bone conduction"
            public const string SpeechBanana = "226"; // "Speech Banana"
            public const string Phonemes = "227"; // "Phonemes"
            public const string SeverityOfLoss = "228"; // "Severity of Loss"
            public const string FamiliarSounds = "229"; // "Familiar Sounds"
            public const string Speech = "1254"; // "Speech"
            public const string UsingZeroDBInput = "5032";
            public const string NotEnoughMainPoints = "5198";
            public const string SourceOfAudiograms = "6018"; // "Source of Audiograms:"
            public const string CounselingOverlays = "6019"; // "Counseling Overlays:"
            public const string MeasurementMethod = "6303";
            public const string TransducerType = "6304"; // "Transducer type";
            public const string MeasuredIn = "6305"; // "Measured in";
            public const string ConventionalAudiogram = "5834"; // "Conventional Audiogram";
            public const string InsituAudiogram = "5846"; // "In Situ Audiogram";
            public const string RECD = "6410"; // "RECD";
            public const string REUG = "6411"; // "REUG";
            public const string EstimatedCorrected = "6412"; // "Estimated/corrected"
            public const string Measured = "6666"; // "Measured";
            public const string NoahAudiogram = "9469"; // "Noah Audiogram";
        }

        #region Fields
        /// <summary>
        /// Not readonly because Dispose sets it to null, so every later use has to check for null
        /// first.
        /// </summary>
        private AudiogramViewModel _ViewModel;
        /// <summary>
        /// Captured from the Session singleton once, so all reads of audiograms and Noah flags go
        /// to the same session object.
        /// </summary>
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        #endregion   

        #region Constructors
        /// <summary>
        /// Throws ArgumentNullException for a missing string manager before any other state is set
        /// up.
        /// </summary>
        public SelectPageAudiograms(IStringServiceManager strManager)
        {
            if (strManager == null) { throw new ArgumentNullException(nameof(strManager), "String Manager cannot be null"); }
            _StringServiceManager = strManager;
            _Session = Session.Instance;
            _ViewModel = new AudiogramViewModel(_Session, _StringServiceManager, false);
            // Registers the LocalStrings class under this control's name with the window session,
            // and does so before InitializeComponent runs.
            WinSession.Instance.AddStrings(nameof(SelectPageAudiograms), typeof(LocalStrings));
            InitializeComponent();

            Name = "SelectPageAudiogramsControl";
            Loaded += SelectPageAudiograms_Loaded;
            Unloaded += SelectPageAudiograms_Unloaded;
        }
        #endregion   

        #region Methods

        /// <summary>
        /// Check to see if there are enough Audiogram Main points. Currently, we only care about
        /// 500Hz, 1k and 2k. Hide or show the exclamation point.
        /// </summary>
        public void UpdateExclamationPoints()
        {
            // Hide exclamation point and show it if not enough main points
            HandleExclamationPoint(EarSide.RIGHT_EAR);
            HandleExclamationPoint(EarSide.LEFT_EAR);
        }

        /// <summary>
        /// Leaves the marker untouched when the session has no audiogram for the ear. Otherwise it
        /// first clears the marker and tooltip, and shows them again only when there is
        /// air-conduction data that lacks the required frequencies.
        /// </summary>
        private void HandleExclamationPoint(EarSide earSide)
        {
            Audiogram audiogram = earSide == EarSide.RIGHT_EAR
                ? _Session.Audiograms[EarSide.RIGHT_EAR]
                : _Session.Audiograms[EarSide.LEFT_EAR];

            if (audiogram != null)
            {
                SetExclamationPointVisibility(earSide, false);
                SetExclamationToolTip(earSide, string.Empty);

                // With no air-conduction data the marker stays hidden; an empty audiogram is not
                // flagged.
                if (audiogram.AirConduction.HasData())
                {
                    bool hasMainPoints = audiogram.HasThreeRequiredACFrequencies();

                    // For example, air-conduction data without all required frequencies gives
                    // hasMainPoints false, so the marker is shown with the NotEnoughMainPoints
                    // text. With all of them present, the marker stays hidden with an empty
                    // tooltip.
                    SetExclamationPointVisibility(earSide, !hasMainPoints);
                    SetExclamationToolTip(earSide, !hasMainPoints
                                                   ? _StringServiceManager.GetStringValueByID(LocalStrings.NotEnoughMainPoints)
                                                   : string.Empty);
                }
            }
        }

        /// <summary>
        /// Does nothing after Dispose or before a side view model exists. An ear value other than
        /// LEFT_EAR or RIGHT_EAR matches neither branch.
        /// </summary>
        private void SetExclamationPointVisibility(EarSide earSide, bool isVisible)
        {
            if (earSide == EarSide.LEFT_EAR && _ViewModel?.LeftChartViewModel != null)
            {
                _ViewModel.LeftChartViewModel.IsExclamationPointVisible = isVisible;
            }
            if (earSide == EarSide.RIGHT_EAR && _ViewModel?.RightChartViewModel != null)
            {
                _ViewModel.RightChartViewModel.IsExclamationPointVisible = isVisible;
            }
        }

        private void SetExclamationToolTip(EarSide earSide, string toolTip)
        {
            if (earSide == EarSide.LEFT_EAR && _ViewModel?.LeftChartViewModel != null)
            {
                _ViewModel.LeftChartViewModel.ExclamationToolTip = toolTip;
            }
            if (earSide == EarSide.RIGHT_EAR && _ViewModel?.RightChartViewModel != null)
            {
                _ViewModel.RightChartViewModel.ExclamationToolTip = toolTip;
            }
        }

        /// <summary>
        /// Handlers may arrive on another thread. In that case the work is marshalled synchronously
        /// to the main thread, so the view model is only touched there.
        /// </summary>
        private void OnWinSessionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(new PropertyChangedEventHandler(DoWinSessionPropertyChanged), sender, e);
            }
            else
            {
                DoWinSessionPropertyChanged(sender, e);
            }
        }

        private void DoWinSessionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to either product selection matters here, and the names must match the
            // WinSession property names exactly.
            if (e.PropertyName == "SelectedProductRight" ||
                e.PropertyName == "SelectedProductLeft")
            {
                UpdateFittingRangeSelection();
            }
        }

        /// <summary>
        /// Turn on/off the current fitting range based on the selected product.
        /// </summary>
        private void UpdateFittingRangeSelection()
        {
            if (_ViewModel != null)
            {
                // If one ear has a product, ranges stay enabled for both. Open ranges are enabled
                // only when some product has open values; otherwise everything is switched off
                // with null products.
                if (WinSession.Instance.SelectedProductRight != null ||
                    WinSession.Instance.SelectedProductLeft != null)
                {
                    _ViewModel.UpdateFittingRanges(true,
                                                   IsOpenFittingRangeAvailable(),
                                                   WinSession.Instance.SelectedProductLeft,
                                                   WinSession.Instance.SelectedProductRight);
                }
                else
                {
                    _ViewModel.UpdateFittingRanges(false, false, null, null);
                }                
            }
        }

        /// <summary>
        /// Called after a device read and after any curve change, so Noah data and the exclamation
        /// markers are recomputed from the current session.
        /// </summary>
        private void Refresh()
        {
            // Verify you have enough main points and ensure the Noah curves are current. 
            UpdateNoahCurvesIfNeeded();
            UpdateExclamationPoints();
        }

        private void ToggleAudiogramChangedListeners(bool attach)
        {
            // Both WinSession handlers are removed first, so a second Loaded does not subscribe
            // them twice and a detach works even if they were never attached.
            WinSession.Instance.ReadCompleted -= OnReadCompletedHandler;
            WinSession.Instance.PropertyChanged -= OnWinSessionPropertyChanged;

            if (attach)
            {
                WinSession.Instance.ReadCompleted += OnReadCompletedHandler;
                WinSession.Instance.PropertyChanged += OnWinSessionPropertyChanged;

                if (_ViewModel != null)
                {
                    _ViewModel.CurveChanged += _ViewModel_CurveChanged;
                }
            }
            else
            {
                if (_ViewModel != null)
                {
                    _ViewModel.CurveChanged -= _ViewModel_CurveChanged;
                }
            }
        }

        /// <summary>
        /// Opens a modal zoom window that shares the clicked chart's side view model. If the sender
        /// is not a Chart, or its DataContext is not an AudiogramChartSideViewModel, nothing is
        /// shown.
        /// </summary>
        private void PopWinForAudiogramDetails(object sender, MouseButtonEventArgs e)
        {
            var wnd = new PreFitAudiogramZoomWindow();
            var audiogramChart = sender as Chart;

            var audiogramChartSideViewModel = (audiogramChart?.DataContext) as AudiogramChartSideViewModel;
            if (audiogramChartSideViewModel != null)
            {
                wnd.DataContext = audiogramChartSideViewModel;
                // Any side other than RIGHT_EAR gets the left-ear title.
                var title = audiogramChartSideViewModel.Side == EarSide.RIGHT_EAR
                                ? WinSession.Instance.GlobalStrings["RightEar"].StringValue
                                : WinSession.Instance.GlobalStrings["LeftEar"].StringValue;
                wnd.Title = title;
                // ShowDialog blocks this handler until the zoom window is closed.
                wnd.ShowDialog();
            }
        }
        #endregion   

        #region Event Handlers

        /// <summary>
        /// Only detaches listeners; the view model stays alive until Dispose, so the control can be
        /// loaded again.
        /// </summary>
        private void SelectPageAudiograms_Unloaded(object sender, RoutedEventArgs e)
        {
            ToggleAudiogramChangedListeners(false);
        }

        private void OnReadCompletedHandler(object sender, EventArgs<CommunicationStatusMessage> e)
        {
            Refresh();
        }

        /// <summary>
        /// Sets the DataContext first so the bindings see the view model before the fitting-range
        /// and Noah data are pushed into it.
        /// </summary>
        private void SelectPageAudiograms_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = _ViewModel;

            InitializeFittingRanges();
            UpdateFittingRangeSelection();
            UpdateNoahCurvesIfNeeded();
            // Listeners are attached only after the initial load, so events raised during setup do
            // not trigger an early Refresh. The closing Refresh then runs the Noah update a second
            // time along with the exclamation check.
            ToggleAudiogramChangedListeners(true);
            Refresh();
        }

        /// <summary>
        /// Ensure the Noah curves symbols are using the "latest" data. Gets latest data from Noah.
        /// Only do this when this page is viewed.
        /// </summary>
        private void UpdateNoahCurvesIfNeeded()
        {
            // Each ear is handled on its own, and only when the session flag asks for it and a
            // Noah audiogram exists for that ear.
            if (_Session.ShouldShowNoahAudiogramLeft)
            {
                var audiogramLeft = _Session.NoahAudiograms[EarSide.LEFT_EAR];
                if (audiogramLeft != null && _ViewModel != null && _ViewModel.LeftChartViewModel != null)
                {
                    _ViewModel.LeftChartViewModel.LoadNoahAudiogram(audiogramLeft);
                }
            }

            if (_Session.ShouldShowNoahAudiogramRight)
            {
                var audiogramRight = _Session.NoahAudiograms[EarSide.RIGHT_EAR];
                if (audiogramRight != null && _ViewModel != null && _ViewModel.RightChartViewModel != null)
                {
                    _ViewModel.RightChartViewModel.LoadNoahAudiogram(audiogramRight);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns null for a null audiogram or when the chosen curve is missing. The audiogram's
        /// UsingInSituCurves flag decides between in-situ and conventional air-conduction data.
        /// </summary>
        private SeriesPoints GetCurve(Audiogram audiogram)
        {
            SeriesPoints seriesPoints = null;

            if (audiogram != null)
            {
                SysCurve curve = null;
                if (audiogram.UsingInSituCurves)
                {
                    curve = audiogram.GetInSituACCurve();
                }
                else
                {
                    curve = audiogram.GetConventionalACCurve();
                }

                if (curve != null)
                {
                    seriesPoints = ChartingHelper.CreateSeriesPointsBasedOnSysCurve(curve);
                }
            }

            return seriesPoints;
        }

        #region Fitting Ranges

        /// <summary>
        /// isClosed selects which view model loader gets the values. A null list, which comes from
        /// a missing product, is passed through unchanged.
        /// </summary>
        private void InitializeFittingRanges(EarSide side, List<FittingRangeValue> fittingRangeValues, bool isClosed)
        {
            // Only a single ear can take a range; BOTH_EARS and NO_EARS are ignored.
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS && _ViewModel != null)
            {
                if (isClosed)
                {
                    _ViewModel.LoadClosedFittingRange(fittingRangeValues, side);
                }
                else
                {
                    _ViewModel.LoadOpenFittingRange(fittingRangeValues, side);
                }
            }
        }

        /// <summary>
        /// Makes four calls, one for each ear and range type, so both the closed and the open
        /// ranges of both products reach the view model.
        /// </summary>
        private void InitializeFittingRanges()
        {
            Product productLeft = WinSession.Instance.SelectedProductLeft;
            Product productRight = WinSession.Instance.SelectedProductRight;
            InitializeFittingRanges(EarSide.LEFT_EAR, productLeft?.ClosedFittingRangeValues, true);
            InitializeFittingRanges(EarSide.LEFT_EAR, productLeft?.OpenFittingRangeValues, false);
            InitializeFittingRanges(EarSide.RIGHT_EAR, productRight?.ClosedFittingRangeValues, true);
            InitializeFittingRanges(EarSide.RIGHT_EAR, productRight?.OpenFittingRangeValues, false);
        }

        /// <summary>
        /// Determine if Open Fitting Range is available.
        /// </summary>
        /// <returns></returns>
        private bool IsOpenFittingRangeAvailable()
        {
            // True when at least one selected product has a non-empty open range list. For
            // example, no left product and a right product with three open values gives true;
            // empty or null lists on both sides give false.
            if ((WinSession.Instance.SelectedProductLeft != null &&
                WinSession.Instance.SelectedProductLeft.OpenFittingRangeValues != null &&
                WinSession.Instance.SelectedProductLeft.OpenFittingRangeValues.Count > 0) ||
                (WinSession.Instance.SelectedProductRight != null &&
                WinSession.Instance.SelectedProductRight.OpenFittingRangeValues != null &&
                WinSession.Instance.SelectedProductRight.OpenFittingRangeValues.Count > 0))
            {
                return true;
            }
            return false;
        }

        #endregion Fitting Ranges

        /// <summary>
        /// Any curve edit in the view model re-runs Refresh, so the markers reflect the edited
        /// data.
        /// </summary>
        private void _ViewModel_CurveChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        #region IDisposable Members

        /// <summary>
        /// Calling this a second time does nothing, because the field is cleared after the view
        /// model is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_ViewModel != null)
            {
                _ViewModel.Dispose();
                _ViewModel = null;
            }
        }
        #endregion
    }
}
