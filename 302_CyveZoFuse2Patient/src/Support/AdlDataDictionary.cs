/*
 * Dictionary type mapping timestamps to ADLData records.
 */
using CyveZo.Fuse2.RemoteFineTuning;

namespace CyveZo.Fuse2.Patient.Support
{
    public class AdlDataDictionary : Dictionary<DateTime, ADLData>
    {
    }
}
