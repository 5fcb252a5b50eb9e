/*
 * Drives a dialog that shows one education asset at a time. The asset is picked through a main
 * selection and an optional sub selection, and the class sets the visibility flags the view binds
 * to for the explanation pane, print button, drawing canvas and media control. Initialize reads an
 * asset ID from DialogContext and passes it to InitializeModel. InitializeModel folds sub-asset
 * IDs onto their main topic, UpdateSubNavigation picks the starting asset, and UpdateDisplay
 * resets and rebuilds the display state. UpdateMain and UpdateSub handle later selection changes,
 * but only after the first InitializeModel has finished. The drawing canvas is attached from
 * outside through DrawingCanvas, and the print command hands the visual it is given to a separate
 * print dialog through the dialog service.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using Prism.Services.Dialogs;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prism.Commands;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.Counseling.Models;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Counseling.ViewModels
{
    /// <summary>
    /// Title, DialogContext, StringService, CyveZoDialogService, GetString, AddStrings, SetProperty
    /// and RaiseRequestClose are used below without being declared here, so they come from
    /// BaseViewModel.
    /// </summary>
    public class PatientEducationDialogViewModel : BaseViewModel
    {
        #region static strings

        /// <summary>
        /// Each entry pairs a lookup key with an ObjectName built from -1 and literal text. The
        /// constructor passes this type to AddStrings only when IsInDesignMode is true.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> PatientEducation = new Tuple<string, ObjectName>(nameof(PatientEducation), new ObjectName(-1, nameof(PatientEducation)));
            public static readonly Tuple<string, ObjectName> ExplanationsString = new Tuple<string, ObjectName>(nameof(ExplanationsString), new ObjectName(-1, nameof(ExplanationsString)));
            public static readonly Tuple<string, ObjectName> PrintString = new Tuple<string, ObjectName>(nameof(PrintString), new ObjectName(-1, nameof(PrintString)));
            public static readonly Tuple<string, ObjectName> UndoText = new Tuple<string, ObjectName>("Undo", new ObjectName(-1, "Undo"));
            public static readonly Tuple<string, ObjectName> ClearText = new Tuple<string, ObjectName>("Clear", new ObjectName(-1, "Clear:"));
            public static readonly Tuple<string, ObjectName> PrintPreview = new Tuple<string, ObjectName>(nameof(PrintPreview), new ObjectName(-1, "Print Preview"));
            public static readonly Tuple<string, ObjectName> CloseDialog = new Tuple<string, ObjectName>(nameof(CloseDialog), new ObjectName(-1, "Close"));
            public static readonly Tuple<string, ObjectName> MissingMediaPlayerText = new Tuple<string, ObjectName>(nameof(MissingMediaPlayerText), new ObjectName(-1, nameof(MissingMediaPlayerText)));
            public static readonly Tuple<string, ObjectName> SoundErrorCaption = new Tuple<string, ObjectName>(nameof(SoundErrorCaption), new ObjectName(-1, nameof(SoundErrorCaption)));
            public static readonly Tuple<string, ObjectName> Signs_YouMightHave = new Tuple<string, ObjectName>("SignsYouMightHave...", new ObjectName(-1, "SignsYouMightHave..."));
            public static readonly Tuple<string, ObjectName> Signs_Socially = new Tuple<string, ObjectName>("Socially", new ObjectName(-1, "Socially"));
            public static readonly Tuple<string, ObjectName> Signs_Social1 = new Tuple<string, ObjectName>("SocialReason1", new ObjectName(-1, "SocialReason1"));
            public static readonly Tuple<string, ObjectName> Signs_Social2 = new Tuple<string, ObjectName>("SocialReason2", new ObjectName(-1, "SocialReason2"));
            public static readonly Tuple<string, ObjectName> Signs_Social3 = new Tuple<string, ObjectName>("SocialReason3", new ObjectName(-1, "SocialReason3"));
            public static readonly Tuple<string, ObjectName> Signs_Social4 = new Tuple<string, ObjectName>("SocialReason4", new ObjectName(-1, "SocialReason4"));
            public static readonly Tuple<string, ObjectName> Signs_Emotionally = new Tuple<string, ObjectName>("Emotionally", new ObjectName(-1, "Emotionally"));
            public static readonly Tuple<string, ObjectName> Signs_Emotional1 = new Tuple<string, ObjectName>("EmotionalReason1", new ObjectName(-1, "EmotionalReason1"));
            public static readonly Tuple<string, ObjectName> Signs_Emotional2 = new Tuple<string, ObjectName>("EmotionalReason2", new ObjectName(-1, "EmotionalReason2"));
            public static readonly Tuple<string, ObjectName> Signs_Emotional3 = new Tuple<string, ObjectName>("EmotionalReason3", new ObjectName(-1, "EmotionalReason3"));
            public static readonly Tuple<string, ObjectName> Signs_Medically = new Tuple<string, ObjectName>("Medically", new ObjectName(-1, "Medically"));
            public static readonly Tuple<string, ObjectName> Signs_Medical1 = new Tuple<string, ObjectName>("MedicalReason1", new ObjectName(-1, "MedicalReason1"));
            public static readonly Tuple<string, ObjectName> Signs_Medical2 = new Tuple<string, ObjectName>("MedicalReason2", new ObjectName(-1, "MedicalReason2"));
            public static readonly Tuple<string, ObjectName> Signs_Medical3 = new Tuple<string, ObjectName>("MedicalReason3", new ObjectName(-1, "MedicalReason3"));
        }

        /// <summary>
        /// String IDs registered through AddStrings outside design mode and resolved with
        /// GetString, for example PatientEducation for the dialog title and PrintEducationDialog
        /// for the print dialog title.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string PatientEducation = "9178";
            public const string Explanations = "2888";
            public const string Print = "2936";
            public const string UndoText = "2939";
            public const string ClearText = "919";
            public const string PrintPreview = "4989";
            public const string CloseDialog = "3608";

            public const string Signs_YouMightHave = "6313";
            public const string Signs_Socially = "6314";
            public const string Signs_Social1 = "6315";
            public const string Signs_Social2 = "6316";
            public const string Signs_Social3 = "6317";
            public const string Signs_Social4 = "6318";
            public const string Signs_Emotionally = "6319";
            public const string Signs_Emotional1 = "6320";
            public const string Signs_Emotional2 = "6321";
            public const string Signs_Emotional3 = "6322";
            public const string Signs_Medically = "6323";
            public const string Signs_Medical1 = "6324";
            public const string Signs_Medical2 = "6325";
            public const string Signs_Medical3 = "6326";
            public const string PrintEducationDialog = "9952";
        }

        #endregion

        #region fields

        /// <summary>
        /// Read once from the VideoPath application preference in the constructor and never changed
        /// afterwards; GetVideoResource combines it with the tour video name.
        /// </summary>
        private readonly string _VideoPath;

        private EducationAsset _StartingAsset;
        private EducationAsset _DisplayedAsset;
        private string _MainNavigationSelection;
        private string _SubNavigationSelection;
        private double _ProgressBarPosition;
        private string _TotalElapsedTime;
        /// <summary>
        /// False while InitializeModel reassigns the selections. UpdateMain and UpdateSub return
        /// early while it is false, so calls that arrive in the middle of a rebuild, or before the
        /// first one, are ignored.
        /// </summary>
        private bool _IsInitialized;
        #endregion fields

        #region constructors

        /// <summary>
        /// Registers the string table for the current mode, reads the video path, creates the
        /// commands and seeds the drawing tool list, in that order.
        /// </summary>
        public PatientEducationDialogViewModel(
            IStringServiceManager stringService,
            ICyveZoLogger logger,
            ICyveZoDialogService cyvezoDialogService,
            IConfigMan configMan)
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

            // configMan is dereferenced directly, so it must not be null.
            _VideoPath = configMan.GetApplicationPreference("VideoPath");
            // Run in the constructor so every command property already holds a command when a
            // binding first reads it.
            SetDrawingCommands();
            // DrawingCanvas is still null at this point, so the tool change that the
            // DrawingToolType setter forwards to the canvas does nothing here.
            InitializeDrawingCanvas();
        }

        #endregion constructors

        #region public properties

        public EducationAsset StartingAsset
        {
            get => _StartingAsset;
            set => SetProperty(ref _StartingAsset, value);
        }

        public EducationAsset DisplayedAsset
        {
            get => _DisplayedAsset;
            set => SetProperty(ref _DisplayedAsset, value);
        }

        /// <summary>
        /// Recomputed from GetVideoResource on every read and returned as a relative Uri. No change
        /// notification is raised for this property.
        /// </summary>
        public Uri TourVideoUri
        {
            get
            {
                var mediaResourcePath = GetVideoResource();
                return new Uri(mediaResourcePath, UriKind.Relative);
            }
        }

        public string MainNavigationSelection
        {
            get => _MainNavigationSelection;
            set => SetProperty(ref _MainNavigationSelection, value);
        }

        public string SubNavigationSelection
        {
            get => _SubNavigationSelection;
            set => SetProperty(ref _SubNavigationSelection, value);
        }

        public double ProgressBarPosition
        {
            get => _ProgressBarPosition;
            set => SetProperty(ref _ProgressBarPosition, value);
        }

        public string TotalElapsedTime
        {
            get => _TotalElapsedTime;
            set => SetProperty(ref _TotalElapsedTime, value);
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Sets the title. It builds the navigation and display state only when DialogContext is a
        /// non-empty string; any other context leaves StartingAsset and DisplayedAsset null.
        /// </summary>
        public override void Initialize() 
        {
            base.Initialize();

            Title = GetString(RunTimeStringIDs.PatientEducation);

            if (DialogContext is string assetID &&
                !string.IsNullOrEmpty(assetID))
            {
                InitializeModel(assetID);
            }
        }

        #endregion public methods

        #region private

        /// <summary>
        /// Maps the requested asset ID to its main navigation topic: TypesOfLoss1 or TypesOfLoss2
        /// becomes TypesOfLoss, SignsOfLoss1 or SignsOfLoss2 becomes SignsOfLoss, and any other ID
        /// is used unchanged. It then sets StartingAsset and MainNavigationSelection and lets
        /// UpdateSubNavigation choose the asset that is shown. Initialize calls it first, and
        /// UpdateMain calls it again with the current main selection.
        /// </summary>
        internal void InitializeModel(string assetID)
        {
            if (assetID == null)
            {
                return;
            }

            // Cleared before the selections below are reassigned, so UpdateMain and UpdateSub
            // ignore any call made during the rebuild.
            _IsInitialized = false;

            var mainNavigationSelection = assetID;
            switch (assetID) 
            {                
                case nameof(EducationAsset.EducationAssetID.TypesOfLoss1):
                case nameof(EducationAsset.EducationAssetID.TypesOfLoss2):
                    mainNavigationSelection = nameof(EducationAsset.EducationAssetID.TypesOfLoss);
                    break;
                case nameof(EducationAsset.EducationAssetID.SignsOfLoss1):
                case nameof(EducationAsset.EducationAssetID.SignsOfLoss2):
                    mainNavigationSelection = nameof(EducationAsset.EducationAssetID.SignsOfLoss);
                    break;
            }

            // StartingAsset always carries the main topic ID, even when a sub-asset ID such as
            // SignsOfLoss2 was requested.
            StartingAsset = new EducationAsset(StringService) { AssetID = mainNavigationSelection };
            MainNavigationSelection = mainNavigationSelection;
            // The asset shown next is whatever EducationAsset.GetStartingAssetID returns for the
            // main topic, not the ID passed in.
            UpdateSubNavigation();

            _IsInitialized = true;
        }

        /// <summary>
        /// Asks EducationAsset for the topic's starting asset ID. When that ID differs from the
        /// main topic ID, it becomes SubNavigationSelection. When it matches,
        /// SubNavigationSelection stays null and UpdateDisplay keeps the sub navigation hidden.
        /// Either way that ID is displayed.
        /// </summary>
        private void UpdateSubNavigation()
        {
            // Cleared first so a topic without a separate starting asset does not keep the
            // previous topic's sub selection.
            SubNavigationSelection = null;
            var newAssetID = EducationAsset.GetStartingAssetID(MainNavigationSelection);
            if (newAssetID != MainNavigationSelection) 
            {
                SubNavigationSelection = newAssetID;
            }
            UpdateDisplay(newAssetID);
        }

        /// <summary>
        /// Rebuilds every display flag from the asset to show. ResetDisplay returns everything to
        /// hidden with a column span of 3, and each flag is then turned on only as DisplayedAsset
        /// allows. For example, an asset that can be printed but not drawn on, and that has an
        /// explanation string, gets the print button and the explanation pane, a column span of 1,
        /// and no canvas or media control.
        /// </summary>
        private void UpdateDisplay(string newAssetID)
        {
            ResetDisplay();

            DisplayedAsset = new EducationAsset(StringService) { AssetID = newAssetID };

            // Sub navigation visibility follows SubNavigationSelection alone, so a null selection
            // leaves it hidden from ResetDisplay.
            if (SubNavigationSelection != null)
            {
                IsSubNavigationVisible = true;
            }

            // A null or empty explanation ID keeps the explanation pane hidden and the main area
            // at the span of 3 set by ResetDisplay.
            var explanationStringID = DisplayedAsset.GetExplanationStringID();
            if (!string.IsNullOrEmpty(explanationStringID))
            {
                Explanation = StringService.GetString(explanationStringID);
                MainColumnSpan = 1;
                IsExplanationAreaVisible = true;
            }

            IsPrintButtonVisible = DisplayedAsset.CanBePrinted;
            IsDrawCanvasVisible = DisplayedAsset.CanDrawOn;
            // The media control appears only when the asset supports neither drawing nor printing.
            IsMediaControlVisible = !DisplayedAsset.CanDrawOn && !DisplayedAsset.CanBePrinted;
        }

        /// <summary>
        /// Re-runs InitializeModel with the current main selection. This rebuilds StartingAsset and
        /// replaces the sub selection with the topic's starting asset. It is ignored until the
        /// first initialization has finished.
        /// </summary>
        internal void UpdateMain() 
        {
            if (!_IsInitialized)
            {
                return;
            }

            InitializeModel(MainNavigationSelection);
        }

        /// <summary>
        /// Shows the asset named by the current SubNavigationSelection and leaves the main
        /// selection and StartingAsset unchanged. It is ignored until initialization has finished.
        /// </summary>
        internal void UpdateSub()
        {
            if (!_IsInitialized) 
            {
                return;
            }

            UpdateDisplay(SubNavigationSelection);
        }

        /// <summary>
        /// Hides every optional area, clears the explanation and sets MainColumnSpan to 3. It then
        /// clears the drawing so strokes from one asset are not carried over to the next.
        /// </summary>
        private void ResetDisplay() 
        {
            Explanation = null;
            MainColumnSpan = 3;
            IsExplanationAreaVisible = false;
            IsSubNavigationVisible = false;
            IsPrintButtonVisible = false;
            IsMediaControlVisible = false;
            IsDrawCanvasVisible = false;

            // DrawingCanvas stays null until code outside this class assigns it, hence the
            // null-conditional call.
            DrawingCanvas?.Reset();
        }

        #region print

        /// <summary>
        /// Created in SetDrawingCommands. Its command parameter is the visual to print, which is
        /// passed on as the print dialog's DialogContext.
        /// </summary>
        public ICommand ShowPrintDialogCommand { get; private set; }

        #endregion print

        #region explanation area

        private ObjectName _Explanation;
        public ObjectName Explanation
        {
            get => _Explanation;
            set => SetProperty(ref _Explanation, value);
        }

        /// <summary>
        /// Holds 2 only until the first display update. After that, ResetDisplay sets it to 3 and
        /// an asset with an explanation sets it to 1.
        /// </summary>
        private int _MainColumnSpan = 2;
        public int MainColumnSpan
        {
            get => _MainColumnSpan;
            set => SetProperty(ref _MainColumnSpan, value);
        }

        private bool _IsExplanationAreaVisible;
        public bool IsExplanationAreaVisible
        {
            get => _IsExplanationAreaVisible;
            set => SetProperty(ref _IsExplanationAreaVisible, value);
        }

        private bool _IsSubNavigationVisible;
        public bool IsSubNavigationVisible
        {
            get => _IsSubNavigationVisible;
            set => SetProperty(ref _IsSubNavigationVisible, value);
        }

        private bool _IsDrawCanvasVisible;
        public bool IsDrawCanvasVisible
        {
            get => _IsDrawCanvasVisible;
            set => SetProperty(ref _IsDrawCanvasVisible, value);
        }

        private bool _IsMediaControlVisible;
        public bool IsMediaControlVisible
        {
            get => _IsMediaControlVisible;
            set => SetProperty(ref _IsMediaControlVisible, value);
        }

        private bool _IsPrintButtonVisible;
        public bool IsPrintButtonVisible
        {
            get => _IsPrintButtonVisible;
            set => SetProperty(ref _IsPrintButtonVisible, value);
        }

        #endregion explanation area

        #region drawing toolbar

        private ColorItem _SelectedColor;
        public ColorItem SelectedColor
        {
            get => _SelectedColor;
            set => SetProperty(ref _SelectedColor, value);
        }

        /// <summary>
        /// InitializeDrawingCanvas fills it with Line and then Pen, so it holds those two entries.
        /// </summary>
        private ObservableCollection<Geometries> _DrawingToolTypes = new ObservableCollection<Geometries>();
        public ObservableCollection<Geometries> DrawingToolTypes
        {
            get => _DrawingToolTypes;
            set { _DrawingToolTypes = value; }
        }

        private Geometries _DrawingToolType;
        /// <summary>
        /// Assigning a value also calls ChangeType on the attached DrawingCanvas, if there is one.
        /// No property change event is raised.
        /// </summary>
        public Geometries DrawingToolType
        {
            get => _DrawingToolType;
            set
            {
                ChangeToolTipEx();
                _DrawingToolType = value;
            }
        }

        private void ChangeToolTipEx()
        {
            DrawingCanvas?.ChangeToolType();
        }

        #endregion drawing toolbar

        #region clip area

        /// <summary>
        /// Set only by UpdateSubNavigationClipArea, either as the whole image rectangle or as a
        /// scaled polygon for the current sub selection.
        /// </summary>
        private Geometry _ClipGeometry;

        public Geometry ClipGeometry
        {
            get => _ClipGeometry;
            set => SetProperty(ref _ClipGeometry, value);
        }

        private double _ClipLeft;

        public double ClipLeft
        {
            get => _ClipLeft;
            set => SetProperty(ref _ClipLeft, value);
        }

        private double _ClipTop;

        public double ClipTop
        {
            get => _ClipTop;
            set => SetProperty(ref _ClipTop, value);
        }

        private double _ClipWidth;

        public double ClipWidth
        {
            get => _ClipWidth;
            set => SetProperty(ref _ClipWidth, value);
        }

        private double _ClipHeight;

        public double ClipHeight
        {
            get => _ClipHeight;
            set => SetProperty(ref _ClipHeight, value);
        }

        /// <summary>
        /// Records the image bounds and then chooses a clip shape. If there is no sub selection, or
        /// EducationAsset.ClipAreas has no non-empty entry for it, the clip is the whole image
        /// rectangle moved to the origin. Otherwise the stored path markup is parsed and scaled by
        /// scaleX and scaleY. For example, an image rect at (20, 10) sized 400 by 300 with no sub
        /// selection gives a RectangleGeometry of (0, 0, 400, 300), while ClipLeft and ClipTop
        /// still hold 20 and 10.
        /// </summary>
        public void UpdateSubNavigationClipArea(Rect imageRect, double scaleX, double scaleY)
        {
            ClipLeft = imageRect.Left;
            ClipTop = imageRect.Top;
            ClipWidth = imageRect.Width;
            ClipHeight = imageRect.Height;

            if (string.IsNullOrWhiteSpace(SubNavigationSelection) ||
                !EducationAsset.ClipAreas.TryGetValue(SubNavigationSelection, out var clipAreaPolygonPoints) ||
                string.IsNullOrEmpty(clipAreaPolygonPoints))
            {
                // Rect is a struct passed by value, so moving its location affects only the clip
                // rectangle, not the ClipLeft and ClipTop values already copied above.
                imageRect.Location = new Point(0, 0);
                ClipGeometry = new RectangleGeometry(imageRect);
                return;
            }

            // Geometry.Parse reads path markup text and throws if it cannot parse it.
            Geometry polygon = Geometry.Parse(clipAreaPolygonPoints);
            // Combining the polygon with itself by union is what applies the ScaleTransform: the
            // result is a new geometry in scaled coordinates, and the parsed polygon is left
            // unchanged.
            ClipGeometry = Geometry.Combine(polygon, polygon, GeometryCombineMode.Union, new ScaleTransform(scaleX, scaleY));
        }

        #endregion clip area

        #region draw

        /// <summary>
        /// Assigned from outside this class. Reset, Undo and tool changes reach the drawing surface
        /// through this reference.
        /// </summary>
        internal IDrawingCanvas DrawingCanvas { get; set; }

        public ICommand UndoCommand { get; private set; }

        public ICommand ClearCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Creates the four commands once. CloseCommand waits on the close Task through Await,
        /// while the print command only starts the dialog.
        /// </summary>
        private void SetDrawingCommands()
        {
            ShowPrintDialogCommand = new DelegateCommand<object>(p => ShowPrintDialogCommandExec(p));
            UndoCommand = new DelegateCommand(UndoDrawingCanvasCommandExec);
            ClearCommand = new DelegateCommand(ClearDrawingCanvasCommandExec);
            CloseCommand = new DelegateCommand(() => CloseDialog().Await());
        }

        /// <summary>
        /// Opens the print dialog view by name and passes the command parameter as its
        /// DialogContext; PatientEducationPrintDialogViewModel.Initialize uses that context only if
        /// it is a FrameworkElement. When there is no dialog service, it returns a completed Task
        /// and nothing opens.
        /// </summary>
        private Task ShowPrintDialogCommandExec(object visualToPrint)
        {
            IDialogParameters dialogParameters = new DialogParameters
            {
                { "Title",  GetString(RunTimeStringIDs.PrintEducationDialog)},
                { "DialogContext", visualToPrint },
            };
            return CyveZoDialogService?.ShowDialogAsync("PatientEducationPrintDialogView", dialogParameters) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Erases the drawing through the canvas; with no canvas attached, it does nothing.
        /// </summary>
        private void ClearDrawingCanvasCommandExec()
        {
            DrawingCanvas?.Reset();
        }

        /// <summary>
        /// Requires DrawingCanvas to have been assigned before the command runs.
        /// </summary>
        private void UndoDrawingCanvasCommandExec()
        {
            DrawingCanvas.Undo();
        }

        /// <summary>
        /// Asks the base class to close the dialog, passing null for both arguments.
        /// </summary>
        private Task CloseDialog()
        {
            return RaiseRequestClose(null, null);
        }

        /// <summary>
        /// Line is added first, so it becomes the default tool.
        /// </summary>
        private void InitializeDrawingCanvas()
        {
            DrawingToolTypes.Add(Geometries.Line);
            DrawingToolTypes.Add(Geometries.Pen);
            DrawingToolType = DrawingToolTypes[0];
        }

        /// <summary>
        /// Joins the configured video folder with EducationAsset's tour video name; TourVideoUri
        /// wraps the result as a relative Uri. Path.Combine throws if either part is null.
        /// </summary>
        public string GetVideoResource()
        {
            return Path.Combine(_VideoPath, EducationAsset.GetTourVideoName());
        }

        private bool _IsPlaying;

        public bool IsPlaying
        {
            get => _IsPlaying;
            set => SetProperty(ref _IsPlaying, value);
        }

        #endregion draw

        #endregion private
    }
}
