/*
 * Pairs the ear side being worked on with an integer progress value.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common
{
    public class TaskProgress
    {
        public EarSide SideInProgress { get; set; }

        public int ProgressValue { get; set; }
    }
}
