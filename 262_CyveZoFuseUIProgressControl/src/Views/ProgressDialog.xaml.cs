/*
 * Hosts a ProgressViewModel in a rounded dialog. The constructors build the view model from the
 * caller's work, progress and completion delegates. The dialog sizes itself and starts the work
 * when loaded, and it disposes the view model when closed. Size changes go to the view model's
 * ControlWidth and ControlHeight, not to the window itself.
 */
namespace CyveZo.Fuse.UI.ProgressControl.Views
{
    using System.ComponentModel;
    using System.Windows;
    using CustomWindows.DomainBase;
    using CyveZo.Fuse.Common;
    using ViewModels;

    public partial class ProgressDialog : RoundedDialog
    {
        #region Member Variables

        /// <summary>
        /// Read only in the load handler; when true, the dialog applies the owner-based default
        /// size before starting the work.
        /// </summary>
        private bool _AutoSetSize;

        #endregion Member Variables

        #region Dependency Properties

        public static readonly DependencyProperty ProgressViewModelProperty =
            DependencyProperty.Register("ProgressViewModel", typeof(ProgressViewModel), typeof(ProgressDialog));

        #endregion Dependency Properties

        #region Properites

        public ProgressViewModel ProgressViewModel
        {
            get => (ProgressViewModel)GetValue(ProgressViewModelProperty);
            set => SetValue(ProgressViewModelProperty, value);
        }

        #endregion Properites

        #region Constructors

        /// <summary>
        /// Each shorter constructor chains down to the full one. Unless given, the argument is
        /// null, autoSetSize is true and isIndeterminate is false.
        /// </summary>
        public ProgressDialog() : this(null, null, null)
        {
        }

        public ProgressDialog(DoWorkEventHandler work, ProgressChangedEventHandler progressChanged,
            FuseWorkerCompletedEventHandler progressCompleted) : this(work, progressChanged, progressCompleted, null,
            true)
        {
        }

        public ProgressDialog(DoWorkEventHandler work, ProgressChangedEventHandler progressChanged,
            FuseWorkerCompletedEventHandler progressCompleted, bool autoSetSize) : this(work, progressChanged,
            progressCompleted, null, autoSetSize)
        {
        }

        public ProgressDialog(DoWorkEventHandler work, ProgressChangedEventHandler progressChanged,
            FuseWorkerCompletedEventHandler progressCompleted, object argument) : this(work, progressChanged,
            progressCompleted, argument, true)
        {
        }

        public ProgressDialog(DoWorkEventHandler work, ProgressChangedEventHandler progressChanged,
            FuseWorkerCompletedEventHandler progressCompleted,
            object argument, bool autoSetSize) : this(work, progressChanged, progressCompleted, argument, autoSetSize,
            false)
        {
        }

        public ProgressDialog(DoWorkEventHandler work, ProgressChangedEventHandler progressChanged,
            FuseWorkerCompletedEventHandler progressCompleted,
            object argument, bool autoSetSize, bool isIndeterminate)
        {
            // InitializeComponent loads the XAML first. The view model is then built with canClose
            // always false, whatever overload was used.
            InitializeComponent();
            _AutoSetSize = autoSetSize;
            ProgressViewModel = new ProgressViewModel(work, progressChanged, progressCompleted, argument, false);
            if (ProgressViewModel != null) ProgressViewModel.IsIndeterminate = isIndeterminate;
        }

        #endregion Constructors

        #region Public Methods

        public void SetTitleText(string title)
        {
            // The new title shows until the next progress report, which replaces TitleText with
            // its own UserState.
            if (ProgressViewModel != null) ProgressViewModel.TitleText = new ObjectName(-1, title);
        }

        public void SetWidthAndHeight(Size size)
        {
            // A negative width or height leaves both sizes untouched, while zero is accepted.
            // UpdateLayout forces a layout pass at once, so the new size applies immediately.
            if (ProgressViewModel != null && size.Width >= 0 && size.Height >= 0)
            {
                ProgressViewModel.ControlWidth = size.Width;
                ProgressViewModel.ControlHeight = size.Height;
                UpdateLayout();
            }
        }

        public void SetWidthAndHeight()
        {
            // The width is 60% of the owner's width, or 600 with no owner, and the height is fixed
            // at 100: an owner 1000 wide gives 600 by 100.
            var size = new Size(Owner != null ? Owner.Width * .6 : 600, 100);
            SetWidthAndHeight(size);
        }

        #endregion Public Methods

        #region Private Methods

        private void RoundedDialog_Loaded(object sender, System.EventArgs e)
        {
            // Sizing comes before StartAsync, and the work starts only here, never in the
            // constructor.
            if (_AutoSetSize) SetWidthAndHeight();
            ProgressViewModel.StartAsync();
        }

        private void RoundedDialog_Closed(object sender, System.EventArgs e)
        {
            // Closing disposes the view model, which unhooks its handlers from the stored
            // delegates.
            Dispose();
        }

        public void Dispose()
        {
            ProgressViewModel.Dispose();
        }

        #endregion Private Methods
    }
}
