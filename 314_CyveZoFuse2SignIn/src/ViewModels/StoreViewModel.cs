/*
 * Wraps one store as a selectable list row: the constructor flattens the address model into one
 * display line, and IsSelected raises change notification so a parent list can react when a row is
 * checked.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public class StoreViewModel : BaseViewModel
    {
        public string StoreId { get; private set; }

        public string DefaultStoreId { get; private set; }

        public string StoreName { get; private set; }

        public string StoreAddress { get; private set; }
        public TelekeyStatus TelekeyStatus { get; private set; }

        private bool _IsSelected;
        public bool IsSelected 
        { 
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }

        public StoreViewModel() : base(null, null)
        { }

        public StoreViewModel(string storeId, string storeName, StoreAddressModel storeAddress, TelekeyStatus status) : base(null, null)
        {
            StoreId = storeId;
            StoreName = storeName;
            // Each missing part becomes an empty string, so a null address gives only spaces and a
            // comma; line1 "A", line2 null, city "C", state "S", zip "Z" give "A  C, S Z", with a
            // double space where line2 would be.
            StoreAddress = $"{storeAddress?.AddressLine1 ?? String.Empty} {storeAddress?.AddressLine2 ?? String.Empty} {storeAddress?.City ?? String.Empty}, {storeAddress?.State ?? String.Empty} {storeAddress?.ZipCode ?? String.Empty}";
            TelekeyStatus = status;
        }
    }
}
