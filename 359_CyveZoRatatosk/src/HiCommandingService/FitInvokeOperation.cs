/*
 * Supplies a read operation whose public constructors pass everything to
 * HiCommandingServiceReadOperation with buffer target 0x30, the same value as that class's
 * default. Subclasses can also give a ready-made command list through the protected constructor.
 */
using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.HiCommandingService
{
    public class FitInvokeOperation : HiCommandingServiceReadOperation
    {
        /// <summary>
        /// Passes the commands on unchanged, so the subclass alone decides the steps and their
        /// order.
        /// </summary>
        protected FitInvokeOperation(IReadOnlyList<HiCommandingServiceCommand> commands) : base(commands)
        {
            
        }

        public FitInvokeOperation(byte i2CSendLocation, byte i2CWaitId, IReadOnlyList<byte> i2CEventWaitSuccessResult, Uuid characteristicUuid,
            IReadOnlyList<byte> operationData, bool withResponse, Func<IReadOnlyList<byte>, bool> dataCallback)
            : base(i2CSendLocation, i2CWaitId, i2CEventWaitSuccessResult, characteristicUuid,
                operationData, withResponse, dataCallback, bufferTargetId: 0x30)
        {
            
        }

        public FitInvokeOperation(byte i2CSendLocation, byte i2CWaitId, IReadOnlyList<byte> i2CEventWaitSuccessResult, Uuid characteristicUuid,
            bool withResponse, IReadOnlyList<byte> operationData, IReadOnlyList<byte> expectedResult)
            : base(i2CSendLocation, i2CWaitId, i2CEventWaitSuccessResult, characteristicUuid, withResponse, operationData, expectedResult, bufferTargetId: 0x30)
        {
            
        }
    }
}
