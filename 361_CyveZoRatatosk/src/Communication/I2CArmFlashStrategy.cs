/*
 * Reads and writes 32-bit words of the ARM flash over I2C by delegating to a Coyote4 NVRAM
 * strategy after booting the part with a Coyote4 boot strategy. Each call first validates its
 * arguments. It then switches the indicator on, boots into the ARM bootloader, clears the ISI and
 * checks HasReadIsi, and transfers the words as bytes at the address shifted by 0x80000. A finally
 * block switches the indicator off. Any failure after validation is rethrown wrapped in a
 * PlatformException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.C7Strategies;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The <see cref="I2CArmFlashStrategy"/> contains methods for reading from and writing to 
    /// the internal flash chip using the I2C bus.
    /// </summary>
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(Coyote4ArmPlatform), protocols: Protocols.I2CIfx, SpaceName = "ArmFlash")]
    public class I2CArmFlashStrategy : MemorySpace32Strategy
    {
        private const int ArmAppBoundary = 0x00008000;

        /// <summary>
        /// Performs the actual flash transfers and also the indicator write. Both helpers are built
        /// from the same device.
        /// </summary>
        private readonly I2CCoyote4NvramStrategy4103 armStrategy;
        private readonly I2CCoyote4BootStrategy bootStrategy;

        public I2CArmFlashStrategy(CommunicationDevice device)
        {
            armStrategy = new I2CCoyote4NvramStrategy4103(device);
            bootStrategy = new I2CCoyote4BootStrategy(device);
        }

        public override void Read(Side side, int address, int[] array, int offset, int count)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be non-negative");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), "Count must be positive.");
            }

            // address counts bytes and each word takes 4, so the transfer must end at or below
            // 0x40000. Address 0x3FFF0 with count 4 ends exactly at 0x40000 and passes; count 5 is
            // rejected.
            if (array.Length < count + offset || (address + (count * 4)) > 0x40000)
            {
                throw new ArgumentOutOfRangeException("offset and/or count was out of range");
            }

            try
            {
                SetIndicator(side, true);

                bootStrategy.Boot(side, BootType.ArmBootloader);
                
                // ClearIsi runs before HasReadIsi, and a false result aborts the access before any
                // flash transfer.
                armStrategy.ClearIsi();

                if (!armStrategy.HasReadIsi(side))
                {
                    // This exception is caught below and wrapped again, under the reading-failed
                    // message.
                    throw new PlatformException(side, "Platform is not set up to write Arm flash.");
                }

                // The existing contents only size the buffer at count*4 bytes, and the read then
                // overwrites them. A count of 0 gives an empty buffer.
                byte[] byteArray = array.Skip(offset).Take(count).SelectMany((int value) => BitConverter.GetBytes(value)).ToArray();
                // The flash side is offset by 0x80000, so word address 0 is read from 0x80000.
                armStrategy.Read(side, address + 0x80000, byteArray, 0, byteArray.Length);
                var intArray = byteArray.GetInt32Array();
                // Only the count words starting at offset are replaced; other elements of array
                // keep their values.
                intArray.CopyTo(array, offset);
            }
            catch (Exception e)
            {
                throw new PlatformException(side, "Reading from Arm flash failed.", e);
            }
            finally
            {
                SetIndicator(side, false);
            }
        }


        public override void Write(Side side, int address, int[] array, int offset, int count)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Offset must be non-negative");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), "Count must be positive.");
            }

            if (array.Length < count + offset || (address + (count * 4)) > 0x40000)
            {
                throw new ArgumentOutOfRangeException("offset and/or count was out of range");
            }

            try
            {
                SetIndicator(side, true);

                bootStrategy.Boot(side, BootType.ArmBootloader);

                armStrategy.ClearIsi();
                
                if (!armStrategy.HasReadIsi(side))
                {
                    throw new PlatformException("Platform is not set up to write Arm flash.");
                }

                // Words are serialized with BitConverter, so the byte order follows the host's
                // endianness.
                byte[] byteArray = array.Skip(offset).Take(count).SelectMany(BitConverter.GetBytes).ToArray();
                // Only the count words from offset are written, at the address shifted by 0x80000.
                armStrategy.WriteUsingIsiTable(side, address + 0x80000, byteArray, 1024);
            }
            catch (Exception e)
            {
                throw new PlatformException("Writing to Arm flash failed.", e);
            }
            finally
            {
                SetIndicator(side, false);
            }
        }
 
        /// <summary>
        /// Toggles the indicator pin.
        /// </summary>
        /// <param name="side">The side that the changes should happen to.</param>
        /// <param name="value">True to toggle the pin on or false to toggle it off.</param>
        private void SetIndicator(Side side, bool value)
        {
            var intValue = (short)(value ? 1 : 0);
            // The flag is sent as a two-byte value to 0x2D004 through the same NVRAM strategy, on
            // the same side as the transfer.
            armStrategy.Write(side, 0x2D004, BitConverter.GetBytes(intValue), 0, sizeof(short));
        }

    }
}
