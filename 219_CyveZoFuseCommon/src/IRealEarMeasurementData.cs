/*
 * Describes one real-ear measurement record: estimated and measured curves for an ear side, a flag
 * choosing which one to use, its transducer procedure, creation date and data type, and an event
 * raised on update.
 */
using System;
namespace CyveZo.Fuse.Common
{
    public interface IRealEarMeasurementData
    {
        #region Properties

        SysCurve Estimated { get; set; }

        SysCurve Measured { get; set; }

        EarSide EarSide { get; set; }

        Acoustic_Transform_Procedures Transducer { get; set; }

        bool UsingMeasured { get; set; }

        DateTime CreationDate { get; set; }

        RemDataType DataType { get; set; }

        #endregion

        #region Events

        event System.EventHandler DataUpdated;

        #endregion
    }
}
