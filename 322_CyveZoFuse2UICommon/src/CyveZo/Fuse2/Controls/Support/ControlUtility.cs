using System;

namespace CyveZo.Fuse2.Controls.Support
{
    public static class ControlUtility
    {
        /// <summary>
        /// A new unique name, e.g. for the group of a set of radio buttons.
        /// </summary>
        public static string RandomString()
        {
            return "G" + Guid.NewGuid().ToString("N");
        }
    }
}
