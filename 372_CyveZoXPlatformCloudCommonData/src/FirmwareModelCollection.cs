/*
 * Wraps a FirmwareModel list in a public field that starts null.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData
{
    public class FirmwareModelCollection
    {
        public List<FirmwareModel> Firmwares;
    }
}
