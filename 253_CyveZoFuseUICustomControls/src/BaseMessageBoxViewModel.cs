using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.IO;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// View model for one message dialog. Call SetValues to fill it, then read SelectedButtonOption
    /// after the view has closed. Default and ButtonsToDisableUntilAcknowledged are read while the
    /// buttons are built, so set them before SetValues.
    /// </summary>
    public class BaseMessageBoxViewModel : DependencyObject, INotifyPropertyChanged
    {

        #region INotifyPropertyChanged Members

        private IStringServiceManager _StringServiceManager;
        public object _Caption;
        public object _Message;
        public object _Details;
        public object _Image;
        public bool _RecalculateAll;
        public object _Tips;
        public bool _ShowExpander;
        public bool _ShowCheckBoxMessage;
        public bool _ShowOptionsMessage;
        public DeviceStates _State;
        public List<ButtonWrapper> _ButtonOptions;
        public string _DeviceCommDefault;
        public bool _AllowReconnect;
        public string _CheckBoxMessage;
        private bool _AcknowledgeChecked;
        public System.Uri _HyperlinkUri;
        public Action CloseView;
        public static string _CaptionPropString = "Caption";
        public static string _MessagePropString = "Message";
        public static string _DetailsPropString = "Details";
        public static string _ImagePropString = "Image";
        public static string _RecalculateAllPropString = "RecalculateAll";
        public static string _TipsPropString = "Tips";
        public static string _ShowExpanderPropString = "ShowExpander";
        public static string _ShowCheckBoxMessagePropString = "ShowCheckBoxMessage";
        public static string _ShowOptionsMessagePropString = "ShowOptionsMessage";
        public static string _StatePropString = "State";
        public static string _ButtonOptionsPropString = "ButtonOptions";
        public static string _DeviceCommDefaultPropString = "DeviceCommDefault";
        public static string _AllowReconnectPropString = "AllowReconnect";
        public static string _CheckBoxMessagePropString = "CheckBoxMessage";
        public static string _HyperlinkUriString = "Hyperlink";

        /// <summary>
        /// The caption
        /// </summary>
        public object Caption
        {
            get
            {
                return _Caption;
            }
            set
            {
                _Caption = value;
                RaisePropertyChanged(_CaptionPropString);
            }
        }

        /// <summary>
        /// The message
        /// </summary>
        public object Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
                RaisePropertyChanged(_MessagePropString);
            }
        }

        /// <summary>
        /// The details
        /// </summary>
        public object Details
        {
            get
            {
                return _Details;
            }
            set
            {
                _Details = value;
                RaisePropertyChanged(_DetailsPropString);
            }
        }

        /// <summary>
        /// The Image
        /// </summary>
        public object Image
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
                RaisePropertyChanged(_ImagePropString);
            }
        }

        /// <summary>
        /// The RecalculateAll
        /// </summary>
        public bool RecalculateAll
        {
            get
            {
                return _RecalculateAll;
            }
            set
            {
                _RecalculateAll = value;
                RaisePropertyChanged(_RecalculateAllPropString);
            }
        }

        /// <summary>
        /// The tips
        /// </summary>
        public object Tips
        {
            get
            {
                return _Tips;
            }
            set
            {
                _Tips = value;
                RaisePropertyChanged(_TipsPropString);
            }
        }

        /// <summary>
        /// The ShowExpander
        /// </summary>
        public bool ShowExpander
        {
            get
            {
                return _ShowExpander;
            }
            set
            {
                _ShowExpander = value;
                RaisePropertyChanged(_ShowExpanderPropString);
            }
        }

        /// <summary>
        /// The ShowCheckBoxMessage
        /// </summary>
        public bool ShowCheckBoxMessage
        {
            get
            {
                return _ShowCheckBoxMessage;
            }
            set
            {
                _ShowCheckBoxMessage = value;
                RaisePropertyChanged(_ShowCheckBoxMessagePropString);
            }
        }

        /// <summary>
        /// The ShowOptionsMessage
        /// </summary>
        public bool ShowOptionsMessage
        {
            get
            {
                return _ShowOptionsMessage;
            }
            set
            {
                _ShowOptionsMessage = value;
                RaisePropertyChanged(_ShowOptionsMessagePropString);
            }
        }

        /// <summary>
        /// The state
        /// </summary>
        public DeviceStates State
        {
            get
            {
                return _State;
            }
            set
            {
                _State = value;
                RaisePropertyChanged(_StatePropString);
            }
        }

        /// <summary>
        /// The ButtonOptions
        /// </summary>
        public List<ButtonWrapper> ButtonOptions
        {
            get
            {
                return _ButtonOptions;
            }
            set
            {
                _ButtonOptions = value;              
                RaisePropertyChanged(_ButtonOptionsPropString);
            }
        }

        /// <summary>
        /// The DeviceCommDefault
        /// </summary>
        public string DeviceCommDefault
        {
            get
            {
                return _DeviceCommDefault;
            }
            set
            {
                _DeviceCommDefault = value;
                RaisePropertyChanged(_DeviceCommDefaultPropString);
            }
        }

        /// <summary>
        /// The AllowReconnect
        /// </summary>
        public bool AllowReconnect
        {
            get
            {
                return _AllowReconnect;
            }
            set
            {
                _AllowReconnect = value;
                RaisePropertyChanged(_AllowReconnectPropString);
            }
        }

        /// <summary>
        /// The message on the check box
        /// </summary>
        public string CheckBoxMessage
        {
            get
            {
                return _CheckBoxMessage;
            }
            set
            {
                _CheckBoxMessage = value;
                RaisePropertyChanged(_CheckBoxMessagePropString);
            }
        }

        /// <summary>
        /// The on off status of the check box
        /// </summary>
        public bool AcknowledgeChecked
        {
            get
            {
                return _AcknowledgeChecked;
            }
            set
            {
                _AcknowledgeChecked = value;
            }
        }

        public System.Uri HyperlinkUri
        {
            get
            {
                return _HyperlinkUri;
            }
            set
            {
                _HyperlinkUri = value;
                RaisePropertyChanged(_HyperlinkUriString);
            }
        }



        public MessageBoxButtonOptions SelectedButtonOption { get; set; }

        public MessageBoxButtonOptions? Default { get; set; }

        public MessageBoxButtonOptions? ButtonsToDisableUntilAcknowledged { get; set; }

        public List<ObjectName> CustomButtonsStrings { get; set; }

        private ResourceDictionary _Resources { get; set; }

        /// <summary>The PropertyChanged event</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by every notifying setter. PropertyChanged is null until the view subscribes, and
        /// the event is skipped in that case.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region "Commands"
        public DelegateCommand ButtonClick { get; private set; }
        public DelegateCommand<Hyperlink> HyperlinkCommand { get; private set; }

        /// <summary>
        /// The parameter must be a boxed MessageBoxButtonOptions, or the cast throws. The choice is
        /// stored before the values are cleared and the view is closed, so the caller can still
        /// read it afterwards.
        /// </summary>
        private void ExecuteButtonClick(object parameter)
        {
            SelectedButtonOption = (MessageBoxButtonOptions)parameter;
            ClearValues();
            if (CloseView != null)
            {
                CloseView();
            }
        }

        public DelegateCommand CheckBoxClick { get; private set; }

        /// <summary>
        /// The parameter must be a boxed bool. A null parameter throws when it is unboxed.
        /// </summary>
        private void ExecuteCheckBoxClick(object parameter)
        {
            AcknowledgeChecked = (bool)parameter;

            EnableAcknowledgeButtons(AcknowledgeChecked);
        }

        /// <summary>
        /// Toggles only the buttons whose Action shares a flag with
        /// ButtonsToDisableUntilAcknowledged. For example, a mask of Ok|Cancel with a button whose
        /// Action is Ok gives a nonzero result, so that button follows the check box. When the mask
        /// is null, the lifted '&amp;' gives null and 'null &gt; 0' is false, so no button changes.
        /// BuildButtons never leaves ButtonOptions null, but it is null until SetValues has run.
        /// </summary>
        private void EnableAcknowledgeButtons(bool enable)
        {
            foreach (ButtonWrapper aButton in ButtonOptions)
            {
                if ((ButtonsToDisableUntilAcknowledged & aButton.Action) > 0)
                {
                    aButton.IsEnabled = enable;
                }
            }
        }


        /// <summary>
        /// Method builds commands
        /// </summary>
        private void CreateCommands()
        {
            ButtonClick = new DelegateCommand(ExecuteButtonClick);
            CheckBoxClick = new DelegateCommand(ExecuteCheckBoxClick);

            // The commands have private setters and raise no change notification, so they are
            // created in the constructor before any view binds to them.
            HyperlinkCommand = new DelegateCommand<Hyperlink>(ExecuteHyperlink);            

        }

        /// <summary>
        /// Execute Hyperlink command
        /// </summary>
        /// <param name="hyperlink"></param>
        private void ExecuteHyperlink(Hyperlink hyperlink)
        {
            try
            {
                if (hyperlink != null && hyperlink.NavigateUri != null)
                {
                    Process.Start(hyperlink.NavigateUri.AbsoluteUri);
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            catch (ObjectDisposedException ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            catch (FileNotFoundException ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion


        # region Constructor

        public BaseMessageBoxViewModel(IStringServiceManager stringServiceManager, ResourceDictionary resources)
        {
            _StringServiceManager = stringServiceManager;
            _Resources = resources;
            // Unknown is the result when the view closes without a button being clicked.
            SelectedButtonOption = MessageBoxButtonOptions.Unknown;

            CreateCommands();
        }

        #endregion


        # region Public Methods
        /// <summary>
        /// To clear out properties at the end of a dialog
        /// </summary>
        public void ClearValues()
        {
            Caption = null;
            Message = null;
            Image = null;
            Details = null;
            Tips = null;
            HyperlinkUri = null;
        }

        /// <summary>
        /// Method sets the values to the proper message box controls
        /// </summary>
        /// <param name="message">Message to display for message box</param>
        /// <param name="checkBoxMessage">Message to display next to check box</param>
        /// <param name="isCheckAboveButtons">whether the check box is shown above the buttons</param>
        /// <param name="caption">Message box caption</param>
        /// <param name="details">detail string</param>
        /// <param name="tips">tips string</param>
        /// <param name="requested">button options</param>
        /// <param name="state">device state that selects the image to be displayed</param>
        /// <param name="customButtonStrings">can add custom Button labels along with default buttons</param>
        /// <param name="hyperlink">hyperlink</param>
        public void SetValues(object message, string checkBoxMessage, bool? isCheckAboveButtons, object caption, object details, object tips, MessageBoxButtonOptions requested, DeviceStates state, List<ObjectName> customButtonStrings = null, System.Uri hyperlink = null)
        {
            // The shared values are set first, and then the image is picked from the device state.
            // This overload also updates State.
            SetValues(message, checkBoxMessage, isCheckAboveButtons, caption, details, tips, requested, customButtonStrings, hyperlink);

            SetImage(state);
        }

        /// <summary>
        /// Method sets the values to the proper message box controls
        /// </summary>
        /// <param name="message">Message to display for message box</param>
        /// <param name="checkBoxMessage">Message to display next to check box</param>
        /// <param name="isCheckAboveButtons">whether the check box is shown above the buttons</param>
        /// <param name="caption">Message box caption</param>
        /// <param name="details">detail string</param>
        /// <param name="tips">tips string</param>
        /// <param name="requested">button options</param>
        /// <param name="image">image to be displayed</param>
        /// <param name="customButtonStrings">can add custom Button labels along with default buttons</param>
        /// <param name="hyperlink">hyperlink</param>
        public void SetValues(object message, string checkBoxMessage, bool? isCheckAboveButtons, object caption, object details, object tips, MessageBoxButtonOptions requested, DialogImages image, List<ObjectName> customButtonStrings = null, System.Uri hyperlink = null)
        {
            // The shared values are set first, and then the image is picked from the dialog image
            // type. State is left as it was.
            SetValues(message, checkBoxMessage, isCheckAboveButtons, caption, details, tips, requested, customButtonStrings, hyperlink);

            SetImage(image);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Normalises a text value for display. An ObjectName is returned as it is. Text that
        /// parses as an int is used as a string id, so the int 1234 or the text "1234" gives
        /// GetString("1234"). Any other text is shown literally as ObjectName(-1, text), for
        /// example "Hello". Text too large for an int, such as "99999999999", fails the parse and
        /// is also shown literally.
        /// </summary>
        private object ConvertToProperFormat(object data)
        {
            if (data is ObjectName)
                return data;

            if (data == null)
                return null;

            if (int.TryParse(data.ToString(), out int n))
                return _StringServiceManager.GetString(data.ToString());

            return new ObjectName(-1, data.ToString());
        }

        /// <summary>
        /// Method sets the values to the proper message box controls
        /// </summary>
        /// <param name="message">Message to display for message box</param>
        /// <param name="checkBoxMessage">Message to display next to check box</param>
        /// <param name="isCheckAboveButtons">whether the check box is shown above the buttons</param>
        /// <param name="caption">Message box caption</param>
        /// <param name="details">detail string</param>
        /// <param name="tips">tips string</param>
        /// <param name="requested">button options</param>
        /// <param name="customButtonStrings">can add custom Button labels along with default buttons</param>
        /// <param name="hyperlink">hyperlink</param>
        private void SetValues(object message, string checkBoxMessage, bool? isCheckAboveButtons, object caption, object details, object tips, MessageBoxButtonOptions requested, List<ObjectName> customButtonStrings = null, System.Uri hyperlink = null)
        {
            Message = ConvertToProperFormat(message);
            Caption = ConvertToProperFormat(caption);
            Details = ConvertToProperFormat(details);
            Tips = ConvertToProperFormat(tips);
            CheckBoxMessage = checkBoxMessage;

            string detail = string.Empty;
            // The expander depends on the text of the converted Details. A null value, or one
            // whose text is empty, hides it.
            if (Details != null)
            {
                detail = Details.ToString();
            }

            ShowExpander = !string.IsNullOrEmpty(detail);

            // These two flags never both hold. The check box goes above the buttons when
            // isCheckAboveButtons is true and in the options area when it is false. A null
            // isCheckAboveButtons, or empty check box text, shows neither.
            ShowCheckBoxMessage = !string.IsNullOrEmpty(CheckBoxMessage) && isCheckAboveButtons == true;

            ShowOptionsMessage = !string.IsNullOrEmpty(CheckBoxMessage) && isCheckAboveButtons == false;

            // This must be assigned before BuildButtons, which reads it.
            CustomButtonsStrings = customButtonStrings;
            BuildButtons(requested);
        }

        private void BuildButtons(MessageBoxButtonOptions requested)
        {
            // The builder also receives Default and the disable mask, so both must already be set.
            ButtonBuilder builder = new ButtonBuilder(_StringServiceManager);

            var buttons = builder.BuildButtons(requested, CustomButtonsStrings, Default, ButtonsToDisableUntilAcknowledged);
            // The result is always stored as a new list, so ButtonOptions is never null after a
            // build and the enable loop can run over it.
            if (buttons == null)
            {
                ButtonOptions = new List<ButtonWrapper>();
            }
            else
            {
                ButtonOptions = buttons.ToList();
            }
        }

        /// <summary>
        /// Method sets the proper image based on the state of the device
        /// </summary>
        /// <param name="state"> state of the device</param>
        private void SetImage(DeviceStates state)
        {
            // Device states map to icons: an inquiry shows the question icon, information shows
            // info, a warning shows exclamation, and every other state shows error.
            object template = _Resources["MissingImage"];

            switch (state)
            {
                case DeviceStates.Inquiry:
                    template = _Resources["imgQuestion"];
                    break;
                case DeviceStates.Information:
                    template = _Resources["imgInfo"];
                    break;
                case DeviceStates.Warning:
                    template = _Resources["imgExclamation"];
                    break;
                default:
                    template = _Resources["imgError"];
                    break;
            }

            State = state;
            try
            {
                // Image becomes null if the resource is not a ControlTemplate.
                Image = template as ControlTemplate;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Method that sets the proper image based on a DialogImage
        /// </summary>
        /// <param name="image">what image to display</param>
        private void SetImage(DialogImages image)
        {
            // DialogImages.NoImage, and any value not listed below, leaves the template null, so no
            // icon is shown.
            object template = null;

            switch (image)
            {
                case DialogImages.NoImage:
                    template = null;
                    break;
                case DialogImages.Question:
                    template = _Resources["imgQuestion"];
                    break;
                case DialogImages.Information:
                    template = _Resources["imgInfo"];
                    break;
                case DialogImages.Warning:
                    template = _Resources["imgExclamation"];
                    break;
                case DialogImages.Error:
                    template = _Resources["imgError"];
                    break;
            }

            try
            {
                Image = template as ControlTemplate;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

    }
}
