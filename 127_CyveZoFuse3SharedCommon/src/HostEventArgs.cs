/*
 * Carries one string message, set at construction, as event data.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    public class HostEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public HostEventArgs(string messageData)
        {
            Message = messageData;
        }
    }
}
