/*
 * Holds the bindable state of a collapsible notification area: a read-only title, plus Collapsed,
 * IsUserDismissed and HasBeenDisplayed flags whose setters go through
 * ChangeAndNotifyPropertyChanged. It starts collapsed with a padded title. DisplayNotifier reveals
 * it unless a user dismissal rules that out, and callers set the dismissal and displayed flags
 * themselves.
 */
#region Using Directives


using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

#endregion Using Directives

namespace CyveZo.Fuse.UI.CustomControls
{
    public class NotificationAreaViewModel : BaseNotifyViewModel
    {
        #region Members

        private readonly ObjectName _Title;

        private bool _IsUserDismissed;
        private bool _HasBeenDisplayed;
        private bool _Collapsed;

        #endregion

        #region Properties

        public ObjectName Title
        {
            get { return _Title; }
        }

        public bool IsUserDismissed
        {
            get
            {
                return _IsUserDismissed;
            }
            set
            {
                ChangeAndNotifyPropertyChanged(ref _IsUserDismissed, value, () => IsUserDismissed);
            }
        }

        public bool HasBeenDisplayed
        {
            get { return _HasBeenDisplayed; }
            set
            {
                ChangeAndNotifyPropertyChanged(ref _HasBeenDisplayed, value, () => HasBeenDisplayed);
            }
        }

        public bool Collapsed
        {
            get { return _Collapsed; }
            set
            {
                ChangeAndNotifyPropertyChanged(ref _Collapsed, value, () => Collapsed);
            }
        }

        #endregion

        #region Construction

        public NotificationAreaViewModel()
            : this(null)
        {
        }

        public NotificationAreaViewModel(ObjectName title)
        {
            _Collapsed = true;  //assume NotificationArea is 'hidden' by default.

            // Built through the parameterless constructor, Title stays null because Odorn hands a
            // null back unchanged.
            _Title = Odorn(title);
        }

        #endregion

        #region Support

        /// <summary>
        /// Adds two spaces to the front only when the first character is not already a space, so
        /// padding happens once: "Alert" becomes "  Alert" while " Alert" is left alone. A null
        /// title, or one with blank text, is returned untouched. The padded text is written into
        /// the passed instance, and that same instance is returned.
        /// </summary>
        private static ObjectName Odorn(ObjectName title)
        {
            // Improves readability by adding whitespace around textual title.
            // Only pad the front of the string since text tends to brush-up against the left winow edge.

            if (title == null || string.IsNullOrWhiteSpace(title.StringValue))
                return title;

            if (title.StringValue[0] != ' ')
                title.StringValue = "  " + title.StringValue;

            return title;
        }

        #endregion

        #region Methods

        public void DisplayNotifier(bool mustShow)
        {
            // A dismissed area stays hidden unless mustShow is true and HasBeenDisplayed is still
            // false. When IsUserDismissed is false, every call goes on.
            if (   (mustShow == false && IsUserDismissed == true)
                   || 
                   (mustShow == true && IsUserDismissed == true && HasBeenDisplayed == true)
                )
            {
                return;
            }

            // Collapsed is forced back to true before being set to false. A call made while it is
            // already false therefore goes false, true, false instead of leaving it unchanged.
            if (Collapsed == false)
                Collapsed = true;

            Collapsed = false;      //show or hide the control
        }

        #endregion Methods
    }
}
