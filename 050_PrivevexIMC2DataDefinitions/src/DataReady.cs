/*
 * Carries a notification that a measurement, sweep or system step has finished, together with a
 * status text, the side it concerns and any measured points.
 */
using System;
using System.Collections.Generic;

using Privevex.IMC2.DataDefinitions;

namespace Privevex.IMC2.DataDefinitions
{
    public enum DataReadyType : int
    {
        MeasurementEnded = 0,
        SweepEnded = 1,
        HeartBeat = 2,
        Configuration = 3,
        ExternalEvent = 4,
        PrepareSystemEnded = 5,
        InSituCalibrationEnded = 6,
        PropeCalibrationEnded = 7,
    }

    [Serializable]
    public struct DataReady
    {
        /// <summary>
        /// A default DataReady reads as MeasurementEnded on the Left side, because both enums are
        /// zero there, and Data stays null.
        /// </summary>
        public DataReadyType  Status;
        public String      StatusText;
        public TSide            Side;
        public IEnumerable<MeasurementPoint> Data;
    }
}
