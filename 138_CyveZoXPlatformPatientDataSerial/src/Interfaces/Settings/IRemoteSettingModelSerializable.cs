/*
 * Contract for the remote settings of one ear: its side and its list of programs.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.PatientDataSerializable.Settings;

namespace CyveZo.XPlatform.PatientDataSerializable.Interfaces.Settings
{
    public interface IRemoteSettingModelSerializable
    {
        List<ProgramModelSerializable> Programs { get; set; }
        EarSide Side { get; set; }
    }
}
