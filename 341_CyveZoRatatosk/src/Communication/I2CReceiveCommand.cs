/*
 * Deferred receive. Execute passes the stored side, address and buffer slice to Device.Receive,
 * which fills Array from Offset for Count bytes. Device must be set before Execute.
 */
namespace CyveZo.Ratatosk.Communication
{
    public class I2CReceiveCommand : I2CBatchCommand
    {
        #region Construction

        public I2CReceiveCommand(Side side, I2CCommunicationDevice device, byte address, byte[] array, int offset, int count)
            : base(side, device, address, array, offset, count)
        { }

        #endregion

        #region I2CBatchCommand Overrides

        public override void Execute()
        {
            Device.Receive(Side, Address, Array, Offset, Count);
        }

        #endregion
    }
}
