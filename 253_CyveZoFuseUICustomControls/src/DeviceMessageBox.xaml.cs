/*
 * A message box derived from BaseMessageBox that, when constructed, registers its own
 * string-resource IDs with the shared UIStringHelper under a fixed key and then loads its markup.
 */
namespace CyveZo.Fuse.UI.CustomControls
{
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.UI.Support;

    /// <summary>
    /// Interaction logic for DeviceMessageBox.xaml
    /// </summary>
    public partial class DeviceMessageBox : BaseMessageBox
    {
        private const string DEVICE_MESSAGE_BOX = "DeviceMessageBox";

        /// <summary>
        /// Holds only string-resource IDs; the constructor hands this type to AddStrings rather
        /// than reading the constants itself.
        /// </summary>
        private class Strings
        {
            public const string ShowDetails = "4170";
            public const string HideDetails = "4171";
            public const string RightEar = "2913";
            public const string LeftEar = "2914";
            public const string ChangesNotSaved = "4979";
            public const string Instrument = "4992";
            public const string SerialNo = "3103";
            public const string ConnectionError = "4158";
            public const string ReconnectUsingHeader = "5296";
        }

        #region Properties
        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceMessageBox"/> class.
        /// </summary>
        public DeviceMessageBox()
			: base()
		{
			// Registration runs before InitializeComponent, so the IDs are added before the markup
			// loads.
			UIStringHelper.Instance.AddStrings(DEVICE_MESSAGE_BOX, typeof(Strings));
            InitializeComponent();
        }
        #endregion
    }
}
