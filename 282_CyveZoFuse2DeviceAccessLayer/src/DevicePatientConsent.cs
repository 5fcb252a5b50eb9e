/*
 * Keeps patient consent data for each ear and moves it between an in-memory cache and the hearing
 * instrument's GATT database layout item. Reading joins the bytes of the "GNWR" entry and then the
 * "GNAudiograms" entry into one buffer and hands it to a new storage object. Writing splits a
 * storage object's byte array back across those two entries in the same order. Initialize creates
 * the cache, so it must run before any other method.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Class containing methods giving access to patient consent logic and data.
    /// </summary>
    internal class DevicePatientConsent : DeviceHandler, IDevicePatientConsent
    {
        /// <summary>
        /// Cache keyed by ear side, filled only by successful reads in LoadDictionary or by
        /// SetConsentData; it is null until Initialize runs.
        /// </summary>
        private Dictionary<EarSide, IPatientConsentDataStorage> _PatientConsentData;

        internal DevicePatientConsent(DeviceManager deviceManager) : base(deviceManager)
        { }

        /// <summary>
        /// Initializes this device handler
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Calling Initialize again replaces the cache, so all previously read or set data is
            // dropped.
            _PatientConsentData = new Dictionary<EarSide, IPatientConsentDataStorage>();
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Reads Patient Consent data.
        /// </summary>
        /// <param name="side">EarSide to read from</param>
        /// <returns>Dictionary of PatientConsentDataStorage containing data from hearing instrument</returns>
        public IDictionary<EarSide, IPatientConsentDataStorage> ReadConsentData(EarSide side)
        {
            LoadDictionary(side);
            // Returns the cache field itself, so callers see every side loaded so far, not only
            // the requested one. A side whose read failed keeps its older value.
            return _PatientConsentData;
        }

        /// <summary>
        /// Only updates the cache and does not touch the device; the parameterless WriteConsentData
        /// sends cached entries to the instruments.
        /// </summary>
        public void SetConsentData(EarSide side, IPatientConsentDataStorage consentDataStorage)
	    {
		    if (_PatientConsentData.ContainsKey(side))
		    {
			    _PatientConsentData[side] = consentDataStorage; 
		    }
		    else 
		    { 
			    _PatientConsentData.Add(side, consentDataStorage);
		    }
	    }

        /// <summary>
	    /// Write consent data ot hearing instrument.
	    /// </summary>
	    /// <param name="side">EarSide to write to.</param>
	    /// <param name="data">Consent data store</param>
        public void WriteConsentData(EarSide side, IPatientConsentDataStorage data)
        {
            if (side.IsMonaural() == false)
                return;                                 // Only a single side can be written
            HearingInstrument hi = DeviceSession.GetHearingInstrument(side);

		    if (hi != null)
		    {
                if (hi.StorageLayout != null && data != null)
			    {
				    // Counts how many leading bytes of the consent array go to the GNWR entry. It
				    // stays 0 when that entry is missing, so the audiogram part then starts at
				    // offset 0.
				    int sizeUsed = 0;
                    if (hi.StorageLayout.LayoutItems.ContainsKey("GattDatabase") == true)
					{
						// Get consent data 
						byte[] newData = data.GetConsentDataByteArray();
						// Get gatt entry bytes.
					 	GattDatabaseLayoutItem gdb = hi.StorageLayout.GetLayoutItemByDisplayName<GattDatabaseLayoutItem>("GattDatabase");
						GattEntry consents;
						if (gdb.ContainsEntry("GNWR") && gdb.TryGetGattEntry("GNWR", out consents))
					    {
							sizeUsed = consents.Size;
							// The entry always receives exactly its own Size in bytes. For
							// example, with GNWR size 256, a 300-byte array copies 256 bytes,
							// while a 100-byte array copies 100 bytes and leaves the other 156 as
							// zero.
							var copyCount = newData.Length < sizeUsed ? newData.Length :sizeUsed;
							var imports = new byte[sizeUsed];
							Buffer.BlockCopy(newData, 0, imports, 0,  copyCount);
							consents.Value = imports;
						}


						GattEntry audiogram;
                        // The audiogram is written only when bytes remain after the consent part.
                        // For example, with 300 bytes, a consent size of 256 and an audiogram size
                        // of 64, the length is min(44, 64) = 44, and the last 20 bytes stay zero.
                        if (gdb.ContainsEntry("GNAudiograms") && newData.Length > sizeUsed && gdb.TryGetGattEntry("GNAudiograms", out audiogram))
						{
							// grab audiogram from newData if present
							var audiogramBytes = new byte[audiogram.Size];
							var length = Math.Min(newData.Length - sizeUsed, (int)audiogram.Size);
							Buffer.BlockCopy(newData, sizeUsed, audiogramBytes, 0, length);
							audiogram.Value = audiogramBytes;
						}
					}
					else
					{
						CyveZoLogger.Instance.Log($"StorageLayout does not contain an entry for GattDatabase. Patient consent information cannot be saved to HI for side {side}.", XPlatform.Logging.Interfaces.Category.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the cached right side before the left, and each call still passes the single-side
        /// check. Sides missing from the cache are skipped.
        /// </summary>
        public void WriteConsentData()
        {
            if (_PatientConsentData.ContainsKey(EarSide.Right) == true)
            {
                WriteConsentData(EarSide.Right, _PatientConsentData[EarSide.Right]);
            }
            if (_PatientConsentData.ContainsKey(EarSide.Left) == true)
            {
                WriteConsentData(EarSide.Left, _PatientConsentData[EarSide.Left]);
            }
        }

        /// <summary>
        /// Returns PatientConsentDataStorage data for specified ear.
        /// </summary>
        /// <param name="side">EarSide to read patientconsent data for.</param>
        /// <returns>PatientConsentDataStorage for specified ear.</returns>
        public IPatientConsentDataStorage GetPatientConsentDataStorage(EarSide side)
        {
            // Try get patientconsent data. Dictionary items only hold data if device has been connect and s read
            IPatientConsentDataStorage result = null;
            // The flag is true when the side is already cached, so the device is read only when
            // the cache has no entry.
            bool noData = _PatientConsentData.TryGetValue(side, out result);
            if (noData == false)
            {// Try to load data. Either this has not been done or device was disconnected and connected again.
                // Reloads from the device and then looks again; the result stays null if the read
                // stored nothing for this side.
                ReadConsentData(side); // Load or update 
                _PatientConsentData.TryGetValue(side, out result);
            }
            return result;
        }

        private void LoadDictionary(EarSide side)
        {
            // After loading each ear separately, the method still goes on to process the binaural
            // side value itself below.
            if (side.IsBinaural() == true)
            {
                LoadDictionary(EarSide.Right);
                LoadDictionary(EarSide.Left);
            }
            // Any exception during the read is swallowed, which leaves the cached entry for this
            // side unchanged.
            try
            {
                HearingInstrument hi = DeviceSession.GetHearingInstrument(side);
                if (hi != null)
                {
                    if (hi.StorageLayout != null)
                    {
                        if (hi.StorageLayout.LayoutItems.ContainsKey("GattDatabase") == true)
                        {
                            GattDatabaseLayoutItem gdb = hi.StorageLayout.GetLayoutItemByDisplayName<GattDatabaseLayoutItem>("GattDatabase");
                            PatientConsentDataStorage storage = new PatientConsentDataStorage();
                            GattEntry consents = null;
                            if (gdb.ContainsEntry("GNWR"))
                            {
                                gdb.TryGetGattEntry("GNWR", out consents);
                            }
                            GattEntry audiogram = null;
                            if (gdb.ContainsEntry("GNAudiograms"))
                            {
                                gdb.TryGetGattEntry("GNAudiograms", out audiogram);
                            }
                            // Get patient consent data from HI if present
                            if (consents != null && audiogram != null)
							{
								// Both entries must be present, or the cache is not updated. For
								// example, a consent size of 256 and an audiogram size of 64 give
								// a 320-byte buffer, with consent in bytes 0–255 and audiogram in
								// bytes 256–319, the layout the write path splits.
								var dataLength = (int)consents.Size + (int)audiogram.Size;
                                var data = new byte[dataLength];
                                // The cast gives null if Value is not a byte array; BlockCopy then
                                // throws, and the catch below ignores the error.
                                byte[] valueConsent = consents.Value as byte[];
                                Buffer.BlockCopy(valueConsent, 0, data, 0, (int)consents.Size);
                                byte[] valueAudiogram = audiogram.Value as byte[];
                                Buffer.BlockCopy(valueAudiogram, 0, data, (int)consents.Size, (int)audiogram.Size);

                                storage.LoadPatientConsentData(data);

                                if (_PatientConsentData.ContainsKey(side) == true)
                                {
                                    _PatientConsentData[side] = storage;
                                }
                                else
                                {
                                    _PatientConsentData.Add(side, storage);
                                }
                            }
                        }
                        else
                        {
                            CyveZoLogger.Instance.Log($"StorageLayout does not contain an entry for GattDatabase. Patient consent information cannot be read for side {side}.", XPlatform.Logging.Interfaces.Category.Error);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore exceptions.
            }
        }
    }
}
