/*
 * Backs the print preview dialog for an education page. Initialize takes the FrameworkElement
 * passed as DialogContext and exposes its size and a uniformly stretched VisualBrush of it for the
 * preview. The constructor fills in the patient name, fitter name and today's date from the
 * session properties and wires the Close, Print and Add Message commands. Printing shows the
 * system print dialog and hides the element's AddButton. It then wraps a brush of the element in a
 * Viewbox inside a padded Border sized to the printable area, prints that Border, and shows the
 * button again.
 */
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Prism.Commands;
using System.Printing;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Counseling.ViewModels
{
    public class PatientEducationPrintDialogViewModel: BaseViewModel
    {
        #region strings

        /// <summary>
        /// Placeholder text registered only in design mode. Each key matches the name of a
        /// RunTimeStringIDs constant.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> ExplanationsString = new Tuple<string, ObjectName>("CLOSE", new ObjectName(-1, "Close"));
            /// <summary>
            /// nameof(Print) here names this class's Print method and yields the text "Print".
            /// </summary>
            public static readonly Tuple<string, ObjectName> DrawingToolString = new Tuple<string, ObjectName>("PRINT", new ObjectName(-1, nameof(Print)));
            public static readonly Tuple<string, ObjectName> YourDispenserString = new Tuple<string, ObjectName>("YOUR_DISPENSER", new ObjectName(-1, "Your Dispenser:"));
            public static readonly Tuple<string, ObjectName> AudiologistNotesString = new Tuple<string, ObjectName>("AUDIOLOGIST_NOTES", new ObjectName(-1, "Audiologist Notes"));
        }

        internal static class RunTimeStringIDs
        {
            public const string CLOSE = "2874"; // Close
            public const string PRINT = "2936"; // Print
            public const string YOUR_DISPENSER = "9704"; // Your Dispenser
            public const string AUDIOLOGIST_NOTES = "9705"; // Audiologist Notes
            public const string ADD_MESSAGE = "9750";
        }

        #endregion

        #region Fields

        private IPreferenceService _PreferenceService;
        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private VisualBrush _VisualBrushToPrint;
        private double _VisualToPrintWidth;
        private double _VisualToPrintHeight;
        private bool _IsMessageTextVisible;

        #endregion Fields

        #region constructors
        /// <summary>
        /// With every dependency null, GetSessionInfo finds no patient, so only FittingDate is
        /// filled.
        /// </summary>
        public PatientEducationPrintDialogViewModel()
            : this(null, null, null, null, null)
        {
        }

        public PatientEducationPrintDialogViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            ICyveZoLogger logger,
            IPreferenceService preferenceService,
            IFittingAPISessionPropertiesHandler sessionProperties
            )
            : base(stringService, cyvezoDialogService)
        {
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            _PreferenceService = preferenceService;
            _SessionProperties = sessionProperties;
            // Session details are read once here, so later changes to the session are not shown.
            GetSessionInfo();
            ConfigureCommands();
        }
        #endregion constructors

        #region Properties

        /// <summary>
        /// Plain auto-properties with no change notification, filled once by GetSessionInfo during
        /// construction.
        /// </summary>
        public string PatiantName { get; set; }
        public string FitterName { get; set; }
        public string FittingDate { get; set; }
        public VisualBrush VisualBrushToPrint
        {
            get => _VisualBrushToPrint;
            set => SetProperty(ref _VisualBrushToPrint, value);
        }

        public double VisualToPrintWidth
        {
            get => _VisualToPrintWidth;
            set => SetProperty(ref _VisualToPrintWidth, value);
        }

        public double VisualToPrintHeight
        {
            get => _VisualToPrintHeight;
            set => SetProperty(ref _VisualToPrintHeight, value);
        }

        public bool IsMessageTextVisible
        {
            get => _IsMessageTextVisible;
            set => SetProperty(ref _IsMessageTextVisible, value);
        }

        public ICommand CloseCommand { get; private set; }
        public ICommand PrintCommand { get; private set; }
        public ICommand AddMessageCommand { get; private set; }

        #endregion Properties

        #region public overrides

        /// <summary>
        /// Uses the context only if it is a FrameworkElement. ActualWidth and ActualHeight are
        /// copied at this moment, so an element that has not yet been laid out gives 0 by 0. The
        /// brush keeps referring to the live element and stretches it uniformly into the preview.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (DialogContext is FrameworkElement visualToPrint)
            {
                VisualToPrintWidth = visualToPrint.ActualWidth;
                VisualToPrintHeight = visualToPrint.ActualHeight;
                var visual = new VisualBrush(visualToPrint) { Stretch = Stretch.Uniform };
                VisualBrushToPrint = visual;
            }
        }

        #endregion public overrides

        #region private

        /// <summary>
        /// Does nothing unless the parameter is a FrameworkElement and the user confirms the system
        /// print dialog.
        /// </summary>
        private void Print(object visualToPrint)
        {
            if (visualToPrint is FrameworkElement visual)
            {
                var printDialog = new PrintDialog();
                var dialogResult = printDialog.ShowDialog();
                if (dialogResult == true)
                {
                    // Hides the button named AddButton inside the element so it does not appear on
                    // paper; the second SetElementOpacity call after PrintVisual makes it visible
                    // again.
                    SetElementOpacity("AddButton", visual, 0);

                    // PageImageableArea gives the printable origin and extent for the chosen
                    // printer and ticket.
                    var pageMargins = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket).PageImageableArea;

                    var border = new Border
                    {
                        VerticalAlignment = VerticalAlignment.Top
                    };
                    // When the printable origin is positive on both axes, the same offsets pad all
                    // four sides; otherwise a uniform padding of 40 is used. For example, an
                    // origin of 18 by 24 gives padding of left 18, top 24, right 18 and bottom 24.
                    if (pageMargins.OriginWidth > 0 && pageMargins.OriginHeight > 0)
                    {
                        border.Padding = new Thickness(pageMargins.OriginWidth, pageMargins.OriginHeight, pageMargins.OriginWidth, pageMargins.OriginHeight);
                    }
                    else
                    {
                        border.Padding = new Thickness(40);
                    }

                    var viewBox = new Viewbox()
                    {
                        Stretch = Stretch.Uniform
                    };

                    // A rectangle filled with a VisualBrush of the element, at the element's
                    // current size, lets the Viewbox scale a copy while the element itself stays
                    // in its own tree.
                    var rect = new Rectangle
                    {
                        Width = visual.ActualWidth,
                        Height = visual.ActualHeight,
                        Fill = new VisualBrush(visual)
                    };

                    viewBox.Child = rect;
                    border.Child = viewBox;

                    var printSize = new Size(pageMargins.ExtentWidth, pageMargins.ExtentHeight);
                    var printableAreaTopLeft = new Point(pageMargins.OriginWidth, pageMargins.OriginHeight);
                    var suggestedVisualPosition = new Rect(printableAreaTopLeft, printSize);

                    // Layout is run by hand because the Border is never shown on screen; without
                    // Measure and Arrange it would have no size when printed.
                    viewBox.Measure(printSize);
                    viewBox.Arrange(suggestedVisualPosition);

                    border.Measure(printSize);
                    border.Arrange(suggestedVisualPosition);

                    // The empty string is the print job description.
                    printDialog.PrintVisual(border, string.Empty);

                    SetElementOpacity("AddButton", visual, 1);
                }
            }
        }

        /// <summary>
        /// Only sets IsMessageTextVisible to true; nothing in this class sets it back to false.
        /// </summary>
        private void AddMessage()
        {
            IsMessageTextVisible = true;
        }

        private Task Close()
        {
            return RaiseRequestClose(null, null);
        }

        private void ConfigureCommands()
        {
            CloseCommand = new DelegateCommand(() => Close().Await());
            PrintCommand = new DelegateCommand<object>(Print);
            AddMessageCommand = new DelegateCommand(AddMessage);
        }

        /// <summary>
        /// The names are filled only when the session has a patient: PatiantName joins the first
        /// and last names with a space, and FitterName takes the patient record's CreatedBy.
        /// FittingDate is always today's date in the current culture's short format, not a date
        /// read from the session.
        /// </summary>
        private void GetSessionInfo()
        {
            if (_SessionProperties?.Patient != null)
            {
                PatiantName = $"{_SessionProperties.Patient.FirstName} {_SessionProperties.Patient.LastName}";
                FitterName = _SessionProperties.Patient.CreatedBy;
            }
            FittingDate = DateTime.Now.ToShortDateString();
        }

        /// <summary>
        /// Looks for a Button with the given name under visualParent and sets its opacity; if none
        /// is found, nothing changes. Opacity keeps the button's layout space, so the printed page
        /// is arranged the same way as the screen.
        /// </summary>
        private void SetElementOpacity(string elementName, FrameworkElement visualParent, double opacity)
        {
            if (VisualTreeHelpers.FindChild<Button>(visualParent, elementName) is UIElement targetElement)
            {
                targetElement.Opacity = opacity;
            }
        }

        #endregion private
    }
}
