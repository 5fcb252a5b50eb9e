/*
 * Keeps the selected item of a ListBox scrolled to the top of its ScrollViewer while its
 * expandable content opens or resizes, and returns the pointer to where the item's expander header
 * was pressed. Selection changes move subscriptions: an added item whose view model is a
 * BindableBase and IExpanderViewOptimizationViewModel with CanExpand gets a PropertyChanged
 * handler on the view model and a SizeChanged handler on its container. Either event leads to
 * BringIntoView, which uses ExpanderContentToViewBehavior.ScrollControlToView and SetCursor.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;
using Prism.Mvvm;
using CyveZo.Fuse2.Patient.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Patient.Behaviors
{
    public class SelectedListBoxItemBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Press position relative to the ListBoxItem; it is never cleared, so before any header
        /// press it is (0,0), the item's top-left.
        /// </summary>
        private Point _MousePos;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += this.OnSelectionChanged;
            AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            SubscribeSelectedItems(AssociatedObject.SelectedItems);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SelectionChanged -= this.OnSelectionChanged;
            AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;

            UnSubscribeSelectedItems(AssociatedObject.SelectedItems);
            base.OnDetaching();
        }

        private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            UnSubscribeSelectedItems(e.RemovedItems);
            SubscribeSelectedItems(e.AddedItems);
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem? item = (e.OriginalSource as FrameworkElement)?.FindAncestor<ListBoxItem>();
            // Clicks inside a nested ListBox are ignored here: the item's nearest ListBox must be
            // this one.
            if (((item?.FindAncestor<ListBox>()) is null) || (item.FindAncestor<ListBox>() != AssociatedObject))
                return;

            Expander? expander = item.FindChild<Expander>();
            var button = expander?.Header as FrameworkElement;
            if (button is null) return;

            Point mousePos = Mouse.GetPosition(button);

            // Only presses inside the header's bounds are recorded: with a 200×30 header, (50, 12)
            // is stored, while (50, 40) keeps the previous value.
            if (mousePos.X >= 0 && mousePos.X <= button.ActualWidth &&
                mousePos.Y >= 0 && mousePos.Y <= button.ActualHeight)
            {
                _MousePos = Mouse.GetPosition(item);
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // No selectedItem is passed, so a resize scrolls without moving the pointer.
            BringIntoView(sender as ListBoxItem);
        }

        private void ViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IExpanderViewOptimizationViewModel.IsExpanded))
            {
                // Only a selected item reacts; the scroll waits for ContextIdle so the expanded or
                // collapsed layout is finished.
                if (sender is IExpanderViewOptimizationViewModel vm && vm.IsSelected)
                {
                    if (this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(vm) is ListBoxItem lbItem)
                    {
                        AssociatedObject.Dispatcher.BeginInvoke(() =>
                        {
                            BringIntoView(lbItem, lbItem);
                        }, DispatcherPriority.ContextIdle);
                    }
                }
            }
        }
        private void SubscribeSelectedItems(IList items)
        {
            if ((items?.Count ?? 0) > 0)
            {
                foreach (var item in items)
                {
                    // ContainerFromItem returns null for items without a generated container, so
                    // items selected before their containers exist are not subscribed.
                    if (this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem lbItem)
                    {
                        SubscribeItem(lbItem);
                    }
                }
            }
        }
        private void UnSubscribeSelectedItems(IList items)
        {
            if ((items?.Count ?? 0) > 0)
            {
                foreach (var item in items)
                {
                    if (this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem lbItem)
                    {
                        UnSubscribeItem(lbItem);
                    }
                }
            }
        }
        private void SubscribeItem(ListBoxItem item)
        {
            if (item?.DataContext is BindableBase bindable && bindable is IExpanderViewOptimizationViewModel vm && vm.CanExpand)
            {
                bindable.PropertyChanged += ViewModelPropertyChanged;
                AssociatedObject.Dispatcher.BeginInvoke(() =>
                {
                    BringIntoView(item, item);
                    // Hooked only after the first scroll; removing before adding leaves one
                    // handler even though BringIntoView has just re-added it.
                    item.SizeChanged -= OnSizeChanged;
                    item.SizeChanged += OnSizeChanged;
                }, DispatcherPriority.ContextIdle);
            }
        }
        private void UnSubscribeItem(ListBoxItem item)
        {
            if (item?.DataContext is BindableBase bindable && bindable is IExpanderViewOptimizationViewModel vm && vm.CanExpand)
            {
                bindable.PropertyChanged -= ViewModelPropertyChanged;
                item.SizeChanged -= OnSizeChanged;
            }
        }

        private void BringIntoView(ListBoxItem item, ListBoxItem selectedItem = null)
        {
            if (item is not null)
            {
                // Unhooked while scrolling so the layout that ScrollControlToView forces cannot
                // re-enter through OnSizeChanged.
                item.SizeChanged -= OnSizeChanged;
                // Ensure the UI is updated
                ExpanderContentToViewBehavior.ScrollControlToView(item);
                ListBoxItem? parentListBoxItem = item.FindAncestor<ListBoxItem>();
                if (parentListBoxItem is not null)
                {
                    // Ancestors get no selectedItem, so only the originally selected item moves
                    // the pointer; the recursion also leaves OnSizeChanged attached to each
                    // ancestor ListBoxItem.
                    BringIntoView(parentListBoxItem);
                }

                if (item == selectedItem)
                {
                    ExpanderContentToViewBehavior.SetCursor(item.PointToScreen(_MousePos));
                }

                item.SizeChanged += OnSizeChanged;
            }
        }
    }
}
