/*
 * Holds left and right HIID and BtAddress strings plus an unsigned LastFittedId, and can render
 * itself as a JSON string.
 */
using System;

namespace CyveZo.Fuse3.Domain.Interfaces
{
    public interface IPatientExtendedInfo
    {
        UInt32 LastFittedId { get; set; }

        String LeftHIID { get; set; }

        String RightHIID { get; set; }

        String LeftBtAddress { get; set; }

        String RightBtAddress { get; set; }
        string ToJsonString();
    }
}
