/*
 * Hosts a chart with one side per ear, each built from session-backed services and an audiogram
 * control, and composed into a TsgChartViewModel that also holds the displayed view. The
 * constructor stores its dependencies and builds both sides and the view model at once, then waits
 * for Loaded to set DataContext and initialize the XAML. Setting the View property swaps in a
 * newly created UserControl bound to the same view model. SuppressDrawing and EnableDrawing toggle
 * both sides together, and Dispose releases the sides and the view model.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.DomainSupport.SessionServices;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.CustomControls.Interfaces;
using CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic;
using CyveZo.Fuse.UI.CustomControls.TsgChart.Services;
using CyveZo.Fuse.UI.CustomControls.TsgChart.ViewModels;
using CyveZo.Fuse.UI.CustomControls.TsgChart.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CyveZo.Fuse.UI.CustomControls
{
    public partial class TsgChartControl : UserControl, IDisposable
    {
        private ISession _Session;
        private IConfigMan _ConfigMan;
        private IAudiogramCtrl _RightAudiogramCtrl;
        private IAudiogramCtrl _LeftAudiogramCtrl;
        private TsgChartSide _RightChartSide;
        private TsgChartSide _LeftChartSide;
        private TsgChartViewModel _ViewModel;

        public TsgChartViewModel ViewModel
        {
            get { return _ViewModel; }
        }

        /// <summary>
        /// Holds a Type, not an instance; OnViewChanged creates the instance whenever the value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register
            (
            "View",
            typeof(Type),
            typeof(TsgChartControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnViewChanged)
            );

        public Type View
        {
            get { return (Type)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TsgChartControl tsgChartControl)
            {
                return;
            }

            // Only types deriving from DispatcherObject are instantiated, through their public
            // parameterless constructor; SetView then ignores any instance that isn't a
            // UserControl.
            if (e.NewValue is Type viewType && viewType.IsSubclassOf(typeof(DispatcherObject)))
            {
                try
                {
                    DispatcherObject newView = (DispatcherObject)Activator.CreateInstance(viewType);
                    tsgChartControl.SetView(newView);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Used when no dependencies are supplied: takes the Session and ConfigMan singletons and a
        /// fresh AudiogramCtrl for each ear.
        /// </summary>
        public TsgChartControl()
            : this(Session.Instance, ConfigMan.Instance, new AudiogramCtrl(), new AudiogramCtrl())
        {
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the validator already exists when
        /// BuildViewModel calls it.
        /// </summary>
        private ArgumentValidator _Validator = new ArgumentValidator();
        public TsgChartControl(ISession session, IConfigMan configMan, IAudiogramCtrl leftAudiogram, IAudiogramCtrl rightAudiogram)
        {
            // verify all parameters
            if (session == null || leftAudiogram == null || rightAudiogram == null || configMan == null)
            {
                var exceptionMessage = "TsgChartControl constructor parameters cannot be null.";
                throw new ArgumentNullException(exceptionMessage);
            }

            // These four fields must be assigned before BuildViewModel runs, because it reads all
            // of them to build the chart sides.
            _Session = session;
            _ConfigMan = configMan;
            _LeftAudiogramCtrl = leftAudiogram;
            _RightAudiogramCtrl = rightAudiogram;

            _ViewModel = BuildViewModel();
            // DataContext and InitializeComponent are deferred to Loaded, so right after
            // construction the view model exists but the XAML elements do not.
            this.Loaded += (o, e) =>
            {
                this.DataContext = this;
                InitializeComponent();
            };
        }

        public void SuppressDrawing()
        {
            _LeftChartSide.ShouldDraw = false;
            _RightChartSide.ShouldDraw = false;
        }

        /// <summary>
        /// Each side's flag is set before its refresh, so the refresh runs with drawing enabled.
        /// </summary>
        public void EnableDrawing()
        {
            _LeftChartSide.ShouldDraw = true;
            _LeftChartSide.RefreshAudiogram();
            _RightChartSide.ShouldDraw = true;
            _RightChartSide.RefreshAudiogram();
        }

        private TsgChartViewModel BuildViewModel()
        {
            _Validator.VerifyNonNull(_Session);

            _LeftChartSide = BuildChartSide(EarSide.LEFT_EAR, _LeftAudiogramCtrl);
            _RightChartSide = BuildChartSide(EarSide.RIGHT_EAR, _RightAudiogramCtrl);

            // The view model shares the StrServiceManager from configuration with both sides; the
            // default view is bound to the view model until the View property replaces it.
            var viewModel = new TsgChartViewModel(_ConfigMan.StrServiceManager, _LeftChartSide, _RightChartSide);

            viewModel.View = new DefaultTsgChartView();
            viewModel.View.DataContext = viewModel;
            return viewModel;
        }

        private TsgChartSide BuildChartSide(EarSide ear, IAudiogramCtrl audiogram)
        {
            var tsgChartSessionService = new TsgChartSessionService(_Session, ear);
            var audiogramsService = new AudiogramsService(_Session, ear);
            // The audiogram control's IsNordic flag is copied from this ear's audiograms service
            // before DbSplAudiogramBuilder wraps the control.
            audiogram.IsNordic = audiogramsService.IsNordic();

            var dbSplAudiogram = new DbSplAudiogramBuilder(ear, audiogram, _ConfigMan.StrServiceManager);

            return new TsgChartSide(tsgChartSessionService, audiogramsService, dbSplAudiogram);
        }

        private void SetView(DispatcherObject newView)
        {
            _Validator.VerifyNonNull(newView);
            UserControl uc = newView as UserControl;
            // A view that isn't a UserControl is ignored, leaving the current view in place.
            if (uc != null && _ViewModel != null)
            {
                _ViewModel.View = uc;
                _ViewModel.View.DataContext = _ViewModel;
            }
        }

        public void Dispose()
        {
            // Dependencies are dropped, and each chart side is disposed only if it is still
            // present; the view model is disposed last.
            _Session = null;
            _RightAudiogramCtrl = null;
            _LeftAudiogramCtrl = null;
            _Validator = null;
            if (_LeftChartSide != null)
            {
                _LeftChartSide.Dispose();
                _LeftChartSide = null;
            }
            if (_RightChartSide != null)
            {
                _RightChartSide.Dispose();
                _RightChartSide = null;
            }
            _ViewModel.Dispose();
        }
    }
}
