/*
 * A single command run against an IIMCClientCtrl. ExpectedStatus and IgnoreStatus govern how the
 * reply status is judged, and Parameters carries the command's arguments.
 */
using PrileNor;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
    internal interface IImcCommand
    {
        RemOperationResult Execute(IIMCClientCtrl imcClient);
        int ExpectedStatus { get; set; }
        bool IgnoreStatus { get; set; }
        ImcCommandParameters Parameters { get; set; }
    }
}
