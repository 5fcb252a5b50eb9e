/*
 * Event arguments carrying one untyped, mutable object payload.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    public class DataEventArgs : EventArgs
    {
        public object Data { get; set; }

        public DataEventArgs()
        {
            Data = null;
        }

        /// <summary>
        /// Chains to the null-setting constructor, then stores the given payload.
        /// </summary>
        public DataEventArgs(object data) : this()
        {
            Data = data;
        }
    }
}
