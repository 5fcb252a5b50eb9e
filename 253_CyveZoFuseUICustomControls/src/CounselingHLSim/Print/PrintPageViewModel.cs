/*
 * Builds a printable page for a counseling audiogram from a CounselingPrintInfo and an on-screen
 * chart grid. The constructor checks its inputs and registers the local string IDs with the shared
 * UIStringHelper if they are missing. It creates a PrintDialog whose printable area sizes both the
 * page and a screenshot of the chart, fills the bindable properties, then lays the page out
 * off-screen. Print shows the dialog and prints the prepared page only on confirmation, and
 * Dispose releases the page.
 */
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;
using CyveZo.Fuse.UI.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Print
{
    /// <summary>
    /// View model for PrintPage control
    /// </summary>
    public class PrintPageViewModel : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Key under which LocalStringIDs are added to the shared UIStringHelper; the constructor
        /// checks for it so the strings are added only when absent.
        /// </summary>
        const string PrintPageStrings = "PrintPageStrings";
        /// <summary>
        /// Share of the printable height given to the chart screenshot, so a printable height of
        /// 1056 yields an image 792 high and leaves the rest for the page's other content.
        /// </summary>
        const double MAIN_CHART_HEIGHT_RATIO = 0.75;
        /// <summary>
        /// String ID of the audiogram name that marks an in-situ audiogram; a match selects the
        /// in-situ air conduction symbol instead of the normal one.
        /// </summary>
        const long INSITU_STRING_ID = 5846;


        /// <summary>
        /// Chart grid captured into an image when the page is prepared; only read, never changed
        /// here.
        /// </summary>
        Grid _AudiogramChart;
        /// <summary>
        /// Dialog created once per view model; its printable area sizes the page and the
        /// screenshot, and it later performs the print.
        /// </summary>
        PrintDialog _PrintDialog;
        /// <summary>
        /// Page bound to this view model and laid out before Print is called.
        /// </summary>
        PrintPage _Page;
        IStringServiceManager _StringService;

        string _PatientName;
        string _AudiogramCreatedDate;
        Panel _Audiogram;
        string _AudiogramName;
        bool _IsPatientAudiogram;
        string _Side;
        Common.NodeShape _ACSymbol;
        Common.NodeShape _BCSymbol;
        Common.NodeShape _UCLSymbol;
        Common.NodeShape _InsituACSymbol;
        System.Windows.Media.Brush _EarBrush;

        /// <summary>
        /// Gets UI strings dictionary
        /// </summary>
        public Dictionary<string, UIStrings> Strings
        {
            // Reads the shared helper on every access, so after construction the dictionary also
            // holds the PrintPageStrings entry.
            get
            {
                return UIStringHelper.Instance.Strings;
            }
        }

        /// <summary>
        /// Gets or sets patient name
        /// </summary>
        public string PatientName
        {
            get
            {
                return _PatientName;
            }
            set
            {
                _PatientName = value;
                RaisePropertyChanged("PatientName");
            }
        }

        /// <summary>
        /// Gets or sets short date string
        /// </summary>
        public string AudiogramCreatedDate
        {
            get
            {
                return _AudiogramCreatedDate;
            }
            set
            {
                _AudiogramCreatedDate = value;
                RaisePropertyChanged("AudiogramCreatedDate");
            }
        }
        
        /// <summary>
        /// Gets or sets audiogram panel
        /// </summary>
        public Panel Audiogram
        {
            get
            {
                return _Audiogram;
            }
            set
            {
                _Audiogram = value;
                RaisePropertyChanged("Audiogram");
            }
        }

        /// <summary>
        /// Gets or sets audiogram name
        /// </summary>
        public string AudiogramName
        {
            get
            {
                return _AudiogramName;
            }
            set
            {
                _AudiogramName = value;
                RaisePropertyChanged("AudiogramName");
            }
        }

        /// <summary>
        /// Gets or sets value indication if current audiogram is patient's one
        /// </summary>
        public bool IsPatientAudiogram
        {
            get
            {
                return _IsPatientAudiogram;
            }
            set
            {
                _IsPatientAudiogram = value;
                RaisePropertyChanged("IsPatientAudiogram");
            }
        }

        /// <summary>
        /// Gets or sets side indicator
        /// </summary>
        public string Side
        {
            get
            {
                return _Side;
            }
            set
            {
                _Side = value;
                RaisePropertyChanged("Side");
            }
        }

        /// <summary>
        /// Gets or sets air conduction symbol
        /// </summary>
        public Common.NodeShape ACSymbol
        {
            get
            {
                return _ACSymbol;
            }
            set
            {
                _ACSymbol = value;
                RaisePropertyChanged("ACSymbol");
            }
        }

        /// <summary>
        /// Gets or sets bone conduction symbol
        /// </summary>
        public Common.NodeShape BCSymbol
        {
            get
            {
                return _BCSymbol;
            }
            set
            {
                _BCSymbol = value;
                RaisePropertyChanged("BCSymbol");
            }
        }

        /// <summary>
        /// Gets or sets uncomfortable level symbol
        /// </summary>
        public Common.NodeShape UCLSymbol
        {
            get
            {
                return _UCLSymbol;
            }
            set
            {
                _UCLSymbol = value;
                RaisePropertyChanged("UCLSymbol");
            }
        }


        /// <summary>
        /// Gets or sets Insitu AC symbol
        /// </summary>
        public Common.NodeShape InsituACSymbol
        {
            get
            {
                return _InsituACSymbol;
            }
            set
            {
                _InsituACSymbol = value;
                RaisePropertyChanged("InsituACSymbol");
            }
        }

        /// <summary>
        /// Gets or sets ear brush
        /// </summary>
        public Brush EarBrush
        {
            get
            {
                return _EarBrush;
            }
            set
            {
                _EarBrush = value;
                RaisePropertyChanged("EarBrush");
            }
        }



        /// <summary>
        /// Initializes a new instance of the <see cref="PrintPageViewModel"/> class.
        /// </summary>
        /// <param name="info">Print information</param>
        /// <param name="audiogramChart">Audiogram chart </param>
        /// <param name="stringService">String service</param>
        public PrintPageViewModel(CounselingPrintInfo info, Grid audiogramChart, IStringServiceManager stringService)
        {
            // Any null argument throws before any field is set, so a constructed instance always
            // has a chart, dialog and string service.
            if (info == null || audiogramChart == null || stringService == null)
            {
                throw new ArgumentNullException("Wrong argument in PrintControl");
            }

            // The helper is a shared instance, so the check keeps a second view model from adding
            // the same key twice.
            if (!UIStringHelper.Instance.Strings.ContainsKey(PrintPageStrings))
            {
                UIStringHelper.Instance.AddStrings(PrintPageStrings, typeof(LocalStringIDs));
            }
            
            _AudiogramChart = audiogramChart;
            // The dialog must exist before PreparePrintPage, which reads PrintableAreaWidth and
            // PrintableAreaHeight from it.
            _PrintDialog = new PrintDialog();
            _StringService = stringService;

            PreparePrintPage(info);
        }

        /// <summary>
        /// Prints the current data
        /// </summary>
        public void Print()
        {
            var dialogShow = _PrintDialog.ShowDialog();
            // ShowDialog returns a nullable bool; comparing with true treats both false and null
            // as a cancel, so nothing is printed then.
            if (dialogShow == true)
            _PrintDialog.PrintVisual(_Page, string.Empty);
        }

        #region Private Methods

        private void PreparePrintPage(CounselingPrintInfo info)
        {
            // The page is created before the properties are set, so each setter's
            // RaisePropertyChanged reaches the page's bindings.
            _Page = new PrintPage(this);
            _Page.Width = _PrintDialog.PrintableAreaWidth;
            _Page.Height = _PrintDialog.PrintableAreaHeight;

            PatientName = info.PatientName;
            // Formatted with the current culture's short date pattern.
            AudiogramCreatedDate = info.AudiogramCreatedDate.ToShortDateString();
            AudiogramName = GetAudiogramName(info);
            Side = GetEarSideString(info.Type);
            // True only for the two patient types; Normal, Age and Typical audiograms give false.
            IsPatientAudiogram = info.Type == CounselingAudiogramType.PatientLeft
                || info.Type == CounselingAudiogramType.PatientRight;
            EarBrush = AudiogramSymbolGetter.GetEarSideColor(info.Side);

            // The screenshot is taken once here, so later changes to the chart do not reach the
            // printed page.
            Audiogram = GetAudiogramPanel();
            // The in-situ check compares the audiogram name's StringID against INSITU_STRING_ID;
            // only the air conduction symbol depends on it.
            ACSymbol = IsInsituAudiogram(info) 
                ? AudiogramSymbolGetter.GetInsituACSymbol(info.Side) 
                : AudiogramSymbolGetter.GetACSymbol(info.Side);
            BCSymbol = AudiogramSymbolGetter.GetBCSymbol(info.Side);
            UCLSymbol = AudiogramSymbolGetter.GetUCLSymbol(info.Side);

            // The page is never shown on screen, so it must be measured and arranged here,
            // otherwise PrintVisual would receive a visual with no layout.
            RenderPageForPrinting(_PrintDialog.PrintableAreaWidth, _PrintDialog.PrintableAreaHeight);
        }

        private void RenderPageForPrinting(double width, double height)
        {
            // A missing page or a negative size skips layout instead of passing an invalid size to
            // Measure.
            if (_Page == null || width < 0.0 || height < 0.0)
            {
                //preventing crash
                return;
            }

            // Measure, Arrange and UpdateLayout must run in this order so the page and its
            // children have final sizes before printing.
            _Page.Measure(new System.Windows.Size(width, height));
            _Page.Arrange(new System.Windows.Rect(new System.Windows.Size(width, height)));
            _Page.UpdateLayout();
        }

        private Panel GetAudiogramPanel()
        {
            // The casts truncate, so a printable width of 816.5 gives an image 816 wide.
            int width = (int)_PrintDialog.PrintableAreaWidth;
            int height = (int)(_PrintDialog.PrintableAreaHeight * MAIN_CHART_HEIGHT_RATIO);
            var image = ImageService.GetScreenShot(_AudiogramChart, width, height);
            var panel = new StackPanel();
            panel.Children.Add(image);

            return panel;
        }


        /// <summary>
        /// Only patient audiograms carry an ear label; every other type leaves Side empty.
        /// </summary>
        private string GetEarSideString(CounselingAudiogramType type)
        {
            if (type == CounselingAudiogramType.PatientLeft)
            {
                return GetString(LocalStringIDs.LeftEar);
            }
            else if (type == CounselingAudiogramType.PatientRight)
            {
                return GetString(LocalStringIDs.RightEar);
            }

            return string.Empty;
        }

        /// <summary>
        /// For Age with StringValue "60" the result is the AverageHearingLossIn text, a space, 60,
        /// a space, then the YearsOld text; for Typical it is the name followed by the HearingLoss
        /// text; unknown types give an empty string.
        /// </summary>
        private string GetAudiogramName(CounselingPrintInfo info)
        {
            switch (info.Type)
            {
                case CounselingAudiogramType.Normal:
                    return GetString(LocalStringIDs.NormalHearing);
                case CounselingAudiogramType.Age:
                    // Age, Typical and patient cases read info.AudiogramName directly, so it must
                    // be set for these types.
                    return GetString(LocalStringIDs.AverageHearingLossIn) + " " + info.AudiogramName.StringValue + " " + GetString(LocalStringIDs.YearsOld);
                case CounselingAudiogramType.Typical:
                    return info.AudiogramName.StringValue + " " + GetString(LocalStringIDs.HearingLoss);
                case CounselingAudiogramType.PatientLeft:
                case CounselingAudiogramType.PatientRight:
                    return info.AudiogramName.StringValue;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A string ID the service cannot resolve yields an empty string, so the page prints a
        /// blank rather than throwing.
        /// </summary>
        private string GetString(string stringID)
        {
            if (_StringService.GetString(stringID) != null)
            {
                return _StringService.GetString(stringID).StringValue;
            }

            return string.Empty;
        }

        /// <summary>
        /// A null info or name counts as not in-situ, so the normal air conduction symbol is used.
        /// </summary>
        private bool IsInsituAudiogram(CounselingPrintInfo info)
        {
            if (info == null || info.AudiogramName == null)
            {
                return false;
            }

            return info.AudiogramName.StringID == INSITU_STRING_ID;
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Property change event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised from every property setter with the property's name, which the page's bindings
        /// match.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        /// <summary>
        /// Dispose Object
        /// </summary>
        public void Dispose()
        {
            // Dropping the chart and dialog references lets them be collected; the page is
            // disposed only if it was created.
            _AudiogramChart = null;
            _PrintDialog = null;
            if (_Page != null)
            {
                _Page.Dispose();
            }
        }

        #region LocalStringIDs

        /// <summary>
        /// Numeric string IDs passed to the string service for lookup; the whole class is also
        /// handed to UIStringHelper by type under PrintPageStrings.
        /// </summary>
        static class LocalStringIDs
        {
            public const string CounselingTool = "6893";
            public const string PrintedOn = "7680";
            public const string CreatedOn = "7681";
            public const string Legend = "5448";
            public const string AirCondition = "7791";
            public const string BoneCondition = "7792";
            public const string UncomfortableLevel = "6998";
            public const string NormalHearing = "7682";
            public const string HearingLoss = "7732";
            public const string AverageHearingLossIn = "7683";
            public const string YearsOld = "7728";
            public const string RightEar = "2913";
            public const string LeftEar = "2914";
        }

        #endregion
    }
}
