/*
 * Carries the ErrorInfo that the device link reported to subscribers of an error event.
 */
using Privevex.IMC2.DataDefinitions;
using System;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class IMCErrorEventArgs : EventArgs
    {
        public ErrorInfo ErrorInfo { get; private set; }

        public IMCErrorEventArgs(ErrorInfo ei)
        {
            this.ErrorInfo = ei;
        }
    }
}
