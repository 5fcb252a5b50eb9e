/*
 * Supplies the command sequences for initializing, for measuring in a given mode and for
 * terminating. Side and SignalLevel are read-write settings kept alongside them.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
    internal interface ICommandSequenceProvider
    {
        RemCommandSequence GetInitializationSequence();
        RemCommandSequence GetMeasurementSequence(MeasurementMode mode);
        RemCommandSequence GetTerminateSequence();

        EarSide Side { get; set; }
        int SignalLevel { get; set; }
    }
}
