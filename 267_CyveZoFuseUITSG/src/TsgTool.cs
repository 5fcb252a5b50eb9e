using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Tsg;
using CyveZo.Fuse.UI.Tsg.Models;
using CyveZo.Fuse.UI.Tsg.ViewModels;
using CyveZo.Fuse.UI.Tsg.Views;

namespace CyveZo.Fuse.UI.TSG
{    
    /// <summary>
    /// Represents an embeddable (via control template or adorner) TSG Tool.
    /// </summary>
    /// <example>
    /// tsgTool.LeftSideControlTemplate = leftSideControlTemplate;
    /// tsgTool.RightSideControlTemplate = rightSideControlTemplate;
    /// </example>
    public partial class TsgTool : UserControl, IDisposable
    {
        /// <summary>
        /// Checks constructor arguments before any field is assigned or any event is subscribed.
        /// </summary>
        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        /// <summary>
        /// Published to the shared UndoRedo stack name while loaded and cleared on unload, so this
        /// tool's undo history is kept apart from the host's.
        /// </summary>
        private const string _UndoStackName = @"Tsg Undo Stack";
        /// <summary>
        /// Guards Dispose so the session unsubscription and view-model disposal run at most once.
        /// </summary>
        private bool _IsDisposed;
        private readonly ISession _Session;
        /// <summary>
        /// Holds both side models; InForceCorrelationLogic reads the per-side model from here.
        /// </summary>
        private TsgToolModel _ToolModel;

        #region Sub-views

        /// <summary>
        /// Gets the internal <see cref="TsgToolViewModel"/> being wrapped by this TsgTool.
        /// </summary>
        /// <value>The internal view model.</value>
        private TsgToolViewModel _InternalViewModel { get; set; }

        /// <summary>
        /// Gets the internal <see cref="TsgToolView"/> being wrapped by this TsgTool.
        /// </summary>
        /// <value>The internal view.</value>
        private TsgToolView _InternalView { get; set; }

        #endregion Sub-views

        #region LeftSideControlTemplate

        /// <summary>
        /// Gets / sets the <see cref="DependencyProperty"/> for the LeftSideControlTemplate.
        /// </summary>
        public static readonly DependencyProperty LeftSideControlTemplateProperty =
            DependencyProperty.Register("LeftSideControlTemplate",
                                         typeof(ControlTemplate),
                                         typeof(TsgTool),
                                         new FrameworkPropertyMetadata(null,
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             OnLeftSideViewTemplateChanged));

        /// <summary>
        /// Gets / sets the LeftSideControlTemplate.
        /// This is used to customize the appearance of this control.
        /// Depending on how this control is implemented
        /// it can be set to null because only the main control
        /// is being used, or when only parts of the control
        /// are being used, the sub-views should be provided
        /// providing their view templates as necessary.
        /// </summary>
        /// <value>The left view template.</value>
        /// <example>tsgTool.LeftSideControlTemplate = leftSideControlTemplate;</example>
        public ControlTemplate LeftSideControlTemplate
        {
            get { return (ControlTemplate)GetValue(LeftSideControlTemplateProperty); }
            set { SetValue(LeftSideControlTemplateProperty, (object)value); }
        }


        /// <summary>
        /// Handles the change of <see cref="LeftSideControlTemplate"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnLeftSideViewTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and fires for every change, including ones made before the
            // inner view exists.
            TsgTool tsgTool = d as TsgTool;
            if (tsgTool != null)
            {
                // Returns null until the constructor has created the inner view; then the template
                // is only stored on the dependency property.
                TsgToolView view = GetInternalView(tsgTool);
                if (view != null)
                {
                    // A null value is passed through, which clears the custom template on the left
                    // side view.
                    view.LeftSideView.Template = e.NewValue as ControlTemplate;
                }
            }
        }

        #endregion LeftSideControlTemplate

        #region RightSideControlTemplate

