/*
 * Writes the pending reconfiguration values into the mini identification item of the given side's
 * instrument. If a price point is set without an explicit BLE identifier, one is derived from the
 * instrument's current identifier.
 */
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class LegacyReconfigurationWorkFlowItem : ReconfigurationWorkFlowItem
    {
        public LegacyReconfigurationWorkFlowItem(FittingSession session) : base(session)
        {
            Protocols = Protocols.Legacy;
            ExecutionType = WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
        }

        protected override void ReconfigureSide(Side side)
        {
            // Any Side value other than Left or Right is ignored.
            switch (side)
            {
                case Side.Right:
                    UpdateCertificateAndLayoutItem(FittingSession.RightInstrument);
                    break;
                case Side.Left:
                    UpdateCertificateAndLayoutItem(FittingSession.LeftInstrument);
                    break;
            }
        }

        private void UpdateCertificateAndLayoutItem(HearingInstrument hi)
        {
            // An instrument without a mini identification item is left unchanged.
            MiniIdentificationItem miniIdentification = hi.StorageLayout.MiniIdentificationItem;
            if (miniIdentification == null)
            {
                return;
            }

            if (ReconfigurationValues.PricePointInfo.HasValue)
            {
                if (!ReconfigurationValues.BleIdentifier.HasValue)
                {
                    // The current identifier is kept except for its price point, which is replaced
                    // with the requested one.
                    BleIdentifier bleIdentifier = new BleIdentifier(miniIdentification.BleIdentifier) { PricePoint = ReconfigurationValues.PricePointInfo.Value };
                    // The derived value is stored in ReconfigurationValues, so a later call for
                    // the other side sees BleIdentifier set and writes this same value instead of
                    // deriving its own.
                    ReconfigurationValues.BleIdentifier = bleIdentifier.ToBleIdentifier();
                }
            }

            if (ReconfigurationValues.BleIdentifier.HasValue)
            {
                miniIdentification.BleIdentifier = ReconfigurationValues.BleIdentifier.Value;
            }

            // The device configuration is written on its own, independent of the BLE identifier.
            if (ReconfigurationValues.DeviceConfiguration.HasValue)
            {
                miniIdentification.DeviceConfiguration = ReconfigurationValues.DeviceConfiguration.Value;
            }
        }
    }
}
