/*
 * Host contract that adds loading real ear measurement data to IHost.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Domain.Interfaces
{
    public interface INoahHost : IHost
    {
        List<RealEarMeasurementData> LoadRealEarMeasurementData();
    }
}
