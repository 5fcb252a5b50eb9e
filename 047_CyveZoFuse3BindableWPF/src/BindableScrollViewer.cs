using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CyveZo.Fuse3.Bindable.WPF;

/// <summary>
/// Represents the bindable <see cref="ScrollViewer"/>.
/// </summary>
/// <seealso cref="System.Windows.Controls.ScrollViewer" />
public class BindableScrollViewer : ScrollViewer
{
    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="ScrollToEndUpdate"/>.
    /// </summary>
    public static readonly DependencyProperty ScrollToEndUpdateProperty = DependencyProperty.Register(
            nameof(ScrollToEndUpdate),
            typeof(bool?),
            typeof(BindableScrollViewer),
            new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnScrollToEndChanged));

    /// <summary>
    /// Gets or sets a value indicating whether to update the scroll to end.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [this scroll to end]; otherwise, <c>false</c>.
    /// </value>
    public bool? ScrollToEndUpdate
    {
        // Null means idle; any non-null value, true or false, requests a scroll to the end.
        get => (bool?)this.GetValue(ScrollToEndUpdateProperty);
        set => this.SetValue(ScrollToEndUpdateProperty, value);
    }

    /// <summary>
    /// Raises the scroll to end changed event.
    /// </summary>
    /// <param name="d">The <see cref="DependencyObject"/> (this).</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
    private static void OnScrollToEndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The callback is static, so the instance has to be recovered from d before the request
        // can be handled.
        if (d is BindableScrollViewer scrollViewer)
        {
            // The task is discarded; an exception after the await is not observed here.
            _ = scrollViewer.OnScrollToEnd();
        }
    }

    /// <summary>
    /// Initializes static members of the <see cref="BindableScrollViewer"/> class.
    /// </summary>
    static BindableScrollViewer()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableScrollViewer), new FrameworkPropertyMetadata(typeof(BindableScrollViewer)));
    }

    /// <summary>
    /// Called when scrolled to end.
    /// </summary>
    private async Task OnScrollToEnd()
    {
        // Resetting to null re-enters this method through the change callback, and this check
        // stops that second pass from scrolling again.
        if (this.ScrollToEndUpdate.HasValue)
        {
            this.ScrollToEnd();
            // The reset is deferred to ContextIdle so layout has finished and the bound source
            // sees the request before it is cleared; because the property binds two-way, clearing
            // it tells the view model that the request was handled, so setting it again will raise
            // a new change.
            await Application.Current.Dispatcher.BeginInvoke(() =>
            {
                this.ScrollToEndUpdate = null;
            }, DispatcherPriority.ContextIdle);
        }
    }
}
