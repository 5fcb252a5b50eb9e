using System.Collections.Generic;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Production
{
    /// <summary>
    /// The steps of the device package creation; an update is sent to the caller before each.
    /// </summary>
    public enum DevicePackageUpdateStep
    {
        BeforeFeatureDataBuilding,
        BeforeEnvironmentDataBuilding,
        BeforeCreateProgram,
        BeforePerformPreFit,
        BeforePerformPrePair,
        BeforeScenarioSelection,
        BeforeDevicePackageUpdateCreation
    }

    /// <summary>
    /// What the device package creation hands its caller before a step.
    /// </summary>
    public interface IDeviceUpdatePackageUpdate
    {
        List<LayoutItem> LayoutItems { get; }

        HearingInstrument HearingInstrument { get; }

        DevicePackageUpdateStep Step { get; }
    }
}
