using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.ProgramStrip.ViewModels;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ProgramStrip.Views
{
    public partial class ProgramStripView : ContentPresenter
    {
        // The Toggle and ContextMenu are defined in the controls library itself.
        private const string _PART_ProgramContextMenu = "PART_ProgramContextMenu";

        // For finding the toggle
        private const string _PART_Toggle = "PART_Toggle";

#pragma warning disable SA1202 // Elements must be ordered by access            

        /// <summary>
        /// The owner type is ContentPresenter rather than ProgramStripView, so the property is
        /// registered on that base type.
        /// </summary>
        public static readonly DependencyProperty PreviewMouseRightButtonDownCommandProperty =
            DependencyProperty.Register(nameof(PreviewMouseRightButtonDownCommand), typeof(ICommand),
                                        typeof(ContentPresenter));

#pragma warning restore SA1202 // Elements must be ordered by access

        public ICommand PreviewMouseRightButtonDownCommand
        {
            get { return (ICommand)GetValue(PreviewMouseRightButtonDownCommandProperty); }
            set { SetValue(PreviewMouseRightButtonDownCommandProperty, value); }
        }

        /// <summary>
        /// True until the first right-click opens a context menu; it selects the one-time opening
        /// path below.
        /// </summary>
        private bool _InitContextMenu = true;

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve against the view model
        /// from the start.
        /// </summary>
        public ProgramStripView(ProgramStripViewModel viewModel)
        {
            PreviewMouseRightButtonDownCommand =
                new DelegateCommand<MouseButtonEventArgs>(Navigation_PreviewMouseRightButtonDown);
            DataContext = viewModel;
            InitializeComponent();

            // We of course require a Context Menu.
            var ContextMenu = FindContextMenu();
            if (ContextMenu != null)
            {
                // The menu lives in resources, outside the visual tree, so it does not inherit
                // DataContext and needs it set explicitly.
                ContextMenu.DataContext = viewModel;
            }
        }

        private ContextMenu FindContextMenu()
        {
            return FindResource(_PART_ProgramContextMenu) as ContextMenu;
        }

        /// <summary>
        /// Opens the program context menu for the right-clicked slot and marks the event handled so
        /// the default right-click handling does not also run.
        /// </summary>
        private void Navigation_PreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            var vm = DataContext as ProgramStripViewModel;
            var src = e.OriginalSource as DependencyObject;
            if (vm == null || src == null)
                return;

            // Startbed looking for the toggle to then find the context menu.  The toggle is a child of the NavigationItemControl.
            var TargetControl =
                VisualTreeHelpers.FindAncestor<ToggleButton>(src, _PART_Toggle) as FrameworkElement;

            // Only toggles whose navigation item wraps a ProgramSlotViewModel get a menu; any
            // other target is left unhandled.
            var Item = (TargetControl?.DataContext as Controls.Support.NavigationItem)?.Data as ProgramSlotViewModel;
            if (Item == null) return;

            // The shared resource menu is attached lazily, on the first right-click of each
            // toggle.
            if (TargetControl.ContextMenu == null) 
                TargetControl.ContextMenu = FindContextMenu();

            // Skipping an already-open menu avoids reopening it and refreshing its items while it
            // is visible.
            if (TargetControl.ContextMenu != null && !TargetControl.ContextMenu.IsOpen)
            {
                if (_InitContextMenu)
                {
                    // when the context menu is first opened, it computes its initial size- but only once! this is a weird bug that you can see if you just display
                    // the context menu and hit escape.  Normally, it opens with a very small context menu, but if you close it (force it to compute its initial size)
                    // and then open it again, the context menu shrinks to be much smaller.  I donjt know why this happens.
                    // We deal with this by opening and closing the context menu at startup, which makes it compute its size.
                    // We do not update the context menu at this point!  This is a trick because the code in this function gets executed 2x, and we want to update the
                    // context menu whenever you AREN'T reopening it.
                    TargetControl.ContextMenu.IsOpen = true;
                    vm.UpdateContextMenu(Item);
                    _InitContextMenu = false;
                }
                else
                {
                    // Items are updated before opening so the menu shows content for the clicked
                    // slot.
                    vm.UpdateContextMenu(Item);
                    TargetControl.ContextMenu.IsOpen = true;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// A region-hosted view does not always receive navigation callbacks, so load and unload
        /// are forwarded as navigated-to and navigated-from.
        /// </summary>
        private void ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as INavigationAware)?.OnNavigatedTo(null);
        }

        private void ContentPresenter_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as INavigationAware)?.OnNavigatedFrom(null);
        }
    }
}
