/*
 * Holds one stored fitting blob for a session: the raw bytes, a display string and a nullable
 * storage type, each raising change notifications through SetProperty. ID, SessionID and
 * CreateDate are plain auto-properties and raise no notifications.
 */
using CyveZo.Fuse2.IStandAloneDataProvider.Support;
using System;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{

    public class FittingStorage : NotifyPropertyChanged
    {
        private byte[] _FittingStorageValue;
        private string _DisplayString;
        private int? _StorageType;

        public long ID { get; set; }
        public long? SessionID { get; set; }
        public DateTime CreateDate { get; set; }
        public byte[] FittingStorageValue
        {
            get { return _FittingStorageValue; }
            set { SetProperty(ref _FittingStorageValue, value); }
        }
        public string DisplayString
        {
            get { return _DisplayString; }
            set { SetProperty(ref _DisplayString, value); }
        }
        public int? StorageType
        {
            get { return _StorageType; }
            set { SetProperty(ref _StorageType, value); }
        }
    }
}
