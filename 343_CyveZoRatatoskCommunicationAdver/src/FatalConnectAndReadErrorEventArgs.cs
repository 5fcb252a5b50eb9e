/*
 * Event data carrying an AdvertisementNode and the Exception reported with it; both must be
 * non-null at construction and are read-only afterward.
 */
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using System;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    public class FatalConnectAndReadErrorEventArgs : EventArgs
    {
        public AdvertisementNode Node { get; }

        public Exception Exception { get; }

        public FatalConnectAndReadErrorEventArgs(AdvertisementNode node, Exception exception)
        {
            this.Node = node ?? throw new ArgumentNullException(nameof(node));
            this.Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }

        /// <summary>
        /// Formats as "Node: &lt;node&gt; - Exception: &lt;exception&gt;", using each object's own
        /// ToString.
        /// </summary>
        public override string ToString()
            => $"{nameof(this.Node)}: {this.Node} - {nameof(this.Exception)}: {this.Exception}";
    }
}
