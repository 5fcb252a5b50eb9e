using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using Nibelung.CPD.Helpers;
using Nibelung.Domain.DataTypes;
using System;
using System.Linq;

namespace Nibelung.CPD.Device
{
    /// <summary>
    /// Holds per-device advertisement state: the latest decoded contents, the union of event kinds
    /// seen, a count of those kinds and a smoothed RSSI.
    /// </summary>
    internal class AdDataStore
    {
        private readonly RunningAverage _rssiAntenna1;
        private readonly RunningAverage _rssiAntenna2;
        /// <summary>
        /// Each antenna bucket averages over this many samples.
        /// </summary>
        private const int RSSIRunningAveragePeriod = 10;

        /// <summary>
        /// The average rssi
        /// </summary>
        public sbyte Rssi { get; private set; }

        /// <summary>
        /// The number of advertisements received
        /// </summary>
        public int AdvertisementsReceived { get; private set; }

        /// <summary>
        /// The contents of the last received advertisement
        /// </summary>
        public IAdData AdData { get; private set; }

        /// <summary>
        /// The advertisement types received
        /// </summary>
        public AdvertisementTypes Advertisement { get; private set; }

        public AdDataStore(IAdData adData, AdvertisementTypes advertisement, sbyte rssi)
        {
            AdData = adData;
            Advertisement = advertisement;
            _rssiAntenna1 = new RunningAverage(RSSIRunningAveragePeriod);
            _rssiAntenna2 = new RunningAverage(RSSIRunningAveragePeriod);
            // Seeds both running averages with the first reading, so the first Max in
            // CalculateAndUpdateRssiValues is not pulled toward an empty average.
            SetRssi(rssi);
            // The initial count is the number of distinct flags set, for example 2 when a combined
            // event carries two types.
            AdvertisementsReceived = CountAdvertisementTypes(advertisement);
        }

        /// <summary>
        /// Update values in the ble meta data
        /// </summary>
        /// <param name="rssi">The 2.4 GHz radio signal strength in dBm</param>
        /// <param name="ddt">The contents of the advertisement or scan response, decoded</param>
        /// <param name="eventType">Which type of event did we receive, values are combinations of <see cref="AdvertisementTypes"/></param>
        public void UpdateValues(sbyte rssi, DecodedDataTypes ddt, AdvertisementTypes eventType)
        {
            if (ddt == null)
                throw new ArgumentNullException(nameof(ddt));

            // Counting happens even when the event adds no new flag, so this grows with every
            // message rather than with distinct types.
            AdvertisementsReceived += CountAdvertisementTypes(eventType);

            CompleteLocalNameDataType oldCllNDT = null;
            ShortenedLocalNameDataType oldSLNameDT = null;

            // Previous names must be captured before AdData is replaced below, otherwise they
            // would be lost.
            if (AdData != null) //this is not the first message from this BLE
            {
                oldCllNDT = AdData.DataTypes.GetLastOrDefault<CompleteLocalNameDataType>();
                oldSLNameDT = AdData.DataTypes.GetLastOrDefault<ShortenedLocalNameDataType>();
            }

            CalculateAndUpdateRssiValues(rssi);

            // The whole decoded set is replaced; only the names restored below survive from the
            // older message.
            AdData = new AdData(ddt);
            Advertisement |= eventType;

            //if oldCllNDT is not null, then this is not the first message from this BLE
            if (oldCllNDT != null)
            {
                var newCllNDT = AdData.DataTypes.GetLastOrDefault<CompleteLocalNameDataType>();
                //if the local name is null or empty, we should use the name we received in the first event
                if (newCllNDT == null || newCllNDT.LocalName.Trim().Length == 0)
                {
                    // A message with no name or a blank name keeps the earlier complete name.
                    AdData.DataTypes.ReplaceType(oldCllNDT);
                }
            }
            // Same rule for the shortened name, checked on its own so either name can be kept
            // independently.
            if (oldSLNameDT != null)
            {
                var newSLNameDT = AdData.DataTypes.GetLastOrDefault<ShortenedLocalNameDataType>();
                if (newSLNameDT == null || newSLNameDT.LocalName.Trim().Length == 0)
                {
                    AdData.DataTypes.ReplaceType(oldSLNameDT);
                }
            }
        }

        private void CalculateAndUpdateRssiValues(sbyte rssi)
        {
            RunningAverage ra;

            //We try to even out the RSSI values by placing them in two different lists.
            //Then we get the largest of the two averages.

            ra = (rssi % 2 == 0) ? _rssiAntenna2 : _rssiAntenna1;

            // Parity of the value picks the bucket: -60 goes to antenna 2, -61 to antenna 1.
            ra.AddValue(rssi);

            // Taking the larger average reports the stronger bucket; for example averages -70 and
            // -64 give -64.
            Rssi = (sbyte)Math.Max(_rssiAntenna1.Average, _rssiAntenna2.Average);
        }

        /// <summary>
        /// Sets the RSSI value to value and clears the lists.
        /// The value will be divided between the two RunningAverages.
        /// </summary>
        /// <param name="value">The new RSSI value</param>
        internal void SetRssi(sbyte value)
        {
            // Both buckets are reset to the same value so neither holds stale samples after a
            // reset.
            _rssiAntenna1.SetSpecificValue(value);
            _rssiAntenna2.SetSpecificValue(value);
            Rssi = value;
        }

        /// <summary>
        /// Count the number of advertisement types received. 
        /// Since AdvertisementTypes is a flag, the return value can actually be
        /// higher than the number of enum-values of AdvertisementTypes
        /// </summary>
        /// <param name="at">Set of AdvertisementTypes this far received</param>
        internal static int CountAdvertisementTypes(AdvertisementTypes at) => ((AdvertisementTypes[])Enum.GetValues(typeof(AdvertisementTypes)))
                                                                                         .Where(a => at.HasFlag(a))
                                                                                         .Count(a => a != 0);


    }
}
