/*
 * Combines the right and left records of a remote firmware update into one timeline item, wrapping
 * each side in its own view model. The item has no read or session state: both session flags are
 * false and it always reads as read. Selecting it also selects the parent, and its dates come from
 * the newest audit entry of either side.
 */
using System;
using System.Linq;
using Prism.Mvvm;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.Fuse2.Patient.Models
{
    public class RemoteFirmwareUpdateViewModel: BindableBase, IRemoteOptimizationServiceViewModel  {
        
        private bool _IsSelected;
        
        /// <summary>
        /// RFU ID
        /// </summary>
        public string ID { get; }
        
        public ROSDataItemViewModel Parent { get; set; }

        private bool _IsVisible = true;
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;

                    RaisePropertyChanged(nameof(IsVisible));
                }
            }
        }

        public bool IsClosedSession => false;
        public DateTimeOffset ReceivedDate { get; }
        public bool IsOpenSession => false;
        public DateTimeOffset LastModifiedData { get; }
        public string GroupId { get; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // The parent is selected whenever true is assigned, even if the item was already
                // selected.
                SetProperty(ref _IsSelected, value);

                if (_IsSelected && Parent!=null)
                {
                    Parent.IsSelected = true;
                }
            }
        }

        public RFUSideViewModel RFURight { get; private set; }

        public RFUSideViewModel RFULeft { get; private set; }

        public bool RFURightVisiblity {
            get {
                // A side is shown once its status has moved past New.
                return RFURight.Status != Support.ROSStatus.New;
            }
        }
        
        public bool RFULeftVisiblity {
            get {
                return RFULeft.Status != Support.ROSStatus.New;
            }
        }

        public bool IsUnread {
            get {
                return false;
            }
            set {

            }
        }

        public RemoteFirmwareUpdateViewModel(string id, RemoteFirmwareUpdateDataModel rfuRight, RemoteFirmwareUpdateDataModel rfuLeft) {
            ID = id;

            var dates = new System.Collections.Generic.List<DateTimeOffset>();
            // Always a new GUID, so no two instances share a group.
            GroupId = System.Guid.NewGuid().ToString();

            if (rfuRight != null)
            {
                RFURight = new RFUSideViewModel(rfuRight);
                // Each side that is present adds the date of its latest audit entry, found by
                // sorting in ascending order and taking the last entry.
                dates.Add(rfuRight.AuditHistory.OrderBy(item => item.StatusChangeDate).LastOrDefault().StatusChangeDate);
            }
            
            if (rfuLeft != null)
            {
                RFULeft = new RFUSideViewModel(rfuLeft);
                dates.Add(rfuLeft.AuditHistory.OrderBy(item => item.StatusChangeDate).LastOrDefault().StatusChangeDate);
            }

            // The newest collected date, in local time, becomes both dates. For example, right at
            // 10:00 and left at 12:00 give 12:00. With neither side given, the list is empty and
            // LastOrDefault yields default(DateTimeOffset) before the conversion.
            LastModifiedData = ReceivedDate = dates.OrderBy(date => date).LastOrDefault().ToLocalTime();
        }
    }
}
