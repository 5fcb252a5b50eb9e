using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.Support
{
    /// <summary>
    /// Event arguments for navigation events
    /// </summary>
    public class BeforeNavigationEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Cancel, from CancelEventArgs, lets a handler stop the navigation to this target.
        /// </summary>
        private NavigationObject _Target = null;
        public BeforeNavigationEventArgs(NavigationObject target)
        {
            _Target = target;
        }

        public NavigationObject Target
        {
            get { return _Target; }
        }
    }

    /// <summary>
    /// extended with IsBetween(...) and IList.IsValidIndex(...)
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Order of start and end does not matter: 5.IsBetween(10, 1) is true. Exclusive mode
        /// rejects the bounds, so 1.IsBetween(1, 10, false) is false.
        /// </summary>
        public static bool IsBetween<T>(this T item, T start, T end, bool inclusive = true)
        {
            if (!inclusive)
            {

                return (Comparer<T>.Default.Compare(item, start) > 0 && Comparer<T>.Default.Compare(item, end) < 0)
                    || (Comparer<T>.Default.Compare(item, end) > 0 && Comparer<T>.Default.Compare(item, start) < 0);
            }
            else
            {

                return (Comparer<T>.Default.Compare(item, start) >= 0 && Comparer<T>.Default.Compare(item, end) <= 0)
                    || (Comparer<T>.Default.Compare(item, end) >= 0 && Comparer<T>.Default.Compare(item, start) <= 0);
            }
        }

        public static bool IsValidIndex(this System.Collections.IList list, int index)
        {
            // A null list has no valid index rather than throwing.
            return list != null && index >= 0 && index < list.Count;
        }
    }

    /// <summary>
    /// Data Class Representing a navigation data object
    /// </summary>
    [Serializable]
    public class NavigationData
    {
        /// <summary>
        /// Defaults keep every property non-null when the XML leaves attributes or child elements
        /// out.
        /// </summary>
        public NavigationData()
        {
            NavigationID = NavigationIDs.Undefined;
            ID = String.Empty;
            NameID = String.Empty;
            ImageID = String.Empty;
            NavType = NavigationType.NavPage;
            Items = new ObservableCollection<NavigationData>();
        }

        [System.Xml.Serialization.XmlAttribute("ID")]
        public String ID { get; set; }

        [System.Xml.Serialization.XmlAttribute("NavigationID")]
        public NavigationIDs NavigationID { get; set; }

        [System.Xml.Serialization.XmlAttribute("NameID")]
        public String NameID { get; set; }

        [System.Xml.Serialization.XmlAttribute("ImageID")]
        public String ImageID { get; set; }

        [System.Xml.Serialization.XmlAttribute("Type")]
        public NavigationType NavType { get; set; }

        /// <summary>
        /// Child elements share the element name of their parent, so the XML forms a nested menu
        /// tree.
        /// </summary>
        [System.Xml.Serialization.XmlElement("NavigationData")]
        public ObservableCollection<NavigationData> Items
        {
            get;
            set;
        }

        /// <summary>
        /// A null Items, possible when set by code, reads as no children.
        /// </summary>
        public bool HasChildren()
        {
            if (Items != null)
            {
                return (Items.Count > 0);
            }

            return false;
        }
    }

    /// <summary>
    /// Data class representing a very root of the navigation structure
    /// </summary>
    [Serializable]
    public class NavigationDataRoot
    {
        public NavigationDataRoot()
        {
            Items = new ObservableCollection<NavigationData>();
        }

        [System.Xml.Serialization.XmlElement("NavigationData")]
        public ObservableCollection<NavigationData> Items
        {
            get;
            set;
        }
    }

    /// <summary>
    /// For use within a validation rule to check if the Wireless PIN code is valid
    /// </summary>
    public class PinCodeValidation : ValidationRule
    {
        public const int PIN_MIN = 0;
        /// <summary>
        /// Equal to Int16.MaxValue, so any value that parses as a short and is not negative passes.
        /// </summary>
        public const int PIN_MAX = 32767;

        /// <summary>
        /// Validates that a PIN is a number between 0 and 32767
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ValidatePinFormat(Object value)
        {
            short v;
            // Null counts as valid. A non-string value throws on the cast. "40000" fails to parse
            // as a short and is rejected; "-1" parses but is below PIN_MIN.
            return (value == null
                ||
                (Int16.TryParse((string)value, out v)
                && (v >= PIN_MIN
                    && v <= PIN_MAX)));
        }

        /// <summary>
        /// Validates the specified object
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!ValidatePinFormat(value))
            {
                // No error content is given; the view supplies its own message.
                return new ValidationResult(false, null);
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }
    }

    /// <summary>
    /// A custom Frame that provides a more sophisticated navigation, that only keeps one instance
    /// on the journal, reducing memory footprint.
    /// </summary>
    public class NavigationFrame : Frame, IDisposable
    {
        /// <summary>
        /// Flags if the frame is currently navigating to a new page
        /// </summary>
        public bool IsNavigationinProgress { get; private set; }

        /// <summary>
        /// Constructor, init all variables and register for the relevant events
        /// </summary>
        public NavigationFrame()
        {
            // The frame's own journal is what makes the back entries removable after each
            // navigation.
            this.InheritanceBehavior = InheritanceBehavior.Default;

            // Set the frame to own its journal since we won't be navigating back and forth anyway
            this.JournalOwnership = JournalOwnership.OwnsJournal;
            
            // Turn off the navigation controls
            this.NavigationUIVisibility = NavigationUIVisibility.Hidden;

            this.IsNavigationinProgress = false;

            // Hook into relevant navigation events
            Navigated += new NavigatedEventHandler(NavigationFrame_Navigated);
            Navigating += new NavigatingCancelEventHandler(NavigationFrame_Navigating);
        }

        /// <summary>
        /// Handle the Navigating event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NavigationFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // A navigation already cancelled by an earlier handler does not mark the frame as
            // busy.
            this.IsNavigationinProgress = !e.Cancel;
        }

        /// <summary>
        /// Handle the Navigated event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NavigationFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Clearing every back entry keeps only the current page, so earlier pages are not held
            // in the journal.
            this.IsNavigationinProgress = false;

            // Remove all back entries because we never need them
            while (CanGoBack)
            {
                RemoveBackEntry();
            }
        }

        /// <summary>
        /// Properly dispose all objects
        /// </summary>
        public void Dispose()
        {
            // Unregister events
            Navigated -= new NavigatedEventHandler(NavigationFrame_Navigated);
            // Handlers must be removed before the content is released so no navigation event runs
            // on a disposed frame.
            Navigating -= new NavigatingCancelEventHandler(NavigationFrame_Navigating);

            // Dispose hosted pages
            if (this.NavigationService != null && this.NavigationService.Content != null)
            {
                if (this.NavigationService.Content is IDisposable)
                {
                    (this.NavigationService.Content as IDisposable).Dispose();
                }
                // Clearing the content releases the page from the frame after it has been
                // disposed.
                this.NavigationService.Content = null;
            }
        }
    }

    public static class UIFocusManager
    {
        public static void SetFocusOnActiveElementInScope(UIElement scope)
        {
            // Restores the logical focus remembered in the scope; with none, focus moves to the
            // first focusable element inside the scope.
            IInputElement prevFocus = FocusManager.GetFocusedElement(scope);
            if (prevFocus != null)
            {
                Keyboard.Focus(prevFocus);
            }
            else
            {
                scope.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }
    }
}
