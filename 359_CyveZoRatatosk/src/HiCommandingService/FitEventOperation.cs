/*
 * Adds two shortcut constructors over FitInvokeOperation that fix the send location and wait id at
 * 0x31, the wait result at two bytes, and the characteristic at the event UUID.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.HiCommandingService
{
    public class FitEventOperation : FitInvokeOperation
    {
        public FitEventOperation(IReadOnlyList<byte> operationData, bool withResponse, Func<IReadOnlyList<byte>, bool> dataCallback)
            : base(0x31, 0x31, new byte[2], BleFitCharacteristics.EventUuid, operationData, withResponse, dataCallback)
        {         
        }

        /// <summary>
        /// Putting withResponse before operationData selects the base overload that builds its
        /// callbacks from expectedResult.
        /// </summary>
        public FitEventOperation(byte[] operationData, bool withResponse, IReadOnlyList<byte> expectedResult)
            : base(0x31, 0x31, new byte[2], BleFitCharacteristics.EventUuid, withResponse, operationData, expectedResult)
        {             
        }
    }
}
