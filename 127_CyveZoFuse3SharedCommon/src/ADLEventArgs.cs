/*
 * Event data naming the ear side and ADL source an event concerns.
 */
using CyveZo.XPlatform.Common;
using System;
namespace CyveZo.Fuse3.Shared.Common
{
    public class ADLEventArgs : EventArgs
    {
        public EarSide Side { get; set; }
        public ADLSourceType Source { get; set; }
    }
}
