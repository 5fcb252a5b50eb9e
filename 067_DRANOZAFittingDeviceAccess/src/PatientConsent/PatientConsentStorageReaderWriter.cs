/*
 * Copies patient consent bytes between a storage space object and two GATT entries in a hearing
 * instrument's "GattDatabase" layout item. On read, the GNWR value followed by the GNAudiograms
 * value is joined into one buffer and loaded into the storage space. On write, the storage space's
 * byte array is split back into the two entries, using each entry's current Size as its length.
 * Both directions run on the thread pool.
 */
using CyveZo.Ratatosk.Product;
using System.Diagnostics.CodeAnalysis;
using DRANOZA.Fitting.DeviceStorage.PatientConsentSpace.Interfaces;
using DRANOZA.Fitting.DeviceStorage.PatientConsentSpace;

namespace DRANOZA.Fitting.DeviceAccess.PatientConsent;

[SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "<Pending>")]
[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "<Pending>")]
internal class PatientConsentStorageReaderWriter
{
    /// <summary>
    /// Display name of the layout item looked up in the instrument's storage layout, and below it
    /// the two entry names that make up the consent data.
    /// </summary>
    private const string GATTDBLayoutItemName = "GattDatabase";
    private const string GATTEntryGNWR = "GNWR";
    private const string GATTEntryGNAudiograms = "GNAudiograms";

    internal Task ReadPatientConsentStorageSpace(HearingInstrument hearingInstrument, IPatientConsentStorageSpace storage)
    {
        return Task.Run(() =>
        {
            GattDatabaseLayoutItem db = hearingInstrument.StorageLayout.GetLayoutItemByDisplayName<GattDatabaseLayoutItem>(GATTDBLayoutItemName);
            bool foundGNWREntry = false;
            bool foundGNAudioEntry = false;

            // Nothing is loaded unless both entries exist, can be fetched, and the GNWR value is a
            // byte array. In those cases the storage space keeps whatever it held.
            if (db.ContainsEntry(GATTEntryGNWR) && db.ContainsEntry(GATTEntryGNAudiograms))
            {
                foundGNWREntry = db.TryGetGattEntry(GATTEntryGNWR, out GattEntry? gattWREntry);
                foundGNAudioEntry = db.TryGetGattEntry(GATTEntryGNAudiograms, out GattEntry? gnAudiogramsEntry);

                if (foundGNWREntry && foundGNAudioEntry && gattWREntry is not null && gnAudiogramsEntry is not null)
                {
                    /*
                     * Offset - Size(bytes)
                     *   0               1               2               3
                     *   0 1 2 3 4 5 6 7 0 1 2 3 4 5 6 7 0 1 2 3 4 5 6 7 0 1 2 3 4 5 6 7
                     *  +-+-+-+-+-+-+-+-+++++++++++++++++++++++++++++++++++++++++++++++++
                     *0 | DRANOZA Write (GNWR) data (Entry.Size bytes)                      |
                     *  +++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                     *x | Audiogram (GNIL) data  (Entry.Size bytes)                     |
                     *  +++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                     */
                    int numOfBytes = gattWREntry.Size + gnAudiogramsEntry.Size;
                    // The buffer is sized as the sum of both entry sizes. For example, a GNWR size
                    // of 4 and an audiogram size of 6 give 10 bytes: GNWR fills bytes 0 to 3 and
                    // the audiograms fill 4 to 9.
                    byte[] patientConsentDataBuffer = new byte[numOfBytes];

                    if (gattWREntry.Value is not null && gnAudiogramsEntry.Value is not null)
                    {
                        if (gattWREntry.Value is byte[] gattBuffer)
                        {
                            Buffer.BlockCopy(gattBuffer, 0, patientConsentDataBuffer, 0, (int)gattWREntry.Size);

                            if (gnAudiogramsEntry.Value is byte[] gnBuffer)
                            {
                                // The audiogram bytes start right after the GNWR bytes. If this
                                // value is not a byte array, that tail stays zero-filled but the
                                // buffer is still loaded.
                                Buffer.BlockCopy(gnBuffer, 0, patientConsentDataBuffer, (int)gattWREntry.Size, (int)gnAudiogramsEntry.Size);
                            }

                            storage.LoadPatientConsentData(patientConsentDataBuffer);
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// The storage space's byte array is read once and then split by offset into the two entries.
    /// </summary>
    internal Task WritePatientConsentStorageSpace(HearingInstrument hearingInstrument, IPatientConsentStorageSpace storage)
    {
        return Task.Run(() =>
        {
            if (hearingInstrument is not null)
            {
                int lengthGNWR = 0;
                int lengthGNAudiogramsEntry = 0;

                byte[] patientConsentDataBuffer = storage.GetConsentDataByteArray();

                GattDatabaseLayoutItem gattDatabase = hearingInstrument.StorageLayout.GetLayoutItemByDisplayName<GattDatabaseLayoutItem>(GATTDBLayoutItemName);

                if (gattDatabase.ContainsEntry(GATTEntryGNWR))
                {
                    bool foundGNWRRntry = gattDatabase.TryGetGattEntry(GATTEntryGNWR, out GattEntry? gattWREntry);

                    if (foundGNWRRntry && gattWREntry is not null)
                    {
                        lengthGNWR = gattWREntry.Size;
                        byte[] gnWDataBuffer = new byte[lengthGNWR];
                        // GNWR takes the first Size bytes of the consent buffer, and the source
                        // buffer must be at least that long.
                        Buffer.BlockCopy(patientConsentDataBuffer, 0, gnWDataBuffer, 0, lengthGNWR);
                        gattWREntry.Value = gnWDataBuffer;
                    }
                }

                if (gattDatabase.ContainsEntry(GATTEntryGNAudiograms))
                {
                    bool foundGNAudioEntry = gattDatabase.TryGetGattEntry(GATTEntryGNAudiograms, out GattEntry? gnAudiogramsEntry);

                    if (foundGNAudioEntry && gnAudiogramsEntry is not null)
                    {
                        lengthGNAudiogramsEntry = gnAudiogramsEntry.Size;
                        byte[] gnAudiogramsDataBuffer = new byte[lengthGNAudiogramsEntry];
                        // The audiograms start at offset lengthGNWR. For example, with a GNWR size
                        // of 4 and an audiogram size of 6, bytes 4 to 9 are copied. If the GNWR
                        // entry is missing, lengthGNWR stays 0 and copying starts at byte 0.
                        Buffer.BlockCopy(patientConsentDataBuffer, lengthGNWR, gnAudiogramsDataBuffer, 0, lengthGNAudiogramsEntry);
                        gnAudiogramsEntry.Value = gnAudiogramsDataBuffer;
                    }
                }
            }
        });
    }
}
