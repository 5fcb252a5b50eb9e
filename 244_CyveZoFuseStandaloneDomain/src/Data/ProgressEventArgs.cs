/*
 * Event data carrying an integer completion percentage, set once in the constructor and read-only
 * afterwards.
 */
using System;

namespace CyveZo.Fuse.StandaloneDomain.Data
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int percentDone)
        {
            this.PercentDone = percentDone;
        }

        public int PercentDone { get; private set; }
    }
}
