using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Viewmodel to represent the display name changes of BTP rcs
    /// </summary>
    public class RCTextBoxViewModelBTP : BaseViewModel, IDisposable
    {
        // Delegate for textbox text changed to occur
        public delegate void TextFieldUpdated(object sender);
        /// <summary>
        /// The display name always holds exactly this many parts separated by ';'.
        /// </summary>
        private static readonly int BTPNamesCount = 2;
        private static readonly string PhoneClipNameID = "8241" ;
        private static readonly string BlueToothDeviceNameID = "8242" ;

        public TextFieldUpdated TextChanged;
        private string _DisplayName;
        private bool _IsDisposed;

        /// <summary>
        /// Default Display name for BTP RCs passed from outside
        /// </summary>
        public string DefaultDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// ByteStringService service
        /// </summary>
        public IByteString ByteStringService
        {
            get;
            set;
        }

        /// <summary>
        /// Service factory to get the string services
        /// </summary>
        public IServiceFactory ServiceFactory
        {
            get;
            set;
        }

        /// <summary>
        /// Current session
        /// </summary>
        public ISession DomainSession
        {
            get
            {
                // Always the shared session instance; there is no setter.
                return CyveZo.Fuse.Domain.Session.Instance;
            }
        } 

        /// <summary>
        /// Phone clip name to be shown in the text box
        /// </summary>
        public ObjectName PhoneClipName
        {
            get;
            set;
        }

        /// <summary>
        /// Bluetooth device name to be shown in the text box
        /// </summary>
        public ObjectName BlueToothDeviceName
        {
            get;
            set;
        }


        /// <summary>
        /// To display and set the bluetoothdevice Name
        /// </summary>
        public RCTextBoxViewModel RCTextBoxViewModeBTB
        {
            get;
            set;
        }

        /// <summary>
        /// To display and set the phoneclip or earbud string
        /// </summary>
        public RCTextBoxViewModel RCTextBoxViewModeBLE
        {
            get;
            set;
        }

        /// <summary>
        /// Final display name of the BTP ie the combination of phone clip and bluetooth display names
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                if(DisplayName != value)
                {
                    _DisplayName = value;
                }
            }
        }

        public RCTextBoxViewModelBTP()
        {
            InitializeServices();
            DefaultDisplayName = "Default String";
        }

        /// <summary>
        /// Initializes the string services
        /// </summary>
        private void InitializeServices()
        {
            ServiceFactory = new ServiceFactoryBasicImpl(DomainSession,null);
            StringService = ServiceFactory.GetStringService();
            ByteStringService = ServiceFactory.GetByteStringService();
        }


        /// <summary>
        /// Constructor for RCTextBoxViewModelBTP with the display name and the default display name
        /// </summary>
        /// <param name="displayName">Display name of both parts, separated by ';'</param>
        /// <param name="defaultDisplayName">Default display name of both parts, separated by ';'</param>
        public RCTextBoxViewModelBTP(string displayName, string defaultDisplayName)
        {
            // ServiceFactory is always null in a new instance, so services are always created
            // here.
            if (null == ServiceFactory)
            {
                InitializeServices();
            }
            
            PhoneClipName = StringService.GetString(PhoneClipNameID);
            BlueToothDeviceName = StringService.GetString(BlueToothDeviceNameID);

            //Initialize the display name if no display name is being given, else take it form outside
            InitializeNames(displayName, defaultDisplayName);

            // Split never returns null; the count check is what enforces the two-part rule.
            // InitializeNames already guarantees two parts unless the default passed in is used
            // unchecked.
            if(DisplayName.Split(new char[] { ';' }) == null || DisplayName.Split(new char[] { ';' }).Count() != BTPNamesCount)
            {
                // Reached only when the fallback default itself lacks exactly one ';'.
                throw new Exception("MFI product phone env needs two RemoteControl Names");
            }
            //Split the display name into two
            string phoneClipName = DisplayName.Split(new char[] { ';' })[0];
            // Parts are not trimmed, so "iPhone; Phone Clip" yields " Phone Clip" with a leading
            // space.
            string bluetoothDeviceName = DisplayName.Split(new char[] { ';' })[1];
           
            //Initialize the RCTextBoxLayers for Phoneclip
            RCTextBoxViewModeBLE = new RCTextBoxViewModel
            {
                HasImage = true,
                TextBoxMaxCharToShowWarning = 10,
                TextBoxMaxChar = 58,
                WarningImageSource = System.Windows.Application.Current.FindResource("imgInfo"),
                DefaultDisplayName = phoneClipName,
                TextBoxText = phoneClipName //Set the textbox string
            };
            
            //Register a handler for the textbox's text change
            RCTextBoxViewModeBLE.TextChanged += OnTexBoxViewModelTextChanged;

            //Initialize the RCTextBoxLayers for bluetooth device
            RCTextBoxViewModeBTB = new RCTextBoxViewModel
            {
                HasImage = true,
                TextBoxMaxCharToShowWarning = 10,
                TextBoxMaxChar = 58,
                WarningImageSource = System.Windows.Application.Current.FindResource("imgInfo"),
                DefaultDisplayName = bluetoothDeviceName,
                TextBoxText = bluetoothDeviceName  //Set the textbox string
            };

            //Register a handler for the textbox's text change
            RCTextBoxViewModeBTB.TextChanged += OnTexBoxViewModelTextChanged;
        }

        /// <summary>
        /// Initializes the default display name and the display name
        /// </summary>
        private void InitializeNames(string displayName, string defaultDisplayName)
        {
            if ((null == defaultDisplayName) || (defaultDisplayName == String.Empty)
                || (defaultDisplayName.Split(new char[] { ';' }).Count() != BTPNamesCount))
            {
                // Used when the supplied default is null, empty or not exactly two parts.
                DefaultDisplayName = "iPhone; Phone Clip"; //from feature file in english, hard coding here as we will rarely reach here
            }
            else
            {
                DefaultDisplayName = defaultDisplayName;
            }
            
            // A blank or malformed display name falls back to the default, which makes it match
            // DefaultDisplayName for later default updates.
            if ((null == displayName) || (displayName.Trim() == String.Empty)
                || (displayName.Split(new char[] { ';' }).Count() != BTPNamesCount))
            { 
                DisplayName = DefaultDisplayName;
            }
            else
            {
                DisplayName = displayName;
            }
        }

        /// <summary>
        /// Event callback for textbox text change
        /// </summary>
        /// <param name="sender"></param>
        private void OnTexBoxViewModelTextChanged(object sender)
        {
            // Rebuilds the combined name from both boxes on every edit of either, phone clip part
            // first.
            DisplayName = RCTextBoxViewModeBLE.TextBoxText + ";" + RCTextBoxViewModeBTB.TextBoxText;

            if (TextChanged != null)
            {
                TextChanged.Invoke(this);
            }

        }

        /// <summary>
        /// Check if we have a new default display name from outside and 
        /// set the display name if the current display name is the same as the old default display name
        /// </summary>
        /// <param name="NewDefaultDisplayName"></param>
        public void UpdateDefaultDisplayName(string NewDefaultDisplayName)
        {
           
            // Only a name still equal to the old default follows a new default, so user edits are
            // kept.
            if ((DisplayName == DefaultDisplayName) && (DisplayName != NewDefaultDisplayName))
            {
                List<string> splitNames = new List<string>();
                try
                {
                    // A null argument throws here and is rethrown with a message about translated
                    // strings.
                    splitNames = NewDefaultDisplayName.Split(new char[] { ';' }).ToList();
                }
                catch(Exception ex)
                {
                    throw new Exception("Error updating DisplayName in BTP slot, check translated strings for error." + ex.Message);
                }
                
                // With a wrong part count the boxes keep their text but DisplayName and the
                // default are still replaced.
                if (splitNames.Count() == BTPNamesCount)
                {
                    RCTextBoxViewModeBLE.TextBoxText = splitNames[0];
                    RCTextBoxViewModeBTB.TextBoxText = splitNames[1];
                }

                DisplayName = NewDefaultDisplayName;
                DefaultDisplayName = NewDefaultDisplayName;
            }
        }


        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            base.Dispose();
        }

        private void Dispose(bool disposing)
        {
            if (_IsDisposed)
            {
                return;
            }

            // Only marks the instance; the text box TextChanged handlers are not detached.
            _IsDisposed = true;
        }
    }
}
