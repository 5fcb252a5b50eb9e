/*
 * Builds the message of an update dialog and handles its two commands. When an update is
 * supported, the message is a text run, then an underlined hyperlink showing the update address,
 * then a second run; otherwise it is a single not-supported string. The opener passes the
 * supported flag under the "DialogContext" key, and OnDialogOpened copies it into
 * IsUpdateSupported. Initialize registers the localized strings and then builds Message from that
 * flag, so the flag must already be set when Initialize runs for the link version to appear. The
 * hyperlink fires UpdateCommand, which opens the address, and OkCommand closes the dialog.
 */
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class AirlinkUpdateViewModel : BaseViewModel, IAirlinkUpdateViewModel
    {
        /// <summary>
        /// Used both as the hyperlink's visible text and as the target of OnUpdate, so the address
        /// shown and the address opened are the same.
        /// </summary>
        private const string NOAHLINK_UPDATE_WESITE = "https://www.privevex.com/";

        #region Instance fields
        private readonly IPresentationFactory _PresentationFactory;

        /// <summary>
        /// Read only inside InitializeDialogMessage, so changing it after Message is built does not
        /// rebuild the text.
        /// </summary>
        private bool _IsUpdateSupported;
        private ITextViewModel _Message;
        #endregion

        #region Instance properties
        public bool IsUpdateSupported
        {
            get => _IsUpdateSupported;
            set => SetProperty(ref _IsUpdateSupported, value);
        }

        public ITextViewModel Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        public ICommand UpdateCommand { get; }
        public ICommand OkCommand { get; }
        #endregion

        #region Construction
        public AirlinkUpdateViewModel(IStringServiceManager stringService,
                                      ICyveZoDialogService cyvezoDialogService,
                                      IPresentationFactory presentationFactory) : base(stringService, cyvezoDialogService)
        {
            _PresentationFactory = presentationFactory;
            UpdateCommand = new Prism.Commands.DelegateCommand(OnUpdate);
            // DelegateCommand takes a synchronous Action, so the async lambda starts OnOk without
            // the command waiting for it to finish.
            OkCommand = new Prism.Commands.DelegateCommand(async () => await OnOk());
        }
        #endregion

        #region Methods
        public override void Initialize()
        {
            base.Initialize();
            // Registers the constants of RunTimeStringIDs so the GetString calls in
            // InitializeDialogMessage can resolve them.
            AddStrings(typeof(RunTimeStringIDs));
            InitializeDialogMessage();
        }

        public override Task OnDialogOpened(IDialogParameters parameters)
        {
            // Only stores the flag; Message is not rebuilt here.
            IsUpdateSupported = parameters.SafeTryGetValue<bool>("DialogContext");
            return base.OnDialogOpened(parameters);
        }

        private void InitializeDialogMessage()
        {
            Message = _PresentationFactory.CreateTextViewModel();
            // NoWrap together with CharacterEllipsis keeps the message on one line and cuts any
            // overflow with an ellipsis.
            Message.TextWrapping = TextWrapping.NoWrap;
            Message.TextTrimming = TextTrimming.CharacterEllipsis;
            if (IsUpdateSupported)
            {
                var updateMessageBeforeUrl = _PresentationFactory.CreateRunViewModel();
                updateMessageBeforeUrl.Text = GetString(RunTimeStringIDs.UpdateMessageBeforeUrl);

                var urlAsRun = _PresentationFactory.CreateRunViewModel();
                urlAsRun.Text = NOAHLINK_UPDATE_WESITE;

                var urlAsHyperLink = _PresentationFactory.CreateHyperlinkViewModel();
                urlAsHyperLink.Command = UpdateCommand;
                urlAsHyperLink.TextDecorations = TextDecorations.Underline;
                urlAsHyperLink.FontForeground = PresentationBrush.Primary;
                // The hyperlink wraps the run, so clicking the visible address runs UpdateCommand.
                urlAsHyperLink.InlineCollection = new ObservableCollection<IBindableInlineViewModel> { urlAsRun };

                var updateMessageAfterUrl = _PresentationFactory.CreateRunViewModel();
                updateMessageAfterUrl.Text = GetString(RunTimeStringIDs.UpdateMessageAfterUrl);

                // The collection order sets the reading order: text before, link, text after.
                // InsertSpacesBetweenInlines acts on the assembled collection, so it has to come
                // after this assignment.
                Message.InlineCollection = new ObservableCollection<IBindableInlineViewModel> { updateMessageBeforeUrl, urlAsHyperLink, updateMessageAfterUrl };
                Message.InsertSpacesBetweenInlines();
            }
            else
            {
                Message.Text = GetString(RunTimeStringIDs.Airlink1NotSupportedMessage);
            }
        }

        private void OnUpdate()
        {
            try
            {
                // UseShellExecute = true hands the address to the shell's default handler instead
                // of treating it as an executable path. Any exception from the launch is caught
                // and ignored, so a failed launch leaves the dialog open with no feedback.
                Process.Start(new ProcessStartInfo(NOAHLINK_UPDATE_WESITE) { UseShellExecute = true });
            }
            catch { }
        }

        /// <summary>
        /// Closes the dialog with ButtonResult.No; opening the link never closes it.
        /// </summary>
        private async Task OnOk() => await RaiseRequestClose(new DialogResult(ButtonResult.No));
        #endregion

        #region Private types
        /// <summary>
        /// String IDs passed to GetString once AddStrings has registered this type.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string Airlink1NotSupportedMessage = "9740";
            public const string UpdateMessageBeforeUrl = "10914";
            public const string UpdateMessageAfterUrl = "10915"; 
            public const string UpdateMessageInformation = "10825";
            public const string Ok = "2197";
            public const string Update = "9726";
        }
        #endregion
    }
}
