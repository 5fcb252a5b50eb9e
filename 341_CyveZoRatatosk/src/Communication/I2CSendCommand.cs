/*
 * Deferred send. Execute passes the stored side, address and buffer slice (Array, Offset, Count)
 * to Device.Send. Device must be set before Execute runs.
 */
namespace CyveZo.Ratatosk.Communication
{
    public class I2CSendCommand : I2CBatchCommand
    {
        #region Construction

        public I2CSendCommand(Side side, I2CCommunicationDevice device, byte address, byte[] array, int offset, int count)
            : base(side, device, address, array, offset, count)
        { }

        #endregion

        #region I2CBatchCommand Overrides

        public override void Execute()
        {
            Device.Send(Side, Address, Array, Offset, Count);
        }

        #endregion
    }
}
