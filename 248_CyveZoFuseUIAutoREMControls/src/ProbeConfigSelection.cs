/*
 * Pairs a probe configuration with the display value shown for it. Both are set once in the
 * constructor and cannot be changed from outside the class.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;
using System.Diagnostics;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    [DebuggerDisplay("OutputPortSelection: Port = {Port}")]
    public class ProbeConfigSelection
    {
        public ProbeConfigSelection(ProbeConfiguration config, ObjectName displayValue)
        {
            Config = config;
            DisplayValue = displayValue;
        }

        public ObjectName DisplayValue { get; private set; }

        public ProbeConfiguration Config { get; private set; }
    }
}
