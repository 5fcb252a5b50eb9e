/*
 * Writes a list of byte packets to a BLE characteristic through a command manager as a two-phase
 * batch. Packets are grouped into chunks whose summed length stays within a maximum batch size,
 * and each chunk goes out as a prepare-write command. One execute-write command follows. The
 * maximum comes from the remote channel when it exposes capabilities, and is 4096 otherwise. A
 * per-device semaphore makes batches to the same device run one at a time, while the pending chunk
 * for each device sits in a shared dictionary keyed by device id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK.BleExtensionsProvider.Central
{
    public class CentralBleExtensionsProvider : IBleExtensionsProvider
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Limit on the summed packet lengths in one prepare-write command, fixed at construction
        /// and at least 1.
        /// </summary>
        private readonly int _maxBatchSize;
        private const int DefaultMaxBatchSize = 4096;

        private readonly ICommandManager _commandManager;

        /// <summary>
        /// Pending chunk per device id, touched only while that device's lock is held, and removed
        /// after each send or on failure so the next call starts empty.
        /// </summary>
        private ConcurrentDictionary<Guid, List<byte[]>> _packageDictionary = new ConcurrentDictionary<Guid, List<byte[]>>();

        /// <summary>
        /// One count-1 semaphore per device id, created on first use and kept afterwards, so
        /// different devices can write in parallel.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, SemaphoreSlim> _deviceLocks = new ConcurrentDictionary<Guid, SemaphoreSlim>();

        public CentralBleExtensionsProvider(ICommandManager commandManager, IRemoteChannel channel, ILoggerFactory loggerFactory)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _logger = (loggerFactory ?? new NullLoggerFactory()).CreateLogger(nameof(CentralBleExtensionsProvider));
            // Must run after the logger is assigned, because SetMaxBatchSize logs.
            _maxBatchSize = SetMaxBatchSize(channel);
            _logger.Debug($"{nameof(CentralBleExtensionsProvider)} created");
        }

        public async Task WriteCharacteristicBatch(IBleCharacteristic characteristic, IEnumerable<byte[]> values, bool writeWithoutResponse, TimeSpan timeOut)
        {
            _logger.Debug($"Starting to write batch to characteristic: {characteristic}");
            if (!characteristic.CanWrite)
            {
                throw new InvalidOperationException("Cannot write to characteristic");
            }

            // Materialized once so the input is enumerated a single time and can be indexed and
            // counted.
            var valuesList = values.ToList();
            var device = characteristic.Service.Device;

            foreach (var bc in valuesList)
            {
                // Every packet is checked against the MTU before the lock is taken, so an
                // oversized packet aborts the call before any command is sent.
                if (bc.Length > device.MtuSize)
                {
                    throw new ArgumentOutOfRangeException($"Package of length {bc.Length} in batch is exceeds mtu size: {device.MtuSize}");
                }
            }

            var deviceLock = _deviceLocks.GetOrAdd(device.DeviceId, _ => new SemaphoreSlim(1, 1));
            await deviceLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var packageIndex = -1;
                var totalPackageLength = 0;

                try
                {
                    for (int i = 0; i < valuesList.Count; i++)
                    {
                        byte[] element = valuesList[i];
                        totalPackageLength += element.Length;
                        packageIndex = i; //Current index in the package list

                        // Example with a limit of 10 and packets of 4, 4 and 4: the running total
                        // reaches 8 after two packets, and the third pushes it to 12. The first
                        // two are then sent as one chunk, and the third starts a new one.
                        if (totalPackageLength > _maxBatchSize) //If total package length exceeds batch size, send packages
                        {
                            // The chunk sent holds only earlier packets, because the current
                            // packet is added to the dictionary after this branch.
                            await PrepareWriteBatchAndSend(characteristic, _packageDictionary[device.DeviceId], timeOut).ConfigureAwait(false);
                            _packageDictionary.TryRemove(device.DeviceId, out _);

                            // The reset keeps the current packet's length, since that packet starts
                            // the new batch.
                            totalPackageLength = element.Length;
                        }
                        //Add new package to list
                        _packageDictionary.AddOrUpdate(device.DeviceId, _ => new List<byte[]> { element },
                            (_, oldList) => oldList.Concat(new List<byte[]> { element }).ToList());
                    }

                    // Sends whatever is left after the loop. With empty input no prepare command
                    // is sent, but the execute command below still goes out.
                    if (_packageDictionary.TryGetValue(device.DeviceId, out var value) && value.Any())
                    {
                        await PrepareWriteBatchAndSend(characteristic, value, timeOut).ConfigureAwait(false);
                        _packageDictionary.TryRemove(device.DeviceId, out _);
                    }
                }
                catch (Exception e)
                {
                    // packageIndex is the last packet reached, so it shows roughly where in the
                    // batch the failure happened.
                    var message = $"Error handling WriteCharacteristicBatch for deviceUuid {device.DeviceId}, package index {packageIndex} "
                                    + $"of {valuesList.Count()}: {e.Message}.";
                    _logger.Error(e, message);
                    _packageDictionary.TryRemove(device.DeviceId, out _);
                    // The original exception is kept as the inner exception.
                    throw new BleCommandException(message, e);
                }

                // Sent once after all prepare commands and outside the inner try, so its failures
                // propagate as thrown, without this wrapping or logging.
                await ExecuteWriteBatchAndSend(writeWithoutResponse, characteristic, timeOut).ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so a failed batch cannot block later writes to the same
                // device.
                deviceLock.Release();
            }
        }

        private int SetMaxBatchSize(IRemoteChannel channel)
        {
            int result;
            // A channel without IRemoteChannelCapabilities gets the default with a warning.
            if (!(channel is IRemoteChannelCapabilities maxBatchSizeProvider))
            {
                result = DefaultMaxBatchSize;

                _logger.Warn($"Max batch size not set on remote channel. Set to default: {DefaultMaxBatchSize}");
            }
            else
            {
                result = ValidateMaxBatchSize(maxBatchSizeProvider.MaxBatchSize);
            }

            _logger.Debug($"Max batch size set to: {result}");
            return result;
        }

        private int ValidateMaxBatchSize(int maxBatchSize)
        {
            // Zero or negative values make the constructor throw.
            if (maxBatchSize < 1)
            {
                _logger.Error($"Max batch size is {maxBatchSize} but should be larger than 0.");
                throw new ArgumentOutOfRangeException($"Max batch size is {maxBatchSize} but should be larger than 0.");
            }
            return maxBatchSize;
        }

        private Task ExecuteWriteBatchAndSend(bool writeWithoutResponse, IBleCharacteristic characteristic, TimeSpan timeOut)
        {
            // Commits the chunks prepared earlier for this device, service and characteristic. Its
            // only parameter is the write-without-response flag.
            var command = new ExecuteWriteCharacteristicBatchCommand
            {
                DeviceId = characteristic.Service.Device.DeviceId,
                ServiceId = characteristic.Service.Uuid,
                CharacteristicId = characteristic.Uuid,
                Parameters = new ExecuteWriteCharacteristicBatchCommand.BatchParms()
                {
                    WriteWithOutResponse = writeWithoutResponse
                }
            };
            // The typed response is not inspected here; completion of the task is all the caller
            // awaits.
            return _commandManager.SendAsync<ExecuteWriteCharacteristicBatchResponse>(command, timeOut);
        }

        private Task PrepareWriteBatchAndSend(IBleCharacteristic characteristic, List<byte[]> packagesList, TimeSpan timeOut)
        {
            // Addresses the same device, service and characteristic as the execute command,
            // carrying one chunk of packets.
            var command = new PrepareWriteCharacteristicBatchCommand
            {
                DeviceId = characteristic.Service.Device.DeviceId,
                ServiceId = characteristic.Service.Uuid,
                CharacteristicId = characteristic.Uuid,
                Parameters = new PrepareWriteCharacteristicBatchCommand.BatchParms()
                {
                    Value = packagesList.ToList() // ToList() copies list instead of referencing it
                }
            };
            return _commandManager.SendAsync<PrepareWriteCharacteristicBatchResponse>(command, timeOut);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
