namespace CyveZo.Ratatosk.Communication
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Batches multiple I2C commands to be executed in the communication device's native code.
    /// </summary>
    public sealed class I2CCommunicationDeviceBatch : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the fitting side.
        /// </summary>
        public Side Side { get; }

        /// <summary>
        /// Gets the I2C commands in this batch.
        /// </summary>
        internal IEnumerable<I2CBatchCommand> Commands => commands;

        /// <summary>
        /// Gets the number of commands in this batch.
        /// </summary>
        public int NumberOfCommands => commands.Count;

        /// <summary>
        /// Commands run in the order they are added, because a set-speed command must apply to the
        /// transfers queued after it.
        /// </summary>
        private readonly Queue<I2CBatchCommand> commands = new Queue<I2CBatchCommand>();

        private I2CCommunicationDevice device;

        public I2CCommunicationDeviceBatch(I2CCommunicationDevice device, Side side)
        {
            this.device = device ?? throw new ArgumentNullException(nameof(device));

            Side = side;
        }

        /// <summary>
        /// Batches made this way have no device, so Execute throws and only DefaultExecution can
        /// run them; the side is taken from the first command, so at least one command is required.
        /// </summary>
        internal I2CCommunicationDeviceBatch(params I2CBatchCommand[] commands)
        {
            Side = commands[0].Side;
            this.commands = new Queue<I2CBatchCommand>(commands);
        }

        /// <summary>
        /// Execute this I2C batch.
        /// </summary>
        public void Execute()
        {
            // Set after Dispose and for batches made from ready-made commands.
            if (device == null)
            {
                throw new InvalidOperationException();
            }

            try
            {
                device.Execute(this);
            }
            finally
            {
                // The queue is emptied whether the batch succeeds or fails, so a batch object can
                // be filled and executed again without resending old commands.
                commands.Clear();
            }
        }

        internal void DefaultExecution()
        {
            while (commands.Count > 0)
            {
                var nextCommand = commands.Dequeue();
                try
                {
                    nextCommand.Execute();
                }
                catch (Exception exception)
                {
                    // After the first failure the remaining commands are dropped, because later
                    // steps may depend on the earlier ones having run.
                    commands.Clear();
                    throw new CommunicationException(exception, "I2C command {0} failed.", nextCommand);
                }
            }
        }

        /// <summary>
        /// Adds an I2C send command with default speed to this batch.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        public void Send(byte address, params byte[] array)
        {
            // Unlike the device's Send, a null array throws NullReferenceException here, and the
            // range is checked only when the command is created or run.
            Send(address, array, 0, array.Length);
        }

        /// <summary>
        /// Adds an I2C send command with default speed to this batch.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        public void Send(byte address, byte[] array, int offset, int count)
        {
            // Calling this after Dispose throws NullReferenceException, because device has been
            // set to null.
            commands.Enqueue(device.CreateSendCommand(Side, address, array, offset, count));
        }

        /// <summary>
        /// Adds an I2C receive command with default speed to this batch.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        public void Receive(byte address, byte[] array)
        {
            Receive(address, array, 0, array.Length);
        }

        /// <summary>
        /// Adds an I2C receive command with default speed to this batch.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        public void Receive(byte address, byte[] array, int offset, int count)
        {
            commands.Enqueue(device.CreateReceiveCommand(Side, address, array, offset, count));
        }

        /// <summary>
        /// Adds an I2C receive command with retry and default speed to this batch.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="timeout">Timeout.</param>
        public void ReceiveWithRetry(byte address, byte[] array, int timeout)
        {
            ReceiveWithRetry(address, array, 0, array.Length, timeout);
        }

        /// <summary>
        /// Adds an I2C receive command with retry and default speed to this batch.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="array">The array.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="timeout">Timeout.</param>
        public void ReceiveWithRetry(byte address, byte[] array, int offset, int count, int timeout)
        {
            commands.Enqueue(device.CreateReceiveCommandWithRetry(Side, address, array, offset, count, timeout));
        }

        ///<summary>
        /// Adds an set speed command to this batch.
        /// </summary>
        /// <param name="speed">Speed.</param>
        public void SetSpeed(I2CSpeed speed)
        {
            commands.Enqueue(device.CreateSetSpeedCommand(Side, speed));
        }

        /// <summary>
        /// Disposes this I2C batch and free underlying resources.
        /// </summary>
        public void Dispose()
        {
            if (device != null)
            {
                commands.Clear();
                // Clearing device makes later Execute calls throw InvalidOperationException and
                // lets Dispose be called more than once.
                device = null;
            }
        }
    }
}
