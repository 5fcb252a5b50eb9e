/*
 * Moves a Navigation selection one step at a time as the user scrolls a ScrollViewer whose content
 * is a Grid, each grid row being one navigation target. ScrollChanged is handled only while the
 * viewer is loaded, because Loaded and Unloaded each detach themselves and arm the other. Navigate
 * raises IsIgnoreingUserNavigate around the call into Navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using CyveZo.Fuse2.Controls.Navigation;

namespace CyveZo.Fuse2.Patient.Behaviors
{
    public class ScrollViewerBehavior : Behavior<ScrollViewer>
    {
        #region Fields

        /// <summary>
        /// True only while Navigation.Navigate runs from this behavior, so code invoked
        /// synchronously by that call can tell the change came from scrolling.
        /// </summary>
        public bool IsIgnoreingUserNavigate { get; private set; }

        #endregion

        #region DependencyProperty

        public static readonly DependencyProperty NavigationProperty = DependencyProperty.Register(
            "Navigation", typeof(Navigation), typeof(ScrollViewerBehavior), new PropertyMetadata(null));

        #endregion

        #region Properties

        public Navigation Navigation
        {
            get => (Navigation)GetValue(NavigationProperty);
            set => SetValue(NavigationProperty, value);
        }

        #endregion

        #region Methods

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += ScrollViewer_Loaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= ScrollViewer_Loaded;
            AssociatedObject.Unloaded -= ScrollViewer_Unloaded;

            base.OnDetaching();
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= ScrollViewer_Loaded;

            AssociatedObject.ScrollChanged += ScrollViewer_ScrollChanged;

            AssociatedObject.Unloaded += ScrollViewer_Unloaded;
        }

        private void ScrollViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Unloaded -= ScrollViewer_Unloaded;

            AssociatedObject.ScrollChanged -= ScrollViewer_ScrollChanged;

            AssociatedObject.Loaded += ScrollViewer_Loaded;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.Navigation is not null)
            {
                int currentNavigationIndex = this.Navigation.CurrentNavigationItemIndex();
                if (currentNavigationIndex >= 0)
                {
                    if (AssociatedObject.Content is Grid contentGrid)
                    {
                        bool scrollDown = e.VerticalChange > 0;
                        // A change of zero does not navigate.
                        int nextNavigationIndex = scrollDown ? (currentNavigationIndex + 1) : (currentNavigationIndex - 1);

                        // ScrollChanged also fires for extent or viewport changes with no vertical
                        // movement; the zero check skips those, and the bounds check stops at the
                        // first and last row.
                        if (e.VerticalChange != 0 && nextNavigationIndex >= 0 && nextNavigationIndex < contentGrid.RowDefinitions.Count)
                        {
                            bool needNavigate = false;

                            // Reaching either end forces the step even if the next row's top was
                            // never crossed, so short final rows can still be selected.
                            if (e.VerticalOffset == 0 || e.VerticalOffset == this.AssociatedObject.ScrollableHeight) // Scrolled to top or bottom
                            {
                                needNavigate = true;
                            }
                            else
                            {
                                // requiredOffset is the top of the next row: with rows 300, 400
                                // and 250 high and index 1 scrolling down, next is 2 and the step
                                // happens once the offset reaches 700; scrolling up from 2 steps
                                // to 1 once it is back at 300 or less.
                                double requiredOffset = 0;
                                for (int rowIndex = 0; rowIndex < nextNavigationIndex; rowIndex++)
                                {
                                    requiredOffset += contentGrid.RowDefinitions[rowIndex].ActualHeight;
                                }

                                needNavigate = (scrollDown && e.VerticalOffset >= requiredOffset) ||
                                               (!scrollDown && e.VerticalOffset <= requiredOffset);
                            }

                            if (needNavigate)
                            {
                                // Only one step per event, so a large jump such as dragging the
                                // thumb advances the index by one per ScrollChanged.
                                this.Navigate(nextNavigationIndex);
                            }
                        }
                    }
                }
            }
        }

        private void Navigate(int index)
        {
            IsIgnoreingUserNavigate = true;
            this.Navigation.Navigate(index);
            IsIgnoreingUserNavigate = false;
        }

        #endregion
    }
}
