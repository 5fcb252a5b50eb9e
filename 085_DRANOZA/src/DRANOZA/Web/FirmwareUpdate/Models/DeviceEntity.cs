/*
 * Wraps a hearing device for firmware update views, exposing its product and sides, a selection
 * flag, an optional error and a badge list built once in the constructor. Each badge is kept when
 * its product predicate holds. Equality and hashing depend only on the wrapped device, so
 * selection and error state never affect them.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Web.Automation;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRANOZA.Web.FirmwareUpdate.Models
{
    public class DeviceEntity : IDeviceEntity
    {
        public DeviceError Error { get; set; }

        public HearingDevice HearingDevice { get; }

        public Product Product => HearingDevice.Product;

        public EarSide Side => HearingDevice.Side;

        public EarSide FittedSide => HearingDevice.FittedSide;

        public bool IsSelected { get; private set; }

        public List<DeviceBadge> Badges { get; } = new List<DeviceBadge>();

        public DeviceEntity(HearingDevice hearingDevice)
        {
            HearingDevice = hearingDevice;
            // Badge icons use Side and predicates use Product, both read through HearingDevice, so
            // this must follow the assignment.
            GenerateBadges();
        }

        private void GenerateBadges()
        {
            // Keys compare by Icon and Title, so the two nucleus-icon entries stay distinct
            // through their titles. A fully duplicated key would make this initializer throw
            // ArgumentException.
            Dictionary<DeviceBadge, Func<Product, bool>> genericBadges = new Dictionary<DeviceBadge, Func<Product, bool>>
            {
                {new DeviceBadge("gn-cros-outline-icon", "10974"), (product) => { return product.SupportsCrosTransmitter(); }},
                {new DeviceBadge(FormattableString.Invariant($"gn-otc-{Side.WebString()}-outline-icon"), "11278"), (product) => { return product.IsOTCDevice();}},
                {new DeviceBadge(FormattableString.Invariant($"gn-hi-rie-flex-{Side.WebString()}-outline-icon"), "11349"), (product) => { return product.IsFlexDevice(); }},
                {new DeviceBadge("gn-bimodal-nucleus-icon", "11382"), (product) => { return IsCallanoProduct(product);}},
                {new DeviceBadge("gn-bimodal-nucleus-icon", "11380"), (product) => { return IsBimodalProduct(product);}},
                {new DeviceBadge("gn-bimodal-kanso-icon", "11381"), (product) => { return IsBAHAProduct(product);}},
            };

            // Runs only at construction, so later changes to the device's product are not
            // reflected in Badges.
            Badges.AddRange(genericBadges
                .Where(badge => badge.Value(Product))
                .Select(badge => badge.Key));
        }

        private bool IsBAHAProduct(Product product)
        {
            return false;
        }

        private bool IsBimodalProduct(Product product)
        {
            return false;
        }

        private bool IsCallanoProduct(Product product)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is DeviceEntity dEntity && HearingDevice.Equals(dEntity.HearingDevice);
        }

        public static bool operator ==(DeviceEntity left, DeviceEntity right)
        {
            // The static object.Equals returns true for two nulls and false for one null, and
            // otherwise calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(DeviceEntity left, DeviceEntity right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            // Uses only HearingDevice, matching Equals, so equal entities hash alike in sets and
            // dictionaries.
            return HashCode.Combine(HearingDevice);
        }

        public void SetSelected(bool isSelected)
        {
            IsSelected = isSelected;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Unless given, TitleId and MessageId are null and IsFatal is true.
    /// </summary>
    public record DeviceError(ErrorType ErrorType, EarSide Side, string TitleId = null, string MessageId = null, bool IsFatal = true);
}
