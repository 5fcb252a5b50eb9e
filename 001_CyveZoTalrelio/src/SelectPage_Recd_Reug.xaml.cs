/*
 * Draws predicted and measured RECD or REUG curves on the right and left audiogram controls of
 * this page. On Loaded it builds the view model that matches RemType, which must be set before
 * then, makes it the DataContext, subscribes to its CurveChanged event and draws both ears;
 * Unloaded removes the subscription. Curve changes raised off the main thread are passed back to
 * it before redrawing. A button closes the measurement module and opens a real-ear measurement
 * dialog. Flags in that dialog's result can then reopen the module, prompt for a reconnect, or
 * both.
 */
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Pediatrics;
using CyveZo.Fuse.UI.Pediatrics.Views;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Fuse = CyveZo.Fuse;
using Common = CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Config;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for SelectPageRecdReug.xaml
    /// </summary>
    public partial class SelectPageRecdReug
    {
        /// <summary>
        /// Read from the configuration manager in the constructor and passed to both view models
        /// and to the measurement dialog.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// Static, so one flag is shared by every instance of the page; it stops Refresh from
        /// re-entering while curves are being set.
        /// </summary>
        private static bool _IsRefreshing;

        /// <summary>
        /// Built once, on the first Loaded; later Loaded events reuse it, so changing RemType
        /// afterwards does not replace the view model.
        /// </summary>
        public CyveZo.Fuse.UI.Pediatrics.REMBaseViewModel ViewModel { get; private set; }

        /// <summary>
        /// Required dependency property.
        /// </summary>
        public static readonly DependencyProperty RemTypeProperty =
            DependencyProperty.Register("RemType", typeof(CyveZo.Fuse.Common.RemDataType), typeof(SelectPageRecdReug), new PropertyMetadata(CyveZo.Fuse.Common.RemDataType.Undefined));

        // Define string resources defined elsewhere (with the string resource editor). This allows localization in the future, after launch.
        private static class LocalStrings
        {
            /// <summary>
            /// Registered with the window session under the page name in the constructor, except in
            /// design mode.
            /// </summary>
            public const string CurveView = "3367";
            public const string Predicted = "6665";
            public const string Measured = "6666";
            public const string UsePredictedRecd = "6667"; //This string can depend on whether we are in RECD or REUG mode
            public const string UseMeasuredRecd = "6668"; //This string can depend on whether we are in RECD or REUG mode
            public const string UsePredictedReug = "6669"; //This string can depend on whether we are in RECD or REUG mode
            public const string UseMeasuredReug = "6670"; //This string can depend on whether we are in RECD or REUG mode
            public const string MeasurementConditions = "6664";
            public const string ReferenceCoupler = "6663";
            public const string AccuracyOfSelection = "6671";
            public const string OpenEntry = "6672";
            public const string InfoText = "6673";
        }

        /// <summary>
        /// Gets or sets the RemDataType property.
        /// </summary>
        public Common.RemDataType RemType
        {
            get
            {
                // The metadata default is Undefined, which Loaded rejects.
                return (Common.RemDataType)GetValue(RemTypeProperty);
            }

            set
            {
                SetValue(RemTypeProperty, value);
            }
        }

        public SelectPageRecdReug()
        {
            // In design mode RemType is forced to REUG and no strings are registered.
            if (Session.Instance.IsInDesignMode)
            {
                RemType = Common.RemDataType.REUG;
            }
            else
            {
                WinSession.Instance.AddStrings("SelectPageRecdReug", typeof(LocalStrings));
            }

            InitializeComponent();
            // Construction resets the shared static guard for every page instance, not only this
            // one.
            _IsRefreshing = false;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        private void Refresh()
        {
            try
            {
                if (!_IsRefreshing)
                {
                    _IsRefreshing = true;

                    //Refresh Audiogram graphs
                    AddCurvesToAGControl(Common.EarSide.RIGHT_EAR, RightAudiogram);
                    AddCurvesToAGControl(Common.EarSide.LEFT_EAR, LeftAudiogram);
                }
            }
            finally
            {
                // The finally clears the flag whether drawing finishes or throws.
                _IsRefreshing = false;
            }
        }

        private void AddCurvesToAGControl(Common.EarSide earSide, CyveZo.Fuse.UI.CustomControls.AudiogramCtrl agCtrl) 
        {
            if (agCtrl == null)
            {
                throw new NullReferenceException();
            }
            // If neither box is checked, an empty list is still passed to SetCurves.
            var curveList = new List<UICurve>();
            if (ViewModel != null)
            {
                if (ViewModel.IsPredictedChecked)
                {
                    // The predicted curve is always gray; the ear side picks the left or right
                    // estimate.
                    var predictedCurve = new UICurve(earSide == Common.EarSide.LEFT_EAR ? ViewModel.EstimatedLeft : ViewModel.EstimatedRight, earSide);
                    predictedCurve.CurveStroke = System.Windows.Media.Brushes.Gray;
                    curveList.Add(predictedCurve);
                }
                if (ViewModel.IsMeasuredChecked)
                {
                    var measuredCurve = new UICurve(earSide == Common.EarSide.LEFT_EAR ? ViewModel.MeasuredLeft : ViewModel.MeasuredRight, earSide);

                    // The measured stroke is the chart default for RECD or REUG on this ear; for
                    // any other RemType the curve keeps the stroke it was built with.
                    switch (RemType)
                    {
                        case Common.RemDataType.RECD:
                            measuredCurve.CurveStroke = Common.ChartSymbols.GetDefaultCurveStroke(Common.CurveTypes.RECD, Common.InputLevels.Undefined, earSide);
                            break;
                        case Common.RemDataType.REUG:
                            measuredCurve.CurveStroke = Common.ChartSymbols.GetDefaultCurveStroke(Common.CurveTypes.REUG, Common.InputLevels.Undefined, earSide);
                            break;
                    }

                    curveList.Add(measuredCurve);
                }
                // Without a view model SetCurves is never called, so the control keeps whatever
                // curves it already had.
                agCtrl.SetCurves(curveList);
            }
        }

        private void SelectPageRecdReug_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (ViewModel == null)
            {
                switch (RemType)
                {
                    case Common.RemDataType.Undefined:
                        // RemType must be set before the page loads, or loading throws here.
                        throw new ArgumentNullException("You must provide a valid RemDataType.");
                    case Common.RemDataType.RECD:
                        ViewModel = new RecdViewModel(Session.Instance, _StringServiceManager, false);
                        break;
                    case Common.RemDataType.REUG:
                        ViewModel = new ReugViewModel(Session.Instance, _StringServiceManager, false);
                        break;
                }

                DataContext = ViewModel;
            }

            // Subscribing on each Loaded and unsubscribing on each Unloaded keeps one handler per
            // load cycle, so a page that is loaded again is not refreshed twice per change.
            ToggleAudiogramChangedListeners(true);
            Refresh();
        }

        private void SelectPageRecdReug_Unloaded(object sender, RoutedEventArgs e)
        {
            ToggleAudiogramChangedListeners(false);
        }

        private void OnCurveChanged(object sender, EventArgs e)
        {
            // On another thread the handler calls itself through the main thread with the same
            // arguments and returns; that second call passes the check and refreshes.
            if (!Common.ThreadManager.MainThread.CheckAccess())
            {
                //this is to make sure that we get back to the UI thread properly from the Measured Chart
                Common.ThreadManager.MainThread.Invoke(new EventHandler(OnCurveChanged), new object[] { sender, e } );
                return;
            }
            Refresh();
        }

        private void ToggleAudiogramChangedListeners(bool attach)
        {
            if (ViewModel != null)
            {
                if (attach)
                {
                    ViewModel.CurveChanged += OnCurveChanged;
                }
                else
                {
                    ViewModel.CurveChanged -= OnCurveChanged;
                }
            }
        }

        private void OpenDialogButton(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current session, the REM type and the framework controller
            // from the window session.
            RealEarMeasurementsDialog dia = new RealEarMeasurementsDialog(Session.Instance, RemType, _StringServiceManager, WinSession.Instance.FrameWorkControllerInstance);
            if (dia != null)
            {
                //Close Measured Chart to avoid issues with communication.
                WinSession.Instance.CloseRemModule();

                // ShowDialog blocks until the dialog closes, so the result checks below see its
                // final DialogResult.
                dia.ShowDialog();

                // handle result
                if (dia.DialogResult != null)
                {
                    // The result is read as flags, and each flag is tested on its own: a result
                    // carrying both reopens the module and then prompts for a reconnect.
                    Common.PediatricDialogResults result = (Common.PediatricDialogResults)dia.DialogResult;
                    if (result.HasFlag(Common.PediatricDialogResults.OpenRemModule))
                    {
                        //Open Measured Chart
                        WinSession.Instance.OpenRemModuleForRealEarMeasurements();
                    }
                    if (result.HasFlag(Common.PediatricDialogResults.ReconnectRequested))
                    {
                        //Refresh Device Connection
                        WinSession.Instance.PromptForReconnect();
                    }
                }
            }
        }
    }
}
