/*
 * Holds two settable, process-wide thread priorities for the reader and the writer, both set to
 * Normal by the static constructor.
 */
using System.Threading;

namespace CyveZo.Nibelung.HCI.Manager
{
    internal static class GlobalThreadSettings
    {
        public static ThreadPriority ReaderThreadPriority { get; set; }
        public static ThreadPriority WriterThreadPriority { get; set; }

        static GlobalThreadSettings()
        {
            ReaderThreadPriority = ThreadPriority.Normal;
            WriterThreadPriority = ThreadPriority.Normal;
        }
    }
}
