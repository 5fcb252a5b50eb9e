/*
 * Declares how real ear measurement gets set up. Initialize takes the driver type, ear side, probe
 * configuration and output port, and CreateRemBridge builds a RemBridge for an ear side from a
 * left and a right program.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;
using CyveZo.Fuse.Library.RealEarMeasurement.Interfaces;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.RealEarMeasurement;

namespace CyveZo.Fuse.Library.RealEarMeasurement
{
    public interface IAutoREMInitializer
    {
        IRemDeviceService REMDeviceSvc { get; set; }
        IRemHostNoah REMHostNoah { get; set; }

        IRemHost RemHost { get; }

        int UncomfortableLevel { get; }

        bool Initialize(RemDriverType remDriver, EarSide side, ProbeConfiguration probe, OutputPort outputType);
        RemBridge CreateRemBridge(EarSide earSide, IRemProgram leftRemProgram, IRemProgram rightRemProgram);
    }
}
