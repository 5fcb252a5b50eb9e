namespace CyveZo.Fuse.UI.CustomViews.DomainViewer
{
    using System.Windows.Input;

    /// <summary>
    /// Command implementations for Undo/Redo window
    /// </summary>
    public class ViewerUICommands
    {
        // Private Routed UICommand object definitions
        // ---------------------------------------------------------------------
        private static RoutedUICommand file;
        private static RoutedUICommand save;
        private static RoutedUICommand edit;
        private static RoutedUICommand copyModel;
        private static RoutedUICommand refresh;
        private static RoutedUICommand options;
        private static RoutedUICommand includeNonPublic;
        private static RoutedUICommand showUndoStack;
        private static RoutedUICommand undo;
        private static RoutedUICommand redo;
        private static RoutedUICommand cancel;

        /// <summary>
        /// A helper function to create the commands.
        /// </summary>
        /// <param name="command">The reference to the command object being populated.</param>
        /// <param name="text">The text field that will be display in the window for the command.</param>
        /// <param name="name">The name of the command.</param>
        /// <param name="keys">the keys required to execute this command.</param>
        private static void CreateCommand(ref RoutedUICommand command, string text, string name, KeyGesture keys)
        {
            // The null check makes a repeat call a no-op, so a command that already exists is
            // never replaced.
            if (command == null)
            {
                if (keys != null)
                {
                    // A gesture collection is only passed when a key is given; menu-only commands
                    // such as File, Edit and Options get none.
                    InputGestureCollection gestures = new InputGestureCollection();
                    gestures.Add(keys);
                    // The owner type is RoutedUICommand rather than ViewerUICommands, so two
                    // commands that share a name are told apart only by object identity.
                    command = new RoutedUICommand(text, name, typeof(RoutedUICommand), gestures);
                }
                else
                {
                    command = new RoutedUICommand(text, name, typeof(RoutedUICommand));
                }
            }
        }

        // Predefined Menu Commands
        // ---------------------------------------------------------------------
        /// <summary>
        /// Gets the File Menu RoutedUICommand
        /// </summary>
        public static RoutedUICommand File
        {
            // Each getter creates its command lazily on first access and then always returns the
            // same instance, so bindings that use x:Static in XAML and code that compares commands
            // both see one object.
            get
            {
                if (file == null)
                {
                    ViewerUICommands.CreateCommand(ref  file, "_File", "File", null);
                }

                return file;
            }
        }

        /// <summary>
        /// Gets the Save RoutedUICommand
        /// </summary>
        public static RoutedUICommand Save
        {
            get
            {
                if (save == null)
                {
                    ViewerUICommands.CreateCommand(ref save, "_Save", "Save", new KeyGesture(Key.S, ModifierKeys.Control));
                }

                return save;
            }
        }

        /// <summary>
        /// Gets the Edit RoutedUICommand
        /// </summary>
        public static RoutedUICommand Edit
        {
            get
            {
                if (edit == null)
                {
                    ViewerUICommands.CreateCommand(ref edit, "_Edit", "Edit", null);
                }

                return edit;
            }
        }

        /// <summary>
        /// Gets the CopyModel RoutedUICommand
        /// </summary>
        public static RoutedUICommand CopyModel
        {
            get
            {
                if (copyModel == null)
                {
                    // Ctrl+C is bound to Copy Model, so in a window bound to this command the
                    // shortcut is routed here.
                    ViewerUICommands.CreateCommand(ref copyModel, "_Copy Model", "CopyModel", new KeyGesture(Key.C, ModifierKeys.Control));
                }

                return copyModel;
            }
        }

        /// <summary>
        /// Gets the Refresh object RoutedUICommand
        /// </summary>
        public static RoutedUICommand Refresh
        {
            get
            {
                if (refresh == null)
                {
                    ViewerUICommands.CreateCommand(ref refresh, "_Refresh", "Refresh", new KeyGesture(Key.F5));
                }

                return refresh;
            }
        }

        /// <summary>
        /// Gets the Options object RoutedUICommand
        /// </summary>
        public static RoutedUICommand Options
        {
            get
            {
                if (options == null)
                {
                    ViewerUICommands.CreateCommand(ref options, "_Options", "Options", null);
                }

                return options;
            }
        }

        /// <summary>
        /// Gets the ShowNonPublic object RoutedUICommand
        /// </summary>
        public static RoutedUICommand IncludeNonPublic
        {
            get
            {
                if (includeNonPublic == null)
                {
                    ViewerUICommands.CreateCommand(ref includeNonPublic, "_Include Non-Public Properties", "IncludeNonPublic", new KeyGesture(Key.F6));
                }

                return includeNonPublic;
            }
        }

        /// <summary>
        /// Gets the ShowUndoStack object RoutedUICommand
        /// </summary>
        public static RoutedUICommand ShowUndoStack
        {
            get
            {
                if (showUndoStack == null)
                {
                    ViewerUICommands.CreateCommand(ref showUndoStack, "_Show Undo Stack...", "ShowUndoStack", null);
                }

                return showUndoStack;
            }
        }

        /// <summary>
        /// Gets the Undo RoutedUICommand
        /// </summary>
        public static RoutedUICommand Undo
        {
            get
            {
                if (undo == null)
                {
                    // Ctrl+Z and Ctrl+Y follow the usual undo and redo shortcuts; the window's
                    // CanExecute handler disables them when the matching queue is empty.
                    ViewerUICommands.CreateCommand(ref undo, "_Undo", "Undo", new KeyGesture(Key.Z, ModifierKeys.Control));
                }

                return undo;
            }
        }

        /// <summary>
        /// Gets the Redo RoutedUICommand
        /// </summary>
        public static RoutedUICommand Redo
        {
            get
            {
                if (redo == null)
                {
                    ViewerUICommands.CreateCommand(ref redo, "_Redo", "Redo", new KeyGesture(Key.Y, ModifierKeys.Control));
                }

                return redo;
            }
        }

        /// <summary>
        /// Gets the Cancel object RoutedUICommand
        /// </summary>
        public static RoutedUICommand Cancel
        {
            get
            {
                if (cancel == null)
                {
                    // Escape runs Cancel, which closes the undo and redo window through
                    // ExecuteCommand.
                    ViewerUICommands.CreateCommand(ref cancel, "_Cancel", "Cancel", new KeyGesture(Key.Escape));
                }

                return cancel;
            }
        }
    }
}
