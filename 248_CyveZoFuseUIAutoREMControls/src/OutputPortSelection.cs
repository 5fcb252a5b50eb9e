/*
 * Pairs an output port with the display value shown for it; both are set only through the
 * constructor. The debugger display shows the port.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;
using System.Diagnostics;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    [DebuggerDisplay("OutputPortSelection: Port = {" + nameof(Port) + "}")]
    public class OutputPortSelection
    {
        public OutputPortSelection(OutputPort port, ObjectName displayValue)
        {
            Port = port;
            DisplayValue = displayValue;
        }

        public ObjectName DisplayValue { get; private set; }

        public OutputPort Port { get; private set; }
    }
}
