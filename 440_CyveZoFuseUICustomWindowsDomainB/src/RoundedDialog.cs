using System;
using System.Windows;
using System.Windows.Media.Animation;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomWindows.DomainBase
{
    /// <summary>
    /// The dialog window the Fuse screens derive from: a view model closes it through CloseCommand
    /// with a result of any type (a bool or a dialog's own result enum), it moves to a new size by a
    /// short animation and tells when it is there, and it can keep its width-to-height ratio while
    /// resized.
    /// </summary>
    public class RoundedDialog : Window, IDisposable
    {
        private static readonly Duration ResizeDuration = new Duration(TimeSpan.FromMilliseconds(250));

        public RoundedDialog()
        {
            ChangeSizeWithAspectRatio = true;
            CloseCommand = new DelegateCommand(result =>
            {
                DialogResult = result;
                Close();
            });
            SizeChanged += RoundedDialog_SizeChanged;
        }

        /// <summary>
        /// canResize: the user may resize the dialog (the connection wizard keeps "the user's chosen
        /// width"); keepCentered: the dialog centres itself again each time its size changes, as the
        /// wizard windows grow and shrink by animation from step to step.
        /// </summary>
        public RoundedDialog(bool canResize, bool keepCentered)
            : this()
        {
            ResizeMode = canResize ? ResizeMode.CanResize : ResizeMode.NoResize;
            if (keepCentered)
            {
                SizeChanged += (sender, e) => SetWindowLocation();
            }
        }

        /// <summary>
        /// Raised when a resize begun by InitializeWindowAnimation has ended.
        /// </summary>
        public event Action AnimationCompleted;

        /// <summary>
        /// Sets DialogResult to the command's parameter and closes the dialog.
        /// </summary>
        public DelegateCommand CloseCommand { get; private set; }

        /// <summary>
        /// The result the dialog was closed with: null when closed without one.
        /// </summary>
        public new object DialogResult { get; set; }

        /// <summary>
        /// Width over height, kept while the dialog is resized when ChangeSizeWithAspectRatio is
        /// on; 0 keeps none.
        /// </summary>
        public double InitialAspectRatio { get; set; }

        public bool ChangeSizeWithAspectRatio { get; set; }

        /// <summary>
        /// Moves the dialog from its present size to the given one and raises AnimationCompleted
        /// when it is there.
        /// </summary>
        public void InitializeWindowAnimation(Size size)
        {
            double fromWidth = ActualWidth;
            double fromHeight = ActualHeight;
            Width = size.Width;
            Height = size.Height;

            var height = new DoubleAnimation(fromHeight, size.Height, ResizeDuration) { FillBehavior = FillBehavior.Stop };
            height.Completed += (sender, e) => AnimationCompleted?.Invoke();
            BeginAnimation(WidthProperty, new DoubleAnimation(fromWidth, size.Width, ResizeDuration) { FillBehavior = FillBehavior.Stop });
            BeginAnimation(HeightProperty, height);
        }

        /// <summary>
        /// Sets DialogResult to the given result and closes the dialog, as CloseCommand does.
        /// </summary>
        public void Close(object result)
        {
            DialogResult = result;
            Close();
        }

        /// <summary>
        /// Centres the dialog on its owner, or on the screen's work area when it has none.
        /// </summary>
        public void SetWindowLocation()
        {
            Rect area = Owner != null ? new Rect(Owner.Left, Owner.Top, Owner.ActualWidth, Owner.ActualHeight) : SystemParameters.WorkArea;
            Left = area.Left + (area.Width - ActualWidth) / 2;
            Top = area.Top + (area.Height - ActualHeight) / 2;
        }

        public void Dispose()
        {
            SizeChanged -= RoundedDialog_SizeChanged;
            BeginAnimation(WidthProperty, null);
            BeginAnimation(HeightProperty, null);
        }

        private void RoundedDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ChangeSizeWithAspectRatio && InitialAspectRatio > 0 && e.WidthChanged)
            {
                Height = e.NewSize.Width / InitialAspectRatio;
            }
        }
    }
}