        /// <summary>
        /// Gets / sets the <see cref="DependencyProperty"/> for the RightSideControlTemplate.
        /// </summary>
        public static readonly DependencyProperty RightSideControlTemplateProperty =
            DependencyProperty.Register("RightSideControlTemplate",
                                         typeof(ControlTemplate),
                                         typeof(TsgTool),
                                         new FrameworkPropertyMetadata(null,
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             OnRightSideViewTemplateChanged));
        /// <summary>
        /// Gets / sets the RightSideControlTemplate.
        /// This is used to customize the appearance of this control.
        /// Depending on how this control is implemented
        /// it can be set to null because only the main control
        /// is being used, or when only parts of the control
        /// are being used, the sub-views should be provided
        /// providing their view templates as necessary.
        /// </summary>
        /// <value>The right view template.</value>
        /// <example>tsgTool.RightSideControlTemplate = rightSideControlTemplate;</example>
        public ControlTemplate RightSideControlTemplate
        {
            get { return (ControlTemplate)GetValue(RightSideControlTemplateProperty); }
            set { SetValue(RightSideControlTemplateProperty, (object)value); }
        }
        /// <summary>
        /// Handles the change of <see cref="RightSideControlTemplate"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnRightSideViewTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TsgTool tsgTool = d as TsgTool;
            if (tsgTool != null)
            {
                // Null before construction completes; the right template change is then not
                // forwarded to the inner view.
                TsgToolView view = GetInternalView(tsgTool);
                if (view != null)
                {
                    view.RightSideView.Template = e.NewValue as ControlTemplate;
                }
            }
        }
        #endregion RightSideControlTemplate

        #region LeftMinVolume

        /// <summary>
        /// Gets / sets the <see cref="DependencyProperty"/> for the LeftMinVolume.
        /// </summary>
        public static readonly DependencyProperty LeftMinVolumeProperty =
            DependencyProperty.Register("LeftMinVolume", typeof(double), typeof(TsgTool),
                                         new FrameworkPropertyMetadata((double)(0),
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             OnLeftMinVolumeChanged));

        /// <summary>
        /// Gets / sets the left slider's minimum value (in dB limits).
        /// </summary>
        /// <value>The left minVolume.</value>
        public double LeftMinVolume
        {
            // The registered default is 0, so the null fallback only matters if the stored value
            // is ever cleared to null.
            get { return (double)(GetValue(LeftMinVolumeProperty) ?? (double)(0)); }
            set { SetValue(LeftMinVolumeProperty, (object)value); }
        }


        /// <summary>
        /// Handles the change of <see cref="LeftMinVolume"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnLeftMinVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TsgTool tsgTool = d as TsgTool;
            if (tsgTool != null)
            {
                // Null before the view model is built or after Dispose, so limits set at those
                // times are not pushed to the side view model.
                var viewModel = GetInternalViewModel(tsgTool);
                if (viewModel != null)
                {
                    // Only changes are forwarded; a limit left at its default of 0 is never sent
                    // to the side view model.
                    viewModel.LeftSideViewModel.Minimum = (double)(e.NewValue ?? (double)(0));
                }
            }
        }

        #endregion LeftMinVolume

        #region RightMinVolume

        /// <summary>
        /// Gets / sets the <see cref="DependencyProperty"/> for the RightMinVolume.
        /// </summary>
        public static readonly DependencyProperty RightMinVolumeProperty =
            DependencyProperty.Register("RightMinVolume", typeof(double), typeof(TsgTool),
                                         new FrameworkPropertyMetadata((double)(0),
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             OnRightMinVolumeChanged));
        /// <summary>
        /// Gets / sets the right slider's minimum value (in dB limits).
        /// </summary>
        /// <value>The right minVolume.</value>
        public double RightMinVolume
        {
            get { return (double)(GetValue(RightMinVolumeProperty) ?? (double)(0)); }
            set { SetValue(RightMinVolumeProperty, (object)value); }
        }
        /// <summary>
        /// Handles the change of <see cref="RightMinVolume"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnRightMinVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TsgTool tsgTool = d as TsgTool;
            if (tsgTool != null)
            {
                var viewModel = GetInternalViewModel(tsgTool);
                if (viewModel != null)
                {
                    viewModel.RightSideViewModel.Minimum = (double)(e.NewValue ?? (double)(0));
                }
            }
        }

        #endregion RightMinVolume

        #region LeftMaxVolume

        /// <summary>
        /// Gets / sets the <see cref="DependencyProperty"/> for the LeftMaxVolume.
        /// </summary>
        public static readonly DependencyProperty LeftMaxVolumeProperty =
            DependencyProperty.Register("LeftMaxVolume", typeof(double), typeof(TsgTool),
                                         new FrameworkPropertyMetadata((double)(100),
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             OnLeftMaxVolumeChanged));

        /// <summary>
        /// Gets / sets the left slider's maximum value (in dB limits).
        /// </summary>
        /// <value>The left maxVolume.</value>
        public double LeftMaxVolume
        {
            // The registered default is 100, but this null fallback returns 0, unlike the 100 used
            // in the change handler.
            get { return (double)(GetValue(LeftMaxVolumeProperty) ?? (double)(0)); }
            set { SetValue(LeftMaxVolumeProperty, (object)value); }
        }


        /// <summary>
        /// Handles the change of <see cref="LeftMaxVolume"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnLeftMaxVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TsgTool tsgTool = d as TsgTool;
            if (tsgTool != null)
            {
                var viewModel = GetInternalViewModel(tsgTool);
                if (viewModel != null)
                {
                    // Only changes are forwarded, so the default maximum of 100 reaches the side
                    // view model only if it already uses that value.
                    viewModel.LeftSideViewModel.Maximum = (double)(e.NewValue ?? (double)(100d));
                }
            }
        }

        #endregion LeftMaxVolume

        #region RightMaxVolume

        /// <summary>
        /// Gets / sets the <see cref="DependencyProperty"/> for the RightMaxVolume.
        /// </summary>
        public static readonly DependencyProperty RightMaxVolumeProperty =
            DependencyProperty.Register("RightMaxVolume", typeof(double), typeof(TsgTool),
                                         new FrameworkPropertyMetadata((double)(100),
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             OnRightMaxVolumeChanged));
        /// <summary>
        /// Gets / sets the right slider's maximum value (in dB limits).
        /// </summary>
        /// <value>The right maxVolume.</value>
        public double RightMaxVolume
        {
            // The registered default is 100, but this null fallback returns 0, as in
            // LeftMaxVolume.
            get { return (double)(GetValue(RightMaxVolumeProperty) ?? (double)(0)); }
            set { SetValue(RightMaxVolumeProperty, (object)value); }
        }
        /// <summary>
        /// Handles the change of <see cref="RightMaxVolume"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnRightMaxVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TsgTool tsgTool = d as TsgTool;
            if (tsgTool != null)
            {
                var viewModel = GetInternalViewModel(tsgTool);
                if (viewModel != null)
                {
                    viewModel.RightSideViewModel.Maximum = (double)(e.NewValue ?? (double)(100d));
                }
            }
        }

        #endregion RightMaxVolume

        #region RightUpperCap

        /// <summary>
        /// Gets / sets the <see cref="DependencyProperty"/> for the RightUpperCap.
        /// </summary>
        public static readonly DependencyProperty RightUpperCapProperty =
            DependencyProperty.Register("RightUpperCap", typeof(int), typeof(TsgTool),
                                         new FrameworkPropertyMetadata((int)(100),
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             OnRightUpperCapChanged));

        /// <summary>
        /// Gets / sets the right slider's upper cap.
        /// </summary>
        /// <value>The right upper cap.</value>
        public int RightUpperCap
        {
            // The registered default is 100, but this null fallback returns 0, while the change
            // handler falls back to 100.
            get { return (int)(GetValue(RightUpperCapProperty) ?? (int)(0)); }
            set { SetValue(RightUpperCapProperty, (object)value); }
        }


        /// <summary>
        /// Handles the change of <see cref="RightUpperCap"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnRightUpperCapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TsgTool tsgTool = d as TsgTool;
            if (tsgTool != null)
            {
                var viewModel = GetInternalViewModel(tsgTool);
                if (viewModel != null)
                {
                    // The cap is an int, unlike the double Minimum and Maximum limits.
                    viewModel.RightSideViewModel.UpperCap = (int)(e.NewValue ?? (int)(100));
                }
            }
        }

        #endregion RightUpperCap

        #region LeftUpperCap

        /// <summary>
        /// Gets / sets the <see cref="DependencyProperty"/> for the LeftUpperCap.
        /// </summary>
        public static readonly DependencyProperty LeftUpperCapProperty =
            DependencyProperty.Register("LeftUpperCap", typeof(int), typeof(TsgTool),
                                         new FrameworkPropertyMetadata((int)(100),
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             OnLeftUpperCapChanged));

        /// <summary>
        /// Gets / sets the left slider's upper cap.
        /// </summary>
        /// <value>The left upper cap.</value>
        public int LeftUpperCap
        {
            get { return (int)(GetValue(LeftUpperCapProperty) ?? (int)(0)); }
            set { SetValue(LeftUpperCapProperty, (object)value); }
        }


        /// <summary>
        /// Handles the change of <see cref="LeftUpperCap"/>.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/>.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance.</param>
        private static void OnLeftUpperCapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TsgTool tsgTool = d as TsgTool;
            if (tsgTool != null)
            {
                var viewModel = GetInternalViewModel(tsgTool);
                if (viewModel != null)
                {
                    viewModel.LeftSideViewModel.UpperCap = (int)(e.NewValue ?? (int)(100));
                }
            }
        }

        #endregion LeftUpperCap
        /// <summary>
        /// Method to reset the Static 'DontShowAgain' variable appropriately.
        /// </summary>
        public static void Reset()
        {
            // DontShowAgain is static, so it is shared by every tool instance until reset here.
            SideTsgViewModel.DontShowAgain = false;
        }


        /// <summary>
        /// Action to be performed when a NatSaund is selected.
        /// </summary>
        public static Action<bool, EarSide> NatSaundSelectedAction { get; set; }

        /// <summary>
        /// To be called from the NatSaundsControlPanel when a NatSaund is selected. Will pass to the NatSaundSelectedAction. Null unless initialized.
        /// </summary>
        /// <param name="bSelected">Is NatSound Selected</param>
        /// <param name="side">EarSide specification.</param>
        public static void NatSaundSelected(bool bSelected, EarSide side)
        {
            // Static hook shared by all instances; a call is silently dropped when no action is
            // assigned.
            if (NatSaundSelectedAction != null) NatSaundSelectedAction(bSelected, side);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TsgTool"/> class.
        /// </summary>
        public TsgTool()
            : this(Session.Instance, ConfigMan.Instance)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TsgTool"/> class.
        /// </summary>
        /// <param name="session">session</param>
        /// <param name="configMan">configuration containing resources for different regions</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = @"This object is disposed when the session was reset")]
        public TsgTool(ISession session, IConfigMan configMan)
        {
            // Throws before anything else runs, so nothing is subscribed when an argument is null.
            _Validator.VerifyParamsNonNull(session, configMan);
            _Session = session;
            try
            {
                // Subscribed first so a session reset disposes this tool; Dispose removes the
                // handler again, so the session does not keep the tool alive.
                _Session.SessionReset += Dispose;
                _InternalView = new TsgToolView();
                // The inner view is added as the only content; the XAML half of this control
                // declares no content of its own.
                AddChild(_InternalView);
                _ToolModel = new TsgToolModel(session, configMan);
                _InternalViewModel = new TsgToolViewModel(configMan.StrServiceManager, _ToolModel);
                // DataContext and the undo stack name are set on every Loaded, so a tool that is
                // unloaded and loaded again binds again.
                Loaded += (o, e) =>
                              {
                                  _InternalView.DataContext = _InternalViewModel;
                                  UndoRedo.StackName = _UndoStackName;
                                  // InitializeComponent runs from Loaded, not the constructor, and
                                  // so runs again on each reload.
                                  InitializeComponent();
                              };
                // Unbinding on Unloaded stops a hidden tool from reacting to model changes and
                // releases the shared undo stack name.
                Unloaded += (o, e) =>
                                {
                                    _InternalView.DataContext = null;
                                    UndoRedo.StackName = null;
                                };
            }
            catch (Exception exception)
            {
                // Construction failures are passed to the handler instead of thrown, so the tool
                // can exist half built with null internals.
                ExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Gets the internal <see cref="TsgToolViewModel"/> of the given tool.
        /// The property is read via reflection instead of the property accessor.
        /// </summary>
        /// <param name="tool">The tool.</param>
        /// <returns>The internal TsgToolViewModel</returns>
        private static TsgToolViewModel GetInternalViewModel(TsgTool tool)
        {
            // Reads the private property by name through reflection; renaming _InternalViewModel
            // makes this return null without any error.
            var prop = typeof(TsgTool).GetProperty("_InternalViewModel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return (TsgToolViewModel)(prop != null ? prop.GetValue(tool, null) : null);
        }

        /// <summary>
        /// Gets the internal <see cref="TsgToolView" /> of the given tool.
        /// The property is read via reflection instead of the property accessor.
        /// </summary>
        /// <param name="tool">The tool.</param>
        /// <returns>The internal TsgToolView</returns>
        private static TsgToolView GetInternalView(TsgTool tool)
        {
            // Depends on the name _InternalView matching the property above; a rename makes every
            // template change a no-op.
            var prop = typeof(TsgTool).GetProperty("_InternalView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return (TsgToolView)(prop != null ? prop.GetValue(tool, null) : null);
        }

        /// <summary>
        /// Inforce Correlation Logic method which can be called from the Parent window
        /// </summary>
        /// <param name="side">EarSide specification.</param>
        public void InForceCorrelationLogic(EarSide side = EarSide.BOTH_EARS)
        {
            // Both means right first, then left, each through the single-side path below.
            if (side == EarSide.BOTH_EARS)
            {
                InForceCorrelationLogic(EarSide.RIGHT_EAR);
                InForceCorrelationLogic(EarSide.LEFT_EAR);
                return;
            }

            // Any side other than Right, including a value that is neither Right nor Left, selects
            // the left model.
            SideTsgModel sideModel = (side == EarSide.RIGHT_EAR) ? _ToolModel.RightSideModel : _ToolModel.LeftSideModel;
            if (sideModel != null)
            {
                var prod = _Session.GetActiveProduct(side);
                // With no active product or current program there is no program index, so nothing
                // is applied for that side.
                if (prod == null || prod.CurrentProgram == null)
                {
                    return;
                }
                // Correlation is applied to the program currently active on that side only.
                int progIndex = prod.CurrentProgram.ProgramIndex;
                sideModel.CorrelationLogic.OnMicEnabledChanged(progIndex);
            }
        }

        /// <summary>
        /// Free my resources.
        /// </summary>
        public void Dispose()
        {
            if (!_IsDisposed)
            {
                // Unsubscribed before disposing so a later session reset cannot call back into a
                // disposed tool.
                _Session.SessionReset -= Dispose;
                //Only dispose of the view model when it exists.
                if (_InternalViewModel != null)
                {
                    _InternalViewModel.Dispose();
                    // The DataContext is cleared so the view stops binding to the disposed view
                    // model.
                    _InternalView.DataContext = null;
                    // Set to null so the property callbacks, which check for null, stop forwarding
                    // limits after disposal.
                    _InternalViewModel = null;
                }
                _IsDisposed = true;
            }
        }
    }
}
