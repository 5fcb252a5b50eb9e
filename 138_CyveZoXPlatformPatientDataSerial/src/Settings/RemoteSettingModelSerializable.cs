/*
 * Serializable settings for one ear. The constructor creates an empty Programs list, so programs
 * can be added at once. Side starts at the enum's zero value.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.PatientDataSerializable.Interfaces.Settings;

namespace CyveZo.XPlatform.PatientDataSerializable.Settings
{
    [Serializable]
    public class RemoteSettingModelSerializable : IRemoteSettingModelSerializable
    {
        public EarSide Side { get; set; }

        public List<ProgramModelSerializable> Programs { get; set; }

        public RemoteSettingModelSerializable()
        {
            this.Programs = new List<ProgramModelSerializable>();
        }
    }
}
