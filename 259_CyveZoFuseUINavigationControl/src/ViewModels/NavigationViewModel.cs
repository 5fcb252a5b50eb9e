using System.Collections.ObjectModel;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.NavigationControl.Models;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.NavigationControl.ViewModels
{
    /// <summary>
    /// Holds the entries and the current entry as dependency properties, so bindings see changes.
    /// As a DependencyObject, it must be used on the thread that created it.
    /// </summary>
    public class NavigationViewModel : DependencyObject
    {
        public static readonly DependencyProperty NavigationObjectsProperty = DependencyProperty.Register("NavigationObjects", typeof(ObservableCollection<NavigationItem>), typeof(NavigationViewModel));

        public static readonly DependencyProperty CurrrentNavigationObjectProperty = DependencyProperty.Register("CurrrentNavigationObject", typeof(NavigationItem), typeof(NavigationViewModel));

        public ObservableCollection<NavigationItem> NavigationObjects
        {
            get => (ObservableCollection<NavigationItem>) this.GetValue(NavigationObjectsProperty);
            set => this.SetValue(NavigationObjectsProperty, value);
        }

        public NavigationItem CurrrentNavigationObject
        {
            get => (NavigationItem) this.GetValue(CurrrentNavigationObjectProperty);
            set => this.SetValue(CurrrentNavigationObjectProperty, value);
        }

        public NavigationViewModel()
        {
            // Each instance gets its own collection here. Registering a collection as the
            // property's default value would share one collection across all instances.
            this.NavigationObjects = new ObservableCollection<NavigationItem>();
            this.CurrrentNavigationObject = null;
        }

        /// <summary>
        /// Re-evaluates the command object for all commands.
        /// </summary>
        public void ReEvaluateCommands()
        {
            // int.MaxValue is never a valid index, so this always falls through to refreshing
            // every entry.
            this.ReEvaluateCommand(int.MaxValue);
        }

        /// <summary>
        /// Re-evaluates the command object for the command at the specificed index.
        /// </summary>
        /// <param name="index">Index of the command to re-evaluate command. An index outside the list, such as int.MaxValue, re-evaluates all commands.</param>
        public void ReEvaluateCommand(int index)
        {
            if (this.NavigationObjects == null || this.NavigationObjects.Count == 0)
                return;

            // Any index outside 0..Count-1 refreshes every entry, including a negative one such as
            // -1.
            if (index >= 0 && index < this.NavigationObjects.Count)
            {
                ((DelegateCommandBase) this.NavigationObjects[index].NavigateCommand).RaiseCanExecuteChanged();
                return;
            }

            foreach (var navigationObject in this.NavigationObjects)
                ((DelegateCommandBase) navigationObject.NavigateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sets the current NavigationObject to the one with the specified input header.
        /// </summary>
        public void SetCurrrentNavigationObjectBasedOnHeader(ObjectName header)
        {
            // A null header or a null list leaves the current entry unchanged.
            if (this.NavigationObjects != null && header != null)
            {
                int? index = this.FindNavigationItem(header);

                // If no entry matches, the current entry stays as it was.
                if (index != null)
                {
                    this.CurrrentNavigationObject = this.NavigationObjects[(int)index];
                }
            }
        }

        /// <summary>
        /// Returns the index of the NavigationObject with the given header.
        /// </summary>
        private int? FindNavigationItem(ObjectName header)
        {
            if (this.NavigationObjects != null)
            {
                for (int i = 0; i < this.NavigationObjects.Count; i++)
                {
                    // Matching is by reference, so an equal header that is a different instance is
                    // not found. With duplicate headers, the first entry wins.
                    if (ReferenceEquals(header, this.NavigationObjects[i].Header))
                    {
                        return i;
                    }
                }
            }

            return null;
        }
    }
}
