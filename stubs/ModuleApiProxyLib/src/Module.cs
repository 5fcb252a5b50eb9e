// Stand-in for the Noah office system's module API client library (SharedLib models): a measurement
// module as the module API lists it, with the members the fitting program reads.
using System.Collections.Generic;

namespace SharedLib.Models
{
    /// <summary>
    /// A module installed in the office system: its id, name, IMC server program and the IMC
    /// protocols it speaks.
    /// </summary>
    public class Module
    {
        public int ModuleId { get; set; }

        public string Name { get; set; }

        public ModuleCategory Category { get; set; }

        public string IMCServer { get; set; }

        public IList<Protocol> Protocols { get; set; }
    }

    /// <summary>
    /// One IMC protocol of a module, by number (0, 1 or 2).
    /// </summary>
    public class Protocol
    {
        public int Number { get; set; }
    }
}
