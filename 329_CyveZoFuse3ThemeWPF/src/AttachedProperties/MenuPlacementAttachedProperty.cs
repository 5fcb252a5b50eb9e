using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CyveZo.Fuse3.Theme.WPF.AttachedProperties
{
    /// <summary>
    /// Represents a class which can be used to manage the menu placement attached property.
    /// </summary>
    public static class MenuPlacementAttachedProperty
    {
        #region Fields
        /// <summary>
        /// Template part name looked up to find a menu's popup. Templates without a Popup of this
        /// name are left unchanged.
        /// </summary>
        private const string POPUP_NAME = "PART_Popup";
        #endregion
        #region Properties

        /// <summary>
        /// Represents the backing store for the MenuPlacement property.
        /// </summary>
        public static readonly DependencyProperty MenuPlacementProperty = DependencyProperty.RegisterAttached(
               "MenuPlacement",
               typeof(PlacementMode?),
               typeof(MenuPlacementAttachedProperty),
               new FrameworkPropertyMetadata
               {
                   DefaultValue = null,
                   Inherits = true,
                   BindsTwoWayByDefault = false,
                   PropertyChangedCallback = OnMenuPlacementChanged
               }
           );
        #endregion
        #region Methods

        /// <summary>
        /// Gets the menu placement.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <returns></returns>
        public static PlacementMode? GetMenuPlacement(DependencyObject dependencyObject)
        {
            // Returns null for a null object, and also when nothing was set on the element or
            // inherited.
            return (PlacementMode?)dependencyObject?.GetValue(MenuPlacementProperty);
        }

        /// <summary>
        /// Sets the menu placement.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="value">The value.</param>
        public static void SetMenuPlacement(DependencyObject dependencyObject, PlacementMode value)
        {
            dependencyObject?.SetValue(MenuPlacementProperty, value);
        }

        /// <summary>
        /// Called when the MenuPlacement changes.
        /// </summary>
        /// <param name="o">The Object on which the property value was changed.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs instance containing the event data.</param>
        private static void OnMenuPlacementChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Non-FrameworkElement objects, such as content elements that inherit the value, are
            // ignored.
            FrameworkElement frameworkElement = o as FrameworkElement;
            if (frameworkElement != null)
            {
                if (frameworkElement.IsLoaded)
                {
                    SetPopupPlacement(frameworkElement);
                }
                else
                {
                    // The template, and so the popup, exists only after load, so the work is
                    // deferred until then.
                    frameworkElement.Loaded += FrameworkElement_Loaded;
                }
            }
        }

        /// <summary>
        /// Frameworks the element loaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                // Detaches straight away so the handler runs at most once per subscription.
                // Reloading does not apply the placement again.
                frameworkElement.Loaded -= FrameworkElement_Loaded;
                SetPopupPlacement(frameworkElement);
            }
        }

        /// <summary>
        /// Sets the popup placement.
        /// </summary>
        /// <param name="frameworkElement">The frameworkElement.</param>
        private static void SetPopupPlacement(FrameworkElement frameworkElement)
        {
            // Reads the current value at load time rather than the value that triggered the
            // change.
            PlacementMode? placementMode = GetMenuPlacement(frameworkElement);
            if (placementMode != null)
            {
                SetPopupPlacement(frameworkElement, placementMode.Value);
            }
        }

        /// <summary>
        /// Sets the popup placement.
        /// </summary>
        /// <param name="frameworkElement">The framework element.</param>
        /// <param name="placementMode">The placement mode.</param>
        private static void SetPopupPlacement(FrameworkElement frameworkElement, PlacementMode placementMode)
        {
            if (frameworkElement != null)
            {
                Popup popup = null;
                // A ContentPresenter hosting a menu item passes the placement to its first visual
                // child, which owns the template.
                if (frameworkElement is ContentPresenter)
                {
                    ContentPresenter presenter = (ContentPresenter)frameworkElement;
                    if (presenter.IsLoaded && presenter.Content != null && VisualTreeHelper.GetChildrenCount(presenter) > 0)
                    {
                        frameworkElement = VisualTreeHelper.GetChild(presenter, 0) as FrameworkElement;
                    }
                }
                if (frameworkElement is Control)
                {
                    Control control = (Control)frameworkElement;
                    // FindName searches the template only as applied to this control. A template
                    // that is not applied yields null.
                    popup = control.Template?.FindName(POPUP_NAME, frameworkElement) as Popup;
                }
                if (popup != null)
                {
                    // Only Right is handled. Other modes, such as Bottom, leave the popup's
                    // placement as it was.
                    if (placementMode == PlacementMode.Right)
                    {
                        popup.Placement = PlacementMode.Custom;
                        popup.CustomPopupPlacementCallback = InitializeRightCustomPopupPlacementCallback;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the right custom popup placement callback.
        /// </summary>
        /// <param name="popupSize">Size of the popup.</param>
        /// <param name="targetSize">Size of the target.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        private static CustomPopupPlacement[] InitializeRightCustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // WPF tries the placements in order. First the popup's left edge sits at the target's
            // right edge. If that fails, the popup is shifted left by half its width, for example
            // to -100 for a popup 200 wide.
            return new CustomPopupPlacement[]
            {
                new CustomPopupPlacement(new Point(targetSize.Width, 0), PopupPrimaryAxis.Horizontal),
                new CustomPopupPlacement(new Point(-popupSize.Width * 0.5, 0), PopupPrimaryAxis.Horizontal)
            };
        }
        #endregion
    }
}
