/*
 * Holds what a dialog shows (a title, a button set and a content view model) and passes one dialog
 * result to any number of result handlers. Callers register DelegateCommand<MessageBoxResults?>
 * handlers through AddCommand, which collects them in one Prism CompositeCommand. Completed then
 * hands the result to each of them. Content must be assigned before Initialize for it to be
 * initialized along with the dialog, and Dispose disposes and drops it.
 */
using System;
using Prism.Commands;
using CyveZo.Fuse2.Sandbox.Common;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Sandbox.ViewModels.Dialogs
{
    public class DialogViewModel : BaseViewModel
    {
        #region Variables

        private ObjectName _Title;
        private MessageBoxButtons _MessageBoxButton;
        private BaseViewModel _Content;

        #endregion

        #region Properties

        public ObjectName Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        public MessageBoxButtons MessageBoxButton
        {
            get { return _MessageBoxButton; }
            set { SetProperty(ref _MessageBoxButton, value); }
        }

        public BaseViewModel Content
        {
            get { return _Content; }
            set { SetProperty(ref _Content, value); }
        }

        public CompositeCommand Command { get; private set; }

        #endregion

        #region Constructors

        public DialogViewModel() : base(null, null)
        {
            // Created once here and never reassigned in this class, so handlers added by
            // AddCommand stay with this instance.
            Command = new CompositeCommand();
        }

        #endregion

        #region Initialize & Dispose

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));

                // Content is initialized only if it was assigned before this call; the
                // IsInitialized guard means content assigned later is not initialized here.
                Content?.Initialize();

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            Content?.Dispose();
            // Cleared after disposal so a later Initialize does not touch the disposed content; a
            // new Content must be set before re-initializing.
            Content = null;

            IsInitialized = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each registered handler is checked and run on its own, so a handler whose CanExecute
        /// refuses the result (a null result included) is skipped without stopping the others.
        /// </summary>
        public void Completed(MessageBoxResults? messageBoxResult)
        {
            if (Command != null && Command.RegisteredCommands != null)
            {
                foreach(var command in Command.RegisteredCommands)
                {
                    if (command != null && command.CanExecute(messageBoxResult))
                    {
                        command.Execute(messageBoxResult);
                    }
                }
            }
        }

        public void AddCommand(DelegateCommand<MessageBoxResults?> command)
        {
            // The Contains check keeps a handler from being registered twice, which would make
            // Completed run it twice for one result; a null command is ignored.
            if (command != null && Command != null && Command.RegisteredCommands != null && !Command.RegisteredCommands.Contains(command))
            {
                Command.RegisterCommand(command);
            }
        }

        #endregion

        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> OK = new Tuple<string, ObjectName>("OK", new ObjectName(-1, "OK"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> Yes = new Tuple<string, ObjectName>("Yes", new ObjectName(-1, "Yes"));
            public static readonly Tuple<string, ObjectName> No = new Tuple<string, ObjectName>("No", new ObjectName(-1, "No"));
        }
    }
}
