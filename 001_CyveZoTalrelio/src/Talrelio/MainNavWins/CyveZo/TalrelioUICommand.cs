/*
 * Wraps a WPF RoutedUICommand with display data: caption, icon, key-gesture text, a default
 * parameter, child items, and the Activated and Visible dependency properties. The string-based
 * CreateCommand overloads all lead to one seven-argument overload. That overload picks the
 * caption, looking it up through the string service when the text id is numeric, then builds the
 * command. It registers a CommandBinding on the application's main window and records it in a
 * static list shared by all instances. Dispose walks that list to take this instance's bindings
 * back off the main window. When a constructor attaches DisplayText, changes to its StringValue
 * are copied into the command text and announced as a "Command" property change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;

namespace Talrelio.MainNavWins.CyveZo
{
    /// <summary>
    /// Deriving from DependencyObject lets Activated and Visible be WPF dependency properties,
    /// which ties each instance to the thread that created it.
    /// </summary>
    public class TalrelioUICommand
        : DependencyObject, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Shared by every instance. Disposing a command removes only the bindings created for its
        /// own Command through the factories.
        /// </summary>
        private static List<CommandBinding> _AllCommandBindings = new List<CommandBinding>();
        /// <summary>
        /// Registered without metadata, so Activated defaults to false.
        /// </summary>
        public static DependencyProperty ActivatedProperty =
            DependencyProperty.Register("Activated", typeof(Boolean), typeof(TalrelioUICommand));
        /// <summary>
        /// Visible reads as Visibility.Visible until it is set.
        /// </summary>
        public static DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(Visibility), typeof(TalrelioUICommand), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Wraps an existing command as given and creates no CommandBinding. Dispose therefore
        /// removes nothing unless a tracked binding uses the same command object. A null text
        /// leaves DisplayText null and unsubscribed.
        /// </summary>
        public TalrelioUICommand(ObjectName text, RoutedUICommand appcommand, object parameter)
        {
            this.Initialize(appcommand, parameter);

            if (text != null)
            {
                this.DisplayText = text;
                this.DisplayText.PropertyChanged += this.OnDisplayTextPropertyChanged;
            }

        }

        /// <summary>
        /// text must not be null, because its StringValue is read before the body runs and becomes
        /// the command's text in the chained constructor.
        /// </summary>
        public TalrelioUICommand(ObjectName text, string name, KeyGesture keys, object parameter)
            : this(text.StringValue, name, keys, parameter)
        {
            this.DisplayText = text;
            this.DisplayText.PropertyChanged += this.OnDisplayTextPropertyChanged;
        }

        /// <summary>
        /// Builds a new RoutedUICommand owned by typeof(RoutedUICommand). When keys is given, it
        /// becomes the only input gesture. DisplayText is left unset here.
        /// </summary>
        public TalrelioUICommand(string text, string name, KeyGesture keys, object parameter)
        {
            RoutedUICommand command;
            if (keys == null)
            {
                command = new RoutedUICommand(text, name, typeof(RoutedUICommand));
            }
            else
            {
                InputGestureCollection gestures = new InputGestureCollection();
                gestures.Add(keys);
                command = new RoutedUICommand(text, name, typeof(RoutedUICommand), gestures);
            }

            this.Initialize(command, parameter);
        }

        public RoutedUICommand Command { get; set; }

        public ObservableCollection<TalrelioUICommand> ChildItems { get; private set; }

        public string KeyGestureDisplay { get; private set; }

        public object DefaultParameter { get; set; }

        public ObjectName DisplayText { get; set; }

        public string Icon { get; set; }

        public bool Activated
        {
            get { return (Boolean)this.GetValue(ActivatedProperty); }
            set { 
                this.SetValue(ActivatedProperty, value); 
            }
        }

        public Visibility Visible
        {
            get { return (System.Windows.Visibility)this.GetValue(VisibleProperty); }
            set
            {
                this.SetValue(VisibleProperty, value);
            }
        }

        /// <summary>
        /// Only StringValue changes matter. The command text is written only when it differs, but
        /// "Command" is raised in either case, so bound views re-read the command.
        /// </summary>
        private void OnDisplayTextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StringValue" && this.Command != null)
            {
                 if (this.Command.Text != this.DisplayText.StringValue)
                     this.Command.Text = this.DisplayText.StringValue;
                this.NotifyChange("Command");
            }
        }

        private void Initialize(RoutedUICommand command, object parameter)
        {
            this.Command = command;
            this.DefaultParameter = parameter;
            this.ChildItems = new ObservableCollection<TalrelioUICommand>();

            // Only the first gesture is shown, and only if it is a KeyGesture; otherwise
            // KeyGestureDisplay stays null. A Ctrl+S gesture, for example, yields its display
            // string for the current UI culture.
            if (command.InputGestures != null && command.InputGestures.Count > 0)
            {
                KeyGesture gesture = command.InputGestures[0] as KeyGesture;
                if (gesture != null)
                {
                    this.KeyGestureDisplay = gesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);
                }
            }
        }
        private void ClearCommandBindings()
        {
            // Matching is by command reference, so only bindings built for this exact
            // RoutedUICommand object are considered.
            foreach (var cmd in _AllCommandBindings.Where(b => b.Command == this.Command))
            {
                // The tracked binding is found in the main window's collection by reference and
                // removed only when exactly one match exists. This requires
                // Application.Current.MainWindow to be available when Dispose runs.
                var bindings = System.Windows.Application.Current.MainWindow.CommandBindings.Cast<CommandBinding>().Where(cb => cb == cmd);
                if (bindings.Count() == 1)
                {
                    var binding = bindings.First();
                    if (binding != null)
                        System.Windows.Application.Current.MainWindow.CommandBindings.Remove(binding);
                }
            }
            // This command's entries are dropped from the list even for bindings that were not
            // removed above, so those are no longer tracked.
            _AllCommandBindings.RemoveAll(b => b.Command == this.Command);
        }

        //"==========================================================
        //"Static utility routines, to assist in creating commands
        //"==========================================================
        public static TalrelioUICommand CreateCommand(ObjectName displayName, RoutedUICommand command, object parameter)
        {
            return new TalrelioUICommand(displayName, command, parameter);
        }

        /// <summary>
        /// Text-only overloads bind CanAlwaysExecuteHandler and attach no Executed handler, so the
        /// command reports itself enabled.
        /// </summary>
        public static TalrelioUICommand CreateCommand(
            string textId,
            string name
            )
        {
            return CreateCommand(textId,
                name,
                null,
                CanAlwaysExecuteHandler,
                null);
        }

        public static TalrelioUICommand CreateCommand(
            string textId,
            string name,
            string icon
            )
        {
            TalrelioUICommand command = CreateCommand(textId,
                                                    name,
                                                    null,
                                                    CanAlwaysExecuteHandler,
                                                    null);
            command.Icon = icon;
            return command;
        }

        public static TalrelioUICommand CreateCommand(
            string textId,
            string name,
            string icon,
            ExecutedRoutedEventHandler execute
            )
        {
            TalrelioUICommand command = CreateCommand(textId,
                                                    name,
                                                    null,
                                                    CanAlwaysExecuteHandler,
                                                    execute);
            command.Icon = icon;
            return command;
        }

        public static TalrelioUICommand CreateCommand(
            string textId,
            string name,
            ExecutedRoutedEventHandler execute
            ) 
        {
            // Forwards to the overload that also takes a parameter, passing null.
            return CreateCommand(textId, name, execute, null);
        }

        public static TalrelioUICommand CreateCommand(
            string textId, 
            string name, 
            ExecutedRoutedEventHandler execute,
            object parameter
            )
        {
            return CreateCommand(textId, 
                name, 
                null, 
                TalrelioUICommand.CanAlwaysExecuteHandler,
                execute,
                parameter);
        }

        public static TalrelioUICommand CreateCommand(
            string textId,
            string name,
            KeyGesture keys,
            CanExecuteRoutedEventHandler canexecute,
            ExecutedRoutedEventHandler execute
            )
        {
            return CreateCommand(textId, name, keys, canexecute, execute, null);
        }

        public static TalrelioUICommand CreateCommand(
            string textId, 
            string name,
            ExecutedRoutedEventHandler execute,
            object parameter,
            bool doTranslate
            )
        {
            return CreateCommand(textId,
                name,
                null,
                TalrelioUICommand.CanAlwaysExecuteHandler,
                execute,
                parameter,
                doTranslate);
        }

        /// <summary>
        /// Overloads without doTranslate pass true, so a numeric textId is always looked up.
        /// </summary>
        public static TalrelioUICommand CreateCommand(
            string textId, 
            string name,
            KeyGesture keys,
            CanExecuteRoutedEventHandler canexecute, 
            ExecutedRoutedEventHandler execute,
            object parameter
            )
        {
            return CreateCommand(textId, name, keys, canexecute, execute, parameter, true);
        }

        public static TalrelioUICommand CreateCommand(
            string textId,
            string name,
            KeyGesture keys,
            CanExecuteRoutedEventHandler canexecute,
            ExecutedRoutedEventHandler execute,
            object parameter,
            bool doTranslate
            )
        {
            TalrelioUICommand retVal;

            long textIdLong;
            // A numeric textId counts as a string-resource id only when doTranslate is true.
            // "1234" is fetched from StrServiceManager, while "Save", or "1234" with doTranslate
            // false, becomes the command text unchanged.
            if (doTranslate && long.TryParse(textId, out textIdLong))
            {
                // DisplayText stays null in this branch, so the command text never follows later
                // changes.
                retVal = new TalrelioUICommand(ConfigMan.Instance.StrServiceManager.GetString(textId), name, keys, parameter);
            }
            else
            {
                retVal = new TalrelioUICommand(textId, name, keys, parameter);
                // DisplayText is built from name rather than textId and is not subscribed to, so
                // its later changes do not reach Command.Text.
                retVal.DisplayText = new ObjectName(0L, name);
            }

            // Every overload that passes CanAlwaysExecuteHandler gets a binding here. The binding
            // goes onto the main window, which must already exist, and into the shared list so
            // Dispose can find it.
            if (canexecute != null || execute != null)
            {
                CommandBinding binding = new CommandBinding(retVal.Command, execute, canexecute);
                System.Windows.Application.Current.MainWindow.CommandBindings.Add(binding);
                _AllCommandBindings.Add(binding);
            }

            return retVal;
        }

        /// <summary>
        /// Marks the command as always enabled and stops the CanExecute event from routing further
        /// up the tree.
        /// </summary>
        private static void CanAlwaysExecuteHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// In this class it is raised only with "Command", from OnDisplayTextPropertyChanged.
        /// </summary>
        private void NotifyChange(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Removes this command's tracked bindings from the main window and the shared list; a
        /// second call finds none left.
        /// </summary>
        public void Dispose()
        {
            this.ClearCommandBindings();
        }
    }
}
