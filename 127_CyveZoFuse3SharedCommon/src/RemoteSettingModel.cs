/*
 * One ear's settings: the side and its programs. The constructor creates the program list empty,
 * so adding to it needs no null check.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common
{
    public class RemoteSettingModel : IRemoteSettingModel
    {

        public EarSide Side { get; set; }

        public ICollection<IProgramModel> Programs { get; set; }

        public RemoteSettingModel()
        {
            Programs = new List<IProgramModel>();
        }
    }
}
