/*
 * Holds one navigation entry as a WPF dependency object. It pairs a header with a command that
 * takes an optional int, so both values can be bound and change-notified from XAML.
 */
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.NavigationControl.Models
{
    public class NavigationItem : DependencyObject
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(ObjectName), typeof(NavigationItem));

        public static readonly DependencyProperty NavigateCommandProperty = DependencyProperty.Register("NavigateCommand", typeof(DelegateCommand<int?>), typeof(NavigationItem));

        public ObjectName Header
        {
            get => (ObjectName) this.GetValue(HeaderProperty);
            set => this.SetValue(HeaderProperty, value);
        }

        public DelegateCommand<int?> NavigateCommand
        {
            get => (DelegateCommand<int?>) this.GetValue(NavigateCommandProperty);
            set => this.SetValue(NavigateCommandProperty, value);
        }

        /// <summary>
        /// This parameterless form suits XAML creation and leaves both the header and the command
        /// null.
        /// </summary>
        public NavigationItem() : this(null, null)
        {
        }

        public NavigationItem(ObjectName header, DelegateCommand<int?> navigateCommand)
        {
            // Assigning through the properties stores the values in the dependency property
            // system, so any bindings see them. Null is accepted for either value.
            this.Header = header;
            this.NavigateCommand = navigateCommand;
        }
    }
}
