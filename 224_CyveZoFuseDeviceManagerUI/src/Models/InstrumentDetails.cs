/*
 * Describes one instrument for display: name, serial number, picture path, firmware versions and
 * the MFI flag are plain auto-properties that raise no change notification, and only UpdateStatus
 * raises PropertyChanged when set.
 */
using System.ComponentModel;
using CyveZo.Fuse.DeviceManager.UI.Common;

namespace CyveZo.Fuse.DeviceManager.UI.Models
{
	public class InstrumentDetails : INotifyPropertyChanged
	{
		private FirmwareUpdateStatus _UpdateStatus;
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		public string Name { get; set; }
		public string Corfig { get; set; }
		public string SerialNo { get; set; }
		public string PicturePath { get; set; }
		public string FirmwareVersion { get; set; }
		public string UpdateFirmwareVersion { get; set; }
        public bool IsMFIDevice { get; set; }
        ///<summary>
        ///Firmware update status of the instrument.
        ///</summary>
        public FirmwareUpdateStatus UpdateStatus
		{
			get { return _UpdateStatus; }
			set
			{
				_UpdateStatus = value;
				// Raised on every set, even when the new status equals the old one.
				OnPropertyChanged("UpdateStatus");
			}
		}
		public void OnPropertyChanged(string propertyName)
		{
			// Skips raising when no handler is subscribed.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

		}
	}
}
