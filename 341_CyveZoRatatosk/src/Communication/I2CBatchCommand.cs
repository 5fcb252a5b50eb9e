/*
 * Base for deferred I2C operations. A subclass fills these internal properties with the side, the
 * device, the address and a buffer slice given by Array, Offset and Count. Its Execute later
 * performs the operation against Device. The parameterless constructor leaves them unset for
 * subclasses that need only some of them.
 */
using System;

namespace CyveZo.Ratatosk.Communication
{
    public abstract class I2CBatchCommand
    {
        #region public interface

        public abstract void Execute();

        #endregion

        #region private and internal fields

        internal Side Side { get; set; }
        internal I2CCommunicationDevice Device { get; set; }
        internal byte Address { get; set; }
        internal byte[] Array { get; set; }
        internal int Offset { get; set; }
        internal int Count { get; set; }

        #endregion

        #region Construction

        protected I2CBatchCommand()
        {
        }

        protected I2CBatchCommand(Side side, I2CCommunicationDevice device, byte address, byte[] array, int offset, int count)
        {
            Side = side;
            Device = device;
            Address = address;
            Array = array;
            Offset = offset;
            Count = count;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Shows the device name, or "&lt;null&gt;" when no device is set. The buffer contents are
        /// left out.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Side)}: {Side}, {nameof(Device)}: {Device?.DeviceName ?? "<null>"}, {nameof(Address)}: {Address}, {nameof(Offset)}: {Offset}, {nameof(Count)}: {Count}";
        }

        #endregion
    }
}
