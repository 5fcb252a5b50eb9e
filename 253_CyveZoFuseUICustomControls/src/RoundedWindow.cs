using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class RoundedWindow : Window
    {
        public CornerRadius BorderRadius { get; set; }
        // In support for dialogs, disable the glass effect if there is another dialog already up on the main screen.          

        protected bool AppliedEffectOnMainWindow { get; set; }

        public RoundedWindow()
        {            
            this.Initialized += this.RoundedWindow_Initialized;
            this.Closed += OnClosed;
            this.Loaded += OnLoaded;
        }

        public new void Show() {
            if(this.Owner == null) {
                this.Owner = Application.Current.MainWindow;
            }
            base.Show();
        }

        public new bool? ShowDialog()
        {
            // The below must be done so when RoundedWindow is used to show a message box whenever
            // the packelement container window gets activated. Don't want the message to have to wait until a user
            // has to click on that window to show the message.
            if (this.Owner == null)
            {
                this.Owner = Application.Current.MainWindow;
            }

            // A window that is already visible is hidden first, because ShowDialog throws on a
            // visible window.
            if (this.IsVisible) {
                Logger.LogDebugData(string.Format("Fuse.UI.RoundedWindow was already showing when ShowDialog was called with '{0}' window.", this.Title), false);
                this.Hide();
            }

            return base.ShowDialog();
        }


        // Only handles the initialize one time.
        private void RoundedWindow_Initialized(object sender, EventArgs e)
        {
            // A zero radius or thickness means nothing was set, so defaults of 5 and 1 are used
            // instead.
            var border = new Border
            {
                CornerRadius = this.BorderRadius.Equals(new CornerRadius(0)) ? new CornerRadius(5) : this.BorderRadius,
                Background = this.Background
            };

            if (this.BorderBrush == null)
            {
                border.BorderBrush = Brushes.Gray;
            }
            else
            {
                border.BorderBrush = this.BorderBrush;
            }


            if (this.BorderThickness.Equals(new Thickness(0)))
            {
                border.BorderThickness = new Thickness(1);
            }
            else
            {
                border.BorderThickness = this.BorderThickness;
            }


            // Chrome and sizing are set here, while the window is not yet shown, because
            // AllowsTransparency cannot change afterwards.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.WindowStyle = WindowStyle.None;
            this.SizeToContent = SizeToContent.WidthAndHeight;


            // The window's own border and background move onto the rounded Border, leaving the
            // transparent corners outside it unpainted.
            this.BorderThickness = new Thickness(0);
            this.Background = null;
            this.AllowsTransparency = true;

            // The content must be detached from the window's logical tree before it can become the
            // child of the Border.
            var tempContent = this.Content;
            this.RemoveLogicalChild(this.Content);
            this.Content = border;

            border.Child = tempContent as UIElement;
            // With no title bar, dragging anywhere on the window moves it.
            this.MouseLeftButtonDown += (s, args) => this.DragMove();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            this.RemoveEffectOnMainWindow();
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.ApplyEffectOnMainWindow();
        }

        // In support for dialogs, disable the glass effect if there is another dialog already up on the main screen.          
        protected virtual void ApplyEffectOnMainWindow()
        {
            if(this.Owner != null)
            {
                // Owner is dimmed only when fully opaque, so a second dialog over an already
                // dimmed owner leaves it alone.
                if(this.Owner.Opacity == 1)
                {
                    this.AppliedEffectOnMainWindow = true;
                    this.Owner.Opacity = 0.75;
                }
            }
        }

        protected virtual void RemoveEffectOnMainWindow()
        {
            if(this.Owner != null)
            {
                // Only the dialog that dimmed the owner restores opacity and focus, so closing a
                // nested dialog keeps the owner dimmed.
                if(this.AppliedEffectOnMainWindow)
                {
                    this.Owner.Opacity = 1;
                    this.Owner.Focus();
                }
            }
        }
  }
}
