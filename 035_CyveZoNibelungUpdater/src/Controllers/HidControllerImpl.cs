/*
 * Drives a PIC bootloader over HID. Create opens the first HID controller found, or throws
 * UpdaterException if there is none, and wraps its device in a PicBootloader. The other methods
 * pass through to that bootloader and add per-record progress reports for flash writes and reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Device.HID;
using CyveZo.Nibelung.NoahLink;

namespace CyveZo.Nibelung.Updater.Controllers
{
    [ExcludeFromCodeCoverage]
    internal class HidControllerImpl : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IPicBootloader _picBootloader;
        private readonly IProgress _progress;

        private HidControllerImpl(IHidDevice hidDevice, IProgress progress)
        {
            _progress = progress;
            _picBootloader = new PicBootloader(hidDevice);
        }

        public static HidControllerImpl Create(IProgress progress)
        {
            HidController device = HidController.TryOpenFirstHidController();
            if (device == null)
            {
                throw new UpdaterException("No NoahLINK Wireless found");
            }
            return new HidControllerImpl(device.Device, progress);
        }

        public PicQueryResponse QueryDevice()
        {
            return _picBootloader.QueryDevice();
        }

        public bool EraseDevice()
        {
            return _picBootloader.EraseDevice();
        }

        /// <summary>
        /// Resets the HID controller
        /// </summary>
        public void ResetBootloader()
        {
            _picBootloader.ResetBootLoader();
        }

        /// <summary>
        /// Each record is written in full at its own address. counter is copied on each pass so the
        /// chunk callback reports that record's 1-based number. progressCallback runs once per
        /// record, after WriteFlash returns. The method returns true whenever it completes;
        /// failures surface only as exceptions from WriteFlash.
        /// </summary>
        public bool WriteProgramData(IEnumerable<UpdateData> updateData, Action progressCallback)
        {
            int counter1 = 1;

            foreach (var update in updateData)
            {
                IReadOnlyCollection<byte> data = update.Data;
                int len = data.Count;
                int address = update.Address;
                int counter = counter1;
                _picBootloader.WriteFlash(address, data.ToArray(), len, (chunkAddress, size, counter2) =>
                {
                    Logger.Debug("WriteProgramData(address: {0}, chunkSize: {1})", chunkAddress, size);
                    _progress.UpdateReportProgress("Writing record {0}, chunk {1}", counter, counter2);
                });
                progressCallback();

                counter1 += 1;
            }
            return true;
        }

        public IEnumerable<UpdateData> ReadProgramData(IEnumerable<UpdateData> updateData)
        {
            int recordNr = 1;
            // Select is lazy, and recordNr is captured and incremented per element. Enumerating
            // the result twice therefore reads the flash again and carries on the numbering: three
            // records come out as 1, 2, 3 and then 4, 5, 6.
            return updateData.Select(r => new UpdateData(ReadProgramData(recordNr++, r.Address, r.Data.Count), r.Address));
        }

        public byte[] DirectRead(int address, byte size)
        {
            // Reads with no progress callback.
            return _picBootloader.ReadFlash(address, size, null);
        }

        private byte[] ReadProgramData(int recordNr, int address, int length)
        {
            ReadWriteFlashProgressCallback callback =
                (i, size, counter) =>
                    _progress.UpdateReportProgress("Reading record {0}, chunk {1}", recordNr, counter);

            return _picBootloader.ReadFlash(address, length, callback);
        }

        /// <summary>
        /// Nothing is released here; the HID device stays open.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
