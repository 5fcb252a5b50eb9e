using System.Collections.Generic;

namespace DRANOZA.Web.FirmwareUpdate.Models;

public static class Constants
{
    /// <summary>
    /// The communication interfaces' name ids, as discovery lists them.
    /// </summary>
    public static Dictionary<string, string> InterfaceNames => Discovery.Models.Constants.InterfaceNames;
}
