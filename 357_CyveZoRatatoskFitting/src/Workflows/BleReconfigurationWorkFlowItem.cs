/*
 * Rewrites the BLE identifier of each present instrument's mini identification item, optionally
 * with a device configuration byte, and sends the same bytes to the instrument over GATT.
 * InnerExecute runs the left and right sides on separate tasks and waits for both. A side is
 * processed only when Side selects it and its instrument exists. Each side builds its own
 * identifier from ReconfigurationValues, so the two tasks share only the values they read.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.Ratatosk.Product;
using System.Threading.Tasks;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// The BLE ReconfigurationWorkFlowItem allows for reloading of all data for the current programs in hearing-instrument<br/>
    /// and writing of price-point-info directly into IdBlock over BLE.
    /// </summary>
    internal class BleReconfigurationWorkFlowItem : ReconfigurationWorkFlowItem
    {

        public BleReconfigurationWorkFlowItem(FittingSession session) : base(session)
        {
            Protocols = Protocols.Ble;
            ExecutionType = WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            // If either side throws, Task.WaitAll raises an AggregateException, but only after
            // both tasks have finished.
            Task.WaitAll(new[]
            {
                Task.Run(() =>
                {
                    if (((Side == Side.Both) || (Side == Side.Left)))
                        if (FittingSession.LeftInstrument != null)
                        {
                            ReconfigureSide(Side.Left);
                        }
                }),
                Task.Run(() =>
                {
                    if (((Side == Side.Both) || (Side == Side.Right)))
                        if (FittingSession.RightInstrument != null)
                        {
                            ReconfigureSide(Side.Right);
                        }
                })
            });
        }

        protected override void ReconfigureSide(Side side)
        {
            switch (side)
            {
                case Side.Right:
                    UpdateLayoutItemAndRam(FittingSession.RightInstrument, side);
                    RaiseProgressEvent("Right side has been reconfigured.");
                    break;
                case Side.Left:
                    UpdateLayoutItemAndRam(FittingSession.LeftInstrument, side);
                    RaiseProgressEvent("Left side has been reconfigured.");
                    break;
            }
        }

        private void UpdateLayoutItemAndRam(HearingInstrument hi, Side side)
        {
            var channel = Channel.CreateChannel(FittingSession.CommunicationDevice, side);
            // If the layout has no MiniIdentificationItem under this key, the side is skipped
            // without writing anything.
            var item = hi.StorageLayout.LayoutItems["MiniIdentification"] as MiniIdentificationItem;
            if (item == null)
                return;
            var bleIdentifier = item.BleIdentifier;

            var bleIdDecoder = new BleIdentifier(bleIdentifier);

            // Write entire structure of 4 bytes
            var overrideIdentifier = ReconfigurationValues.BleIdentifier;
            // An explicit identifier takes precedence. The price point is merged only when no
            // identifier override is given.
            if (ReconfigurationValues.PricePointInfo != null && overrideIdentifier == null)
            {
                // A price point given without an explicit identifier is merged into the
                // instrument's current identifier. The result is kept for this side only,
                // so each side uses its own identifier.
                bleIdDecoder.PricePoint = ReconfigurationValues.PricePointInfo.Value;
                overrideIdentifier = bleIdDecoder.ToBleIdentifier();
            }

            // By default the payload is the current identifier as 4 bytes in the platform's byte
            // order, as produced by BitConverter.
            var bleIdentifierBytes = BitConverter.GetBytes(bleIdentifier).ToList();

            if (overrideIdentifier != null)
            {
                // The in-memory item is updated before the GATT write. If WriteGattLargeBuffer
                // throws, the layout already holds the new value.
                item.BleIdentifier = overrideIdentifier.Value;
                bleIdentifierBytes = BitConverter.GetBytes(overrideIdentifier.Value).ToList();
            }

            if (ReconfigurationValues.DeviceConfiguration != null)
            {
                item.DeviceConfiguration = ReconfigurationValues.DeviceConfiguration.Value;
                // The configuration goes out as a fifth byte, one higher than the stored value.
                // For example, a configuration of 2 is stored as 2 and sent as byte 3.
                bleIdentifierBytes.Add((byte) (ReconfigurationValues.DeviceConfiguration + 1));
            }
            // BLEIdentifier is offset 2, 4 byte uint
            channel.WriteGattLargeBuffer(2, bleIdentifierBytes.ToArray(), true);
        }

    }
}
