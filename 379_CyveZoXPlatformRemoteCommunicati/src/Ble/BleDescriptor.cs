namespace CyveZo.XPlatform.RemoteCommunication.Central.Ble
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Runtime.CompilerServices;
    using global::System.Threading.Tasks;

    using CyveZo.XPlatform.Ble.Contracts;
    using CyveZo.XPlatform.Ble.Contracts.Exceptions;
    using CyveZo.XPlatform.Logging;
    using CyveZo.XPlatform.RemoteCommunication.Domain;
    using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
    using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
    using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor;

    /// <summary>
    ///     Class that represents a BLE descriptor on a separate process.
    /// </summary>
    internal class BleDescriptor : IBleDescriptor, IEquatable<BleDescriptor>
    {
        private readonly ICommandManager _commandManager;

        private readonly ILogger _logger;

        private readonly ApiLogger _apiLogger;

        /// <summary>
        ///     Initialize instance.
        /// </summary>
        /// <param name="uuid">ID of descriptor.</param>
        /// <param name="characteristic"> The characteristic. </param>
        /// <param name="commandManager">The command manager.</param>
        /// <param name="loggerFactory"> The logger factory. </param>
        public BleDescriptor(Uuid uuid, IBleCharacteristic characteristic, ICommandManager commandManager, ILoggerFactory loggerFactory)
        {
            // A logger factory is optional. Null falls back to NullLoggerFactory so _logger and
            // _apiLogger are always set.
            if (loggerFactory == null)
            {
                loggerFactory = new NullLoggerFactory();
            }

            this.Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            this._commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));

            this.Uuid = uuid;
            this._logger = loggerFactory.CreateLogger(nameof(BleDescriptor));
            this._apiLogger = new ApiLogger(this._logger);

            this._logger.Debug($"{nameof(BleDescriptor)} with Id {this.Uuid} created (Service: {this.Characteristic.Uuid})");
        }

        /// <summary>
        ///     Gets the ID of the descriptor.
        /// </summary>
        public Uuid Uuid { get; }

        /// <summary>
        ///     Gets characteristic containing this descriptor.
        /// </summary>
        public IBleCharacteristic Characteristic { get; }

        /// <summary>
        ///     Gets value of descriptor.
        /// </summary>
        public IReadOnlyCollection<byte> Value { get; private set; }

        /// <summary>
        ///     Reads the value of the descriptor.
        /// </summary>
        /// <returns>Returns byte array containing read value.</returns>
        public async Task<byte[]> Read()
        {
            this._apiLogger.LogApiEntry(nameof(this.Read));

            try
            {
                var command = new ReadDescriptorCommand
                                  {
                                      DeviceId = this.Characteristic.Service.Device.DeviceId,
                                      ServiceId = this.Characteristic.Service.Uuid,
                                      CharacteristicId = this.Characteristic.Uuid,
                                      DescriptorId = this.Uuid
                                  };

                // The delegate runs inside the disconnect handling, so the Value update happens
                // only on the path that executor lets through.
                var response = await this.Execute(
                                   async () =>
                                       {
                                           var responseMessage = await this._commandManager.SendAsync<ReadDescriptorResponse>(command).ConfigureAwait(false);

                                           if (responseMessage.IsSuccess())
                                           {
                                               // The cached Value changes only on a successful
                                               // response, so a failed read keeps the last known
                                               // value. Until the first successful read or write,
                                               // Value stays null.
                                               this.Value = responseMessage.Value.ToArray();
                                           }

                                           return responseMessage;
                                       }).ConfigureAwait(false);

                if (response.IsSuccess())
                {
                    // This returns a fresh copy, so a caller that changes the returned array does
                    // not alter the cached Value.
                    return this.Value.ToArray();
                }

                // A missing-authentication response is told apart from other failures so callers
                // can react to it separately.
                if (response.ErrorCode == ResponseErrors.InsufficientAuthentication)
                {
                    throw new InsufficientAuthenticationException("Read failed: Insufficient Authentication");
                }

                throw new BleCommandException("Read failed");
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                // Timeouts and not-connected exceptions skip this handler and reach the caller
                // unchanged. Any other exception is logged here and rethrown as
                // BleCommandException, with the original kept as the inner exception.
                this._logger.Error(ex, $"Error reading descriptor for device: {ex.Message}");
                throw new BleCommandException($"Error reading descriptor for device: {ex.Message}", ex);
            }
        }

        /// <summary>
        ///     Writes the value to the descriptor.
        /// </summary>
        /// <param name="value">Bytes containing new descriptor value.</param>
        /// <param name="writeWithoutResponse">If true the response is not waited for. </param>
        /// <exception cref="ArgumentNullException">Raised if value is null. </exception>
        public async Task Write(byte[] value, bool writeWithoutResponse)
        {
            // This check must come before the entry log, which reads value.Length.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            this._apiLogger.LogApiEntry(nameof(this.Write), $"{value.Length} bytes, writeWithoutResponse: {writeWithoutResponse}");

            try
            {
                var command = new WriteDescriptorCommand
                                  {
                                      DeviceId = this.Characteristic.Service.Device.DeviceId,
                                      ServiceId = this.Characteristic.Service.Uuid,
                                      CharacteristicId = this.Characteristic.Uuid,
                                      DescriptorId = this.Uuid,
                                      Parameters = new WriteDescriptorCommand.Parms
                                                       {
                                                           Value = value.ToArray(),
                                                           WriteWithoutResponse = writeWithoutResponse
                                                       }
                                  };

                var response = await this.Execute(
                                   async () =>
                                       {
                                           var responseMessage = await this._commandManager.SendAsync<WriteDescriptorResponse>(command).ConfigureAwait(false);

                                           if (responseMessage.IsSuccess())
                                           {
                                               // The cache holds what was sent, copied again, and
                                               // changes only when the response reports success.
                                               // With writeWithoutResponse set, the outcome still
                                               // depends on what the returned response reports.
                                               this.Value = value.ToArray();
                                           }

                                           return responseMessage;
                                       }).ConfigureAwait(false);

                if (response.IsSuccess())
                {
                    return;
                }

                if (response.ErrorCode == ResponseErrors.InsufficientAuthentication)
                {
                    throw new InsufficientAuthenticationException("Write failed: Insufficient Authentication");
                }

                throw new BleCommandException("Write failed");
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                // Timeouts and not-connected exceptions skip this handler and reach the caller
                // unchanged. Every other exception is wrapped in BleCommandException with the
                // original as inner exception.
                this._logger.Error(ex, $"Error writing descriptor for device: {ex.Message}");
                throw new BleCommandException($"Error writing descriptor for device: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// CallerMemberName fills operation with "Read" or "Write", so the label passed on looks
        /// like "Read, Id=&lt;uuid&gt;". A null operation gives a label starting with ", Id=".
        /// </summary>
        private Task<T> Execute<T>(Func<Task<T>> task, [CallerMemberName] string operation = null)
            where T : ResponseBase
        {
            return BleDeviceCommandExecutor.ExecuteWithDisconnectHandling(
                                                  this.Characteristic.Service.Device,
                                                  this._logger,
                                                  $"{operation ?? string.Empty}, Id={this.Uuid}",
                                                  task);
        }

        /// <summary>
        ///     Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        ///     <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(BleDescriptor other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two descriptors are equal when they share a Uuid and an equal characteristic. Value
            // plays no part, so equality holds across reads and writes.
            return this.Uuid.Equals(other.Uuid) && this.Characteristic.Equals(other.Characteristic);
        }

        /// <summary>
        ///     Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///     <c>true</c> if the specified object  is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a derived type never equals a
            // BleDescriptor.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((BleDescriptor)obj);
        }

        /// <summary>
        ///     Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        ///     A hash code for the current <see cref="object" />.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the same two fields as Equals, keeping equal objects on equal
                // hashes. Unchecked lets the multiplication by 397 wrap on overflow instead of
                // throwing.
                return (this.Uuid.GetHashCode() * 397) ^ this.Characteristic.GetHashCode();
            }
        }

        /// <summary>Determines whether specified instance is equal to another instance.</summary>
        /// <returns>true if both instances are equal; otherwise, false.</returns>
        /// <param name="left">An instance to compare.</param>
        /// <param name="right">An instance to compare.</param>
        public static bool operator ==(BleDescriptor left, BleDescriptor right)
        {
            // The static object.Equals handles null on either side before it calls the override,
            // so the operators never throw on null.
            return Equals(left, right);
        }

        /// <summary>Determines whether specified instance is not equal to another instance.</summary>
        /// <returns>true if object instances are different; otherwise, false.</returns>
        /// <param name="left">An instance to compare.</param>
        /// <param name="right">An instance to compare.</param>
        public static bool operator !=(BleDescriptor left, BleDescriptor right)
        {
            return !Equals(left, right);
        }

        /// <summary>Converts the value of the current instance to its string representation.</summary>
        /// <returns>A string format of the instance.</returns>
        public override string ToString()
        {
            return $"Descriptor UUID: {this.Uuid}";
        }
    }
}
