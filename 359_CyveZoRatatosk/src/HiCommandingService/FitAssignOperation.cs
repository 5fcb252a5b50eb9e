using System.Collections.Generic;
using System.Collections.Immutable;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.HiCommandingService
{
    /// <summary>
    /// Class for creating, executing and parsing the result of the Fit Assign operation.
    /// </summary>
    /// <seealso cref="FitInvokeOperation" />
    public sealed class FitAssignOperation : FitInvokeOperation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FitAssignOperation"/> class.
        /// </summary>
        /// <param name="operationData">The operation data.</param>
        public FitAssignOperation(IReadOnlyList<byte> operationData)
            : base(CreateCommands(operationData))
        {
        }

        /// <summary>
        /// Creates a <see cref="HiCommandingServiceCommand"/> sequence that will perform the fit assign operation in the order
        /// the commands are returned.
        /// </summary>
        /// <param name="operationData">The operation data.</param>
        private static List<HiCommandingServiceCommand> CreateCommands(IReadOnlyList<byte> operationData)
        {
            // The four commands run in the order added: send the event, wait on it, read back the
            // buffer, then run the Bluetooth assign and wait for its success status.
            var returnValue = new List<HiCommandingServiceCommand>(4);

            returnValue.Add(new I2CSendEventHiCommandingServiceCommand(52, operationData));
            // The wait event carries two zero bytes.
            returnValue.Add(new I2CWaitEventHiCommandingServiceCommand(52, new byte[2].ToImmutableList()));
            returnValue.Add(new I2CReadBufferHiCommandingServiceCommand(48, HiCommandingServiceReadOperation.CreateDefaultCallback(BleFitCharacteristics.AssignSuccess)));
            returnValue.Add(new BleExecuteHiCommandingServiceCommand(BleFitCharacteristics.AssignUuid, BleFitCharacteristics.NotifyUuid, operationData, true, HiCommandingServiceReadOperation.CreateDefaultCallback(BleFitCharacteristics.AssignSuccess)));

            return returnValue;
        }
    }
}
