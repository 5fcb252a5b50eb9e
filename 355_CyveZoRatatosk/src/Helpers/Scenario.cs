using System;

namespace CyveZo.Ratatosk.Helpers
{
    /// <summary>
    /// The situations a device image is built or filtered for. Each scenario names a list of layout item rules in the <see cref="ScenarioSettings"/>.
    /// </summary>
    [Flags]
    public enum Scenario
    {
        Production = 1,
        MfgBurn = 2,
        DesignCdi = 4,
        CtcFromInstrument = 8,
        Restore = 16,
        UpdateDevice = 32,
    }
}
