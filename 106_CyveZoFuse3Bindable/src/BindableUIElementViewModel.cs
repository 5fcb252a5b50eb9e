/*
 * Base view model for a bindable UI element. It holds enabled and visible flags, an automation id,
 * a per-instance unique id, an AllowDrop flag and twenty-four command/parameter pairs for mouse,
 * keyboard and drag-and-drop input. Each is a property backed by a private field and set through
 * the inherited SetProperty. The constructor sets the starting state: it assigns a generated
 * UniqueId, turns IsEnabled and IsVisible on, and puts AutomationId through its validated setter.
 * AutomationId is the only property with a validator, a static function that rejects null. The
 * commands are stored only; nothing in this class executes them.
 */
using System;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable
{
    /// <summary>
    /// The constructor is protected internal, so only subclasses or code in this assembly create
    /// instances. Derived view models inherit every property and the constructor's defaults.
    /// </summary>
    public class BindableUIElementViewModel : 
        BindableBaseViewModel,
        Interfaces.IBindableUIElementViewModel
    {
        #region Properties

        /// <summary>
        /// The backing field starts as false, but the constructor sets it to true, so a new element
        /// is enabled until a caller turns it off.
        /// </summary>
        public bool IsEnabled
        {
            get => this._IsEnabled;
            set => this.SetProperty(ref this._IsEnabled, value);
        }
        private bool _IsEnabled;

        /// <summary>
        /// Like IsEnabled, this is true after construction; it is independent of
        /// IsCollapsedWhenDisabled, and neither setter changes the other.
        /// </summary>
        public bool IsVisible
        {
            get => this._IsVisible;
            set => this.SetProperty(ref this._IsVisible, value);
        }
        private bool _IsVisible;

        /// <summary>
        /// Stored only and left false by the constructor. No code here changes IsVisible when
        /// IsEnabled changes, so acting on this flag is up to whatever reads it.
        /// </summary>
        public bool IsCollapsedWhenDisabled
        {
            get => this._IsCollapsedWhenDisabled;
            set => this.SetProperty(ref this._IsCollapsedWhenDisabled, value);
        }
        private bool _IsCollapsedWhenDisabled;

        /// <summary>
        /// Initialized to string.Empty so the field starts non-null before any setter runs,
        /// consistent with the validator's rule against null.
        /// </summary>
        private string _AutomationId = string.Empty;

        public string AutomationId
        {
            get => this._AutomationId;
            // The only setter in this class that passes a validation function to SetProperty. What
            // SetProperty does with a returned message is decided by the base class.
            set => this.SetProperty(ref this._AutomationId, value, _AutomationIdValidationFunction);
        }

        /// <summary>
        /// Filled by GenerateUniqueId in the constructor. The setter has no validator, so callers
        /// may replace it with any string, null included.
        /// </summary>
        public string UniqueId
        {
            get => this._UniqueId;
            set => this.SetProperty(ref this._UniqueId, value);
        }
        private string _UniqueId;

        /// <summary>
        /// Six commands named after the tunnelling Preview mouse events: general down and up, then
        /// left and right button variants. Each has its own parameter property.
        /// </summary>
        public ICommand PreviewMouseDownCommand
        {
            get => this._PreviewMouseDownCommand;
            set => this.SetProperty(ref this._PreviewMouseDownCommand, value);
        }
        private ICommand _PreviewMouseDownCommand;

        /// <summary>
        /// Typed as object so any value can accompany the command; nothing in this class passes it
        /// to CanExecute or Execute.
        /// </summary>
        public object PreviewMouseDownCommandParameter
        {
            get => this._PreviewMouseDownCommandParameter;
            set => this.SetProperty(ref this._PreviewMouseDownCommandParameter, value);
        }
        private object _PreviewMouseDownCommandParameter;

        public ICommand PreviewMouseUpCommand
        {
            get => this._PreviewMouseUpCommand;
            set => this.SetProperty(ref this._PreviewMouseUpCommand, value);
        }
        private ICommand _PreviewMouseUpCommand;

        public object PreviewMouseUpCommandParameter
        {
            get => this._PreviewMouseUpCommandParameter;
            set => this.SetProperty(ref this._PreviewMouseUpCommandParameter, value);
        }
        private object _PreviewMouseUpCommandParameter;

        /// <summary>
        /// The left and right button commands are separate from the general down/up pair, so a
        /// caller can bind different commands and parameters for each button.
        /// </summary>
        public ICommand PreviewMouseLeftButtonDownCommand
        {
            get => this._PreviewMouseLeftButtonDownCommand;
            set => this.SetProperty(ref this._PreviewMouseLeftButtonDownCommand, value);
        }
        private ICommand _PreviewMouseLeftButtonDownCommand;

        public object PreviewMouseLeftButtonDownCommandParameter
        {
            get => this._PreviewMouseLeftButtonDownCommandParameter;
            set => this.SetProperty(ref this._PreviewMouseLeftButtonDownCommandParameter, value);
        }
        private object _PreviewMouseLeftButtonDownCommandParameter;

        public ICommand PreviewMouseLeftButtonUpCommand
        {
            get => this._PreviewMouseLeftButtonUpCommand;
            set => this.SetProperty(ref this._PreviewMouseLeftButtonUpCommand, value);
        }
        private ICommand _PreviewMouseLeftButtonUpCommand;

        public object PreviewMouseLeftButtonUpCommandParameter
        {
            get => this._PreviewMouseLeftButtonUpCommandParameter;
            set => this.SetProperty(ref this._PreviewMouseLeftButtonUpCommandParameter, value);
        }
        private object _PreviewMouseLeftButtonUpCommandParameter;

        public ICommand PreviewMouseRightButtonDownCommand
        {
            get => this._PreviewMouseRightButtonDownCommand;
            set => this.SetProperty(ref this._PreviewMouseRightButtonDownCommand, value);
        }
        private ICommand _PreviewMouseRightButtonDownCommand;

        public object PreviewMouseRightButtonDownCommandParameter
        {
            get => this._PreviewMouseRightButtonDownCommandParameter;
            set => this.SetProperty(ref this._PreviewMouseRightButtonDownCommandParameter, value);
        }
        private object _PreviewMouseRightButtonDownCommandParameter;

        public ICommand PreviewMouseRightButtonUpCommand
        {
            get => this._PreviewMouseRightButtonUpCommand;
            set => this.SetProperty(ref this._PreviewMouseRightButtonUpCommand, value);
        }
        private ICommand _PreviewMouseRightButtonUpCommand;

        public object PreviewMouseRightButtonUpCommandParameter
        {
            get => this._PreviewMouseRightButtonUpCommandParameter;
            set => this.SetProperty(ref this._PreviewMouseRightButtonUpCommandParameter, value);
        }
        private object _PreviewMouseRightButtonUpCommandParameter;

        /// <summary>
        /// Same six-command layout as the Preview group, for the plain mouse events. The two groups
        /// share no fields, so setting one leaves the other unchanged.
        /// </summary>
        public ICommand MouseDownCommand
        {
            get => this._MouseDownCommand;
            set => this.SetProperty(ref this._MouseDownCommand, value);
        }
        private ICommand _MouseDownCommand;

        public object MouseDownCommandParameter
        {
            get => this._MouseDownCommandParameter;
            set => this.SetProperty(ref this._MouseDownCommandParameter, value);
        }
        private object _MouseDownCommandParameter;

        public ICommand MouseUpCommand
        {
            get => this._MouseUpCommand;
            set => this.SetProperty(ref this._MouseUpCommand, value);
        }
        private ICommand _MouseUpCommand;

        public object MouseUpCommandParameter
        {
            get => this._MouseUpCommandParameter;
            set => this.SetProperty(ref this._MouseUpCommandParameter, value);
        }
        private object _MouseUpCommandParameter;

        public ICommand MouseLeftButtonDownCommand
        {
            get => this._MouseLeftButtonDownCommand;
            set => this.SetProperty(ref this._MouseLeftButtonDownCommand, value);
        }
        private ICommand _MouseLeftButtonDownCommand;

        public object MouseLeftButtonDownCommandParameter
        {
            get => this._MouseLeftButtonDownCommandParameter;
            set => this.SetProperty(ref this._MouseLeftButtonDownCommandParameter, value);
        }
        private object _MouseLeftButtonDownCommandParameter;

        public ICommand MouseLeftButtonUpCommand
        {
            get => this._MouseLeftButtonUpCommand;
            set => this.SetProperty(ref this._MouseLeftButtonUpCommand, value);
        }
        private ICommand _MouseLeftButtonUpCommand;

        public object MouseLeftButtonUpCommandParameter
        {
            get => this._MouseLeftButtonUpCommandParameter;
            set => this.SetProperty(ref this._MouseLeftButtonUpCommandParameter, value);
        }
        private object _MouseLeftButtonUpCommandParameter;

        public ICommand MouseRightButtonDownCommand
        {
            get => this._MouseRightButtonDownCommand;
            set => this.SetProperty(ref this._MouseRightButtonDownCommand, value);
        }
        private ICommand _MouseRightButtonDownCommand;

        public object MouseRightButtonDownCommandParameter
        {
            get => this._MouseRightButtonDownCommandParameter;
            set => this.SetProperty(ref this._MouseRightButtonDownCommandParameter, value);
        }
        private object _MouseRightButtonDownCommandParameter;

        public ICommand MouseRightButtonUpCommand
        {
            get => this._MouseRightButtonUpCommand;
            set => this.SetProperty(ref this._MouseRightButtonUpCommand, value);
        }
        private ICommand _MouseRightButtonUpCommand;

        public object MouseRightButtonUpCommandParameter
        {
            get => this._MouseRightButtonUpCommandParameter;
            set => this.SetProperty(ref this._MouseRightButtonUpCommandParameter, value);
        }
        private object _MouseRightButtonUpCommandParameter;

        /// <summary>
        /// Keyboard commands: Preview down and up, then plain down and up, four commands each with
        /// its own parameter.
        /// </summary>
        public ICommand PreviewKeyDownCommand
        {
            get => this._PreviewKeyDownCommand;
            set => this.SetProperty(ref this._PreviewKeyDownCommand, value);
        }
        private ICommand _PreviewKeyDownCommand;

        public object PreviewKeyDownCommandParameter
        {
            get => this._PreviewKeyDownCommandParameter;
            set => this.SetProperty(ref this._PreviewKeyDownCommandParameter, value);
        }
        private object _PreviewKeyDownCommandParameter;

        public ICommand PreviewKeyUpCommand
        {
            get => this._PreviewKeyUpCommand;
            set => this.SetProperty(ref this._PreviewKeyUpCommand, value);
        }
        private ICommand _PreviewKeyUpCommand;

        public object PreviewKeyUpCommandParameter
        {
            get => this._PreviewKeyUpCommandParameter;
            set => this.SetProperty(ref this._PreviewKeyUpCommandParameter, value);
        }
        private object _PreviewKeyUpCommandParameter;

        public ICommand KeyDownCommand
        {
            get => this._KeyDownCommand;
            set => this.SetProperty(ref this._KeyDownCommand, value);
        }
        private ICommand _KeyDownCommand;

        public object KeyDownCommandParameter
        {
            get => this._KeyDownCommandParameter;
            set => this.SetProperty(ref this._KeyDownCommandParameter, value);
        }
        private object _KeyDownCommandParameter;

        public ICommand KeyUpCommand
        {
            get => this._KeyUpCommand;
            set => this.SetProperty(ref this._KeyUpCommand, value);
        }
        private ICommand _KeyUpCommand;

        public object KeyUpCommandParameter
        {
            get => this._KeyUpCommandParameter;
            set => this.SetProperty(ref this._KeyUpCommandParameter, value);
        }
        private object _KeyUpCommandParameter;

        /// <summary>
        /// Drag-and-drop commands come as Preview and plain pairs for enter, leave, over and drop,
        /// eight commands in all.
        /// </summary>
        public ICommand PreviewDragEnterCommand
        {
            get => this._PreviewDragEnterCommand;
            set => this.SetProperty(ref this._PreviewDragEnterCommand, value);
        }
        private ICommand _PreviewDragEnterCommand;

        public object PreviewDragEnterCommandParameter
        {
            get => this._PreviewDragEnterCommandParameter;
            set => this.SetProperty(ref this._PreviewDragEnterCommandParameter, value);
        }
        private object _PreviewDragEnterCommandParameter;

        public ICommand DragEnterCommand
        {
            get => this._DragEnterCommand;
            set => this.SetProperty(ref this._DragEnterCommand, value);
        }
        private ICommand _DragEnterCommand;

        public object DragEnterCommandParameter
        {
            get => this._DragEnterCommandParameter;
            set => this.SetProperty(ref this._DragEnterCommandParameter, value);
        }
        private object _DragEnterCommandParameter;

        public ICommand PreviewDragLeaveCommand
        {
            get => this._PreviewDragLeaveCommand;
            set => this.SetProperty(ref this._PreviewDragLeaveCommand, value);
        }
        private ICommand _PreviewDragLeaveCommand;

        public object PreviewDragLeaveCommandParameter
        {
            get => this._PreviewDragLeaveCommandParameter;
            set => this.SetProperty(ref this._PreviewDragLeaveCommandParameter, value);
        }
        private object _PreviewDragLeaveCommandParameter;

        public ICommand DragLeaveCommand
        {
            get => this._DragLeaveCommand;
            set => this.SetProperty(ref this._DragLeaveCommand, value);
        }
        private ICommand _DragLeaveCommand;

        public object DragLeaveCommandParameter
        {
            get => this._DragLeaveCommandParameter;
            set => this.SetProperty(ref this._DragLeaveCommandParameter, value);
        }
        private object _DragLeaveCommandParameter;

        public ICommand PreviewDragOverCommand
        {
            get => this._PreviewDragOverCommand;
            set => this.SetProperty(ref this._PreviewDragOverCommand, value);
        }
        private ICommand _PreviewDragOverCommand;

        public object PreviewDragOverCommandParameter
        {
            get => this._PreviewDragOverCommandParameter;
            set => this.SetProperty(ref this._PreviewDragOverCommandParameter, value);
        }
        private object _PreviewDragOverCommandParameter;

        public ICommand DragOverCommand
        {
            get => this._DragOverCommand;
            set => this.SetProperty(ref this._DragOverCommand, value);
        }
        private ICommand _DragOverCommand;

        public object DragOverCommandParameter
        {
            get => this._DragOverCommandParameter;
            set => this.SetProperty(ref this._DragOverCommandParameter, value);
        }
        private object _DragOverCommandParameter;

        /// <summary>
        /// The drop pair closes the drag group. As with the others, assigning it leaves AllowDrop
        /// unchanged.
        /// </summary>
        public ICommand PreviewDropCommand
        {
            get => this._PreviewDropCommand;
            set => this.SetProperty(ref this._PreviewDropCommand, value);
        }
        private ICommand _PreviewDropCommand;

        public object PreviewDropCommandParameter
        {
            get => this._PreviewDropCommandParameter;
            set => this.SetProperty(ref this._PreviewDropCommandParameter, value);
        }
        private object _PreviewDropCommandParameter;

        public ICommand DropCommand
        {
            get => this._DropCommand;
            set => this.SetProperty(ref this._DropCommand, value);
        }
        private ICommand _DropCommand;

        public object DropCommandParameter
        {
            get => this._DropCommandParameter;
            set => this.SetProperty(ref this._DropCommandParameter, value);
        }
        private object _DropCommandParameter;

        /// <summary>
        /// Left false by the constructor, unlike IsEnabled and IsVisible. No setter here changes it
        /// when a drag or drop command is assigned.
        /// </summary>
        public bool AllowDrop
        {
            get => this._AllowDrop;
            set => this.SetProperty(ref this._AllowDrop, value);
        }
        private bool _AllowDrop;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs in a fixed order: unique id first, then the enabled and visible flags, then
        /// AutomationId.
        /// </summary>
        protected internal BindableUIElementViewModel()
        {
            // Each instance makes its own call to GenerateUniqueId here; the value stays until a
            // caller assigns UniqueId.
            this.UniqueId = GenerateUniqueId();

            // Chained assignment: the IsVisible setter runs first with true, then the assignment's
            // value, true, goes to the IsEnabled setter. Both start true instead of the bool
            // default false, while IsCollapsedWhenDisabled and AllowDrop stay false.
            this.IsEnabled = this.IsVisible = true;
            // The field already holds string.Empty from its initializer. Assigning through the
            // property sends the same value through SetProperty and the null-rejecting validator.
            this.AutomationId = string.Empty;
        }

        #endregion

        #region PRIVATE/PROTECTED - Validation

        /// <summary>
        /// Kept in a static readonly field, so every AutomationId set passes the same delegate
        /// instance to SetProperty.
        /// </summary>
        private static readonly Func<string, string> _AutomationIdValidationFunction = UpdateAutomationId;
        /// <summary>
        /// Returns a message for null and null for any other string, empty included, so null is the
        /// only value that produces a message.
        /// </summary>
        private static string UpdateAutomationId(string id)
        {
            if (id is null)
            {
                return "AutomationId cannot be null";
            }

            return null;
        }

        #endregion

        #region PRIVATE/PROTECTED

        /// <summary>
        /// Builds an id from a new Guid: its 16 bytes are Base64-encoded, then the '=' padding and
        /// any '+' characters are stripped.
        /// </summary>
        private static string GenerateUniqueId()
        {
            // Worked size: 16 bytes make five full 3-byte groups plus one spare byte, so Base64
            // gives 24 characters, the last two being '=' padding.
            string id = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            // Dropping the two '=' leaves 22 characters.
            id = id.Replace("=", string.Empty);
            // Each '+' removed shortens the result further; for example, two '+' in the encoding
            // give a 20-character id. '/' is not removed and can appear in the output.
            id = id.Replace("+", string.Empty);
            return id;
        }

        #endregion
    }
}
